/*
 * Provides a shared base and three small states for in-car actions started from the roaming panel.
 * The base Enter switches the view to the car, stops it, hides the timeline and gas panels and
 * releases map camera control; the base Exit switches back to the map. The newspaper and radio
 * states play a narrative dialog and return a new GameFlowRoaming once the dialog's end callback
 * has fired. The cigarette state returns one on its first Update.
 */
using DG.Tweening;
using NC.Cameras;
using NC.Car;
using NC.Dialogs.Display;
using NC.GasStation;
using NC.Inputs;
using NC.Map;
using NC.Map.Visualizer;
using NC.Roaming.UI;
using NC.Passengers;
using NC.Save;
using NC.Timeline;
using NC.UI;
using UnityEngine;

namespace NC.Game.Flow
{
	public abstract class GameFlowRoamingAction : IGameFlowState
	{
		/// <summary>
		/// The panel's dialog display; subclasses play their narrative through it.
		/// </summary>
		protected DialogDisplay _dialog_display;

		public GameFlowRoamingAction(DialogDisplay dialog_display)
		{
			_dialog_display = dialog_display;
		}

		public abstract ViewportResizer.TransitionType TransitionIn { get; }
		public abstract ViewportResizer.TransitionType TransitionOut { get; }

		/// <summary>
		/// Defaults to roaming_radio; each subclass overrides it.
		/// </summary>
		public virtual EGameFlowState GetStateType() => EGameFlowState.roaming_radio;

		public virtual void Enter()
		{
			ViewportResizer.instance.ShowCar(TransitionIn);

			CarManager.instance.StopCar();
			TimelineManager.instance.Hide();
			GasTankPanel.instance.Hide();

			MapVisualizer.instance.ReleaseCamControl();
		}

		public abstract IGameFlowState Update();

		public virtual void Exit()
		{
			ViewportResizer.instance.ShowMap(TransitionOut);
		}

		public virtual void DrawGizmos()
		{

		}

		public void OnStopAsked()
		{

		}
	}

	public class GameFlowRoamingNewspaper : GameFlowRoamingAction
	{
		bool _newspaper_ended = false;

		public GameFlowRoamingNewspaper(DialogDisplay dialog_display) : base(dialog_display)
		{

		}

		public override EGameFlowState GetStateType() => EGameFlowState.roaming_newspaper;
		public override ViewportResizer.TransitionType TransitionIn => ViewportResizer.TransitionType.NewsPaperIn;
		public override ViewportResizer.TransitionType TransitionOut => ViewportResizer.TransitionType.NewsPaperOut;

		/// <summary>
		/// Marks one acquired newspaper as read, checking the gas station one first, and saves. If
		/// neither is acquired, no dialog starts and the next Update goes back to roaming. Without
		/// a loaded save this bookkeeping is skipped and the narrative plays anyway.
		/// </summary>
		public override void Enter()
		{
			base.Enter();

			if (SaveManager.IsLoaded)
			{
				if (SaveManager.instance.current_save.current_night.gasstation_newspaper == ENewspaperState.Acquired)
				{
					SaveManager.instance.current_save.current_night.gasstation_newspaper = ENewspaperState.Read;
				}
				else if (SaveManager.instance.current_save.current_night.passenger_newspaper == ENewspaperState.Acquired)
				{
					SaveManager.instance.current_save.current_night.passenger_newspaper = ENewspaperState.Read;
				}
				else
				{
					Debug.LogError("No valid newspaper found!");
					_newspaper_ended = true;
					return;
				}

				SaveManager.instance.Save(null);
			}

			_newspaper_ended = false;
			TextAsset narrative = Configurator.instance.game_props.narrative_texts.GetNewspaperNarrative();
			_dialog_display.StartDialogExternal(narrative, string.Empty, OnNewspaperEnded);
		}

		public override IGameFlowState Update()
		{
			if (_newspaper_ended)
			{
				// The new roaming state runs its Enter again, so passengers are picked anew and
				// the map icons are rebuilt.
				return new GameFlowRoaming();
			}

			return null;
		}

		void OnNewspaperEnded()
		{
			_newspaper_ended = true;
		}
	}

	public class GameFlowRoamingRadioListening : GameFlowRoamingAction
	{
		bool _radio_ended = false;

		public GameFlowRoamingRadioListening(DialogDisplay dialog_display) : base(dialog_display)
		{

		}

		public override EGameFlowState GetStateType() => EGameFlowState.roaming_radio;
		public override ViewportResizer.TransitionType TransitionIn => ViewportResizer.TransitionType.RadioIn;
		public override ViewportResizer.TransitionType TransitionOut => ViewportResizer.TransitionType.RadioOut;

		public override void Enter()
		{
			base.Enter();
			// Reset before the dialog starts; OnRadioEnded sets it when the dialog finishes.
			_radio_ended = false;
			TextAsset narrative = Configurator.instance.game_props.narrative_texts.GetRadioNarrative();
			_dialog_display.StartDialogExternal(narrative, string.Empty, OnRadioEnded);
		}

		public override IGameFlowState Update()
		{
			if (_radio_ended)
			{
				return new GameFlowRoaming();
			}

			return null;
		}

		void OnRadioEnded()
		{
			_radio_ended = true;
		}
	}

	public class GameFlowRoamingSmokeCigarette : GameFlowRoamingAction
	{
		public GameFlowRoamingSmokeCigarette(DialogDisplay dialog_display) : base(dialog_display)
		{

		}

		public override EGameFlowState GetStateType() => EGameFlowState.roaming_cigarette; 
		/// <summary>
		/// Reuses the radio transitions and keeps the base Enter, so the car view opens and closes
		/// like the radio's.
		/// </summary>
		public override ViewportResizer.TransitionType TransitionIn => ViewportResizer.TransitionType.RadioIn;
		public override ViewportResizer.TransitionType TransitionOut => ViewportResizer.TransitionType.RadioOut;

		public override IGameFlowState Update()
		{
			// Leaves on the first frame, so only the transitions of Enter and Exit are seen.
			return new GameFlowRoaming();
		}
	}
}
