/*
 * Runs the opening of a new game. Enter sets up the first night, hides the roaming HUD, locks the
 * cursor and starts the attack cutscene with its credits. Update lets the player skip the cutscene
 * by holding cancel, and shows a skip hint after any key press. When the cutscene ends,
 * OnAttackCutsceneOver starts the intro dialog and its music. Update then moves to
 * GameFlowDayIntro once that dialog reports its end.
 */
using DG.Tweening;
using NC.Cameras;
using NC.Car;
using NC.Cutscenes;
using NC.Dialogs;
using NC.Dialogs.Display;
using NC.Investigation;
using NC.Inputs;
using NC.I18N;
using NC.Map;
using NC.Map.Visualizer;
using NC.Music;
using NC.Roaming.UI;
using NC.Save;
using NC.Timeline;
using NC.UI;
using NC.Utils;
using UnityEngine;

namespace NC.Game.Flow {
	public class GameFlowGameIntro : IGameFlowState {
		/// <summary>
		/// Seconds that cancel must be held to skip the cutscene; Update also passes it as the fill
		/// time of the skip gauge.
		/// </summary>
		const float SKIP_DURATION = 3f;
		/// <summary>
		/// Seconds the skip hint stays visible after the last key press.
		/// </summary>
		const float ACTIONS_VISIBLE_DURATION = 5f;

		bool _intro_dialog_ended = false;
		DialogDisplay _dialog_display = null;
		ActionDisplayPanel _action_display_panel = null;
		bool _cutscene_over = false;
		bool _actions_visible = false;
		float _show_actions_cooldown = 0f;
		/// <summary>
		/// Counts down only while cancel is held, and is reset to SKIP_DURATION on any frame where
		/// it is not.
		/// </summary>
		float _cutscene_skip_cooldown = SKIP_DURATION;

		public GameFlowGameIntro(DialogDisplay dialog_display, ActionDisplayPanel action_display_panel) {
			_dialog_display = dialog_display;
			_action_display_panel = action_display_panel;
		}

		public EGameFlowState GetStateType() {
			return EGameFlowState.game_intro;
		}

		public void Enter() {
			SaveManager.instance.current_save.InitFirstNight();

			_dialog_display.HideDialog();
			GasTankPanel.instance.Hide();
			TimelineManager.instance.Hide();
			RoamingPanel.instance.Hide();
			CursorBehaviour.instance.HideCursor();
			CursorBehaviour.instance.LockCursor();

			_intro_dialog_ended = false;
			_cutscene_over = false;
			string sound_ref = Configurator.instance.game_props.sound_props.intro_common_ref;
			// Only the angel killer gets its own intro sound; any other killer, or no loaded
			// investigation, keeps the common one.
			if (InvestigationManager.instance != null && InvestigationManager.instance.investigation != null) {
				if (InvestigationManager.instance.investigation.killer_identity == EKillerName.angel) {
					sound_ref = Configurator.instance.game_props.sound_props.intro_angel_ref;
				}
			}
			CutscenePlayer.instance.PlayCutscene("intro_attack", OnAttackCutsceneOver, true, sound_ref);
			IntroGamePanel.instance.StartCreditSequence();
			// Cursor changes are tracked from here on, but InputChanged acts on them only once the
			// cutscene is over.
			InputManager.instance.Actions.OnLastInputTypeChanged += InputChanged;
			InputManager.instance.EnableInput();

			_show_actions_cooldown = 0f;
			_actions_visible = false;
		}

		private void OnIntroDialogEnded() {
			_intro_dialog_ended = true;
		}

		public void Exit() {
			InputManager.instance.Actions.OnLastInputTypeChanged -= InputChanged;
			MusicManager.instance.StopSound("intro_ambiant");
			MusicManager.instance.StopSound("intro_gameplay");
			SaveManager.instance.Save();
			_dialog_display.HideDialog();
			GasTankPanel.instance.Show();
			TimelineManager.instance.Show();
			CutscenePlayer.instance.StopCutscene(true);
		}

		public IGameFlowState Update() {
			// The gauge starts filling on the first pressed frame and the countdown drops by frame
			// time, so at 60 fps about 180 held frames trigger the skip. Releasing cancel resets
			// both countdown and gauge, and so does every frame after the cutscene is over.
			if (InputManager.instance.Actions.cancel.IsPressed && !_cutscene_over) {
				if (InputManager.instance.Actions.cancel.WasPressed) {
					_action_display_panel.FillBackground(1, SKIP_DURATION);
				}
				_cutscene_skip_cooldown -= Time.deltaTime;
				if (_cutscene_skip_cooldown < 0f) {
					_cutscene_over = true;
					IntroGamePanel.instance.StopImmediate();
					CutscenePlayer.instance.StopCutscene(true);
				}
			}
			else {
				_cutscene_skip_cooldown = SKIP_DURATION;
				_action_display_panel.EmptyBackground(1);
			}

			// Any key restarts a 5 second window; _actions_visible makes Show run once when the
			// window opens and Hide once when it runs out, not every frame.
			if (!_cutscene_over) {
				if (_show_actions_cooldown > 0f) {
					_show_actions_cooldown -= Time.deltaTime;
				}
				if (Input.anyKey) {
					_show_actions_cooldown = ACTIONS_VISIBLE_DURATION;
				}
				if (!_actions_visible && _show_actions_cooldown > 0f) {
					_action_display_panel.Show(InControl.InputControlType.Action2, "UI.CAR.DIALOGUE.SKIP", InControl.InputControlType.None, null);
					_actions_visible = true;
				}
				else if (_actions_visible && _show_actions_cooldown <= 0f) {
					_action_display_panel.Hide();
					_actions_visible = false;
				}
			}
			
			// Set only by the end callback that OnAttackCutsceneOver registers on the intro
			// dialog.
			if (_intro_dialog_ended) {
				return new GameFlowDayIntro();
			}
			return null;
		}

		public void DrawGizmos() {}

		/// <summary>
		/// End callback of the attack cutscene. It frees the cursor for mouse users and starts the
		/// intro dialog. It then adds and plays each narrative track that has a ref, under the
		/// names that Exit later stops.
		/// </summary>
		private void OnAttackCutsceneOver(GameObject source) {
			if (InputManager.instance.Actions.IsMouseKeyboard()) {
				CursorBehaviour.instance.ShowCursor();
				CursorBehaviour.instance.UnlockCursor();
			}

			_action_display_panel.Hide();

			GameIntroNarrativeContentScript narrative = Configurator.instance.game_props.narrative_intro;
			_dialog_display.StartDialogExternal(narrative.current.intro, string.Empty, OnIntroDialogEnded);


			if (!string.IsNullOrEmpty(narrative.music_ambiant)) {
				MusicManager.instance.AddSound("intro_ambiant", narrative.music_ambiant);
				MusicManager.instance.PlaySound("intro_ambiant");
			}
			if (!string.IsNullOrEmpty(narrative.music_gameplay)) {
				MusicManager.instance.AddSound("intro_gameplay", narrative.music_gameplay);
				MusicManager.instance.PlaySound("intro_gameplay");
			}
			_cutscene_over = true;
		}

		/// <summary>
		/// During the cutscene the cursor stays as Enter left it, hidden and locked.
		/// </summary>
		private void InputChanged(InControl.BindingSourceType obj) {
			if (_cutscene_over) {
				if (InputManager.instance.Actions.IsMouseKeyboard()) {
					CursorBehaviour.instance.ShowCursor();
					CursorBehaviour.instance.UnlockCursor();
				}
				else {
					CursorBehaviour.instance.HideCursor();
					CursorBehaviour.instance.LockCursor();
				}
			}
		}

        public void OnStopAsked() {}
    }
}
