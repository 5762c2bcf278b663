/*
 * Runs the gas station screen. Show fades the panel in, plays the intro dialog and starts the
 * ambient and music loops; Update then handles hovering, activating and leaving GasStationArea
 * objects each frame. Input is ignored while a dialog plays, while an exit is pending, while the
 * current area overrides station input, or while the scratch ticket view is open; a selection made
 * during that time is queued in _future_area. The shop actions spend money through the save,
 * update the wallet and play narrative dialogs. Leaving waits for the outro dialog to end, then
 * fades out, stops the loops, saves and raises OnLeavingStation.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using NC.UI;
using NC.Save;
using NC.Inputs;
using NC.Music;
using NC.Game.Flow;
using NC.Dialogs.Display;

namespace NC.GasStation.UI
{
	public class GasStationPanel : MonoBehaviour 
	{
		/// <summary>
		/// Seconds validate must stay held to activate an area that has hold_to_activate set.
		/// </summary>
		private const float HOLD_ACTIVATION_DURATION = 1f;

		[Header("Bindings")]

		[SerializeField]
		private DialogDisplay _dialog_display;

		[SerializeField]
		private ActionDisplayPanel _actions_display;

		[SerializeField]
		private GameObject _panel;

		public GasStationObject Data { get; private set; }

		[Header("Scratch tickets")]

		[SerializeField]
		private ScratchTicketViewPanel _scratch_ticket_view;

		[Header("Music")]

		[SerializeField][FMODUnity.EventRef]
		private string _loop_ambiant_ref;

		[SerializeField][FMODUnity.EventRef]
		private string _loop_music_ref;

		[Header("SFX")]

		[SerializeField][FMODUnity.EventRef]
		private string _sfx_use_car_ref;

		[SerializeField][FMODUnity.EventRef]
		private string _sfx_mouseover;

		private GasStationNarrativeContentScript _dialogs;

		private CursorBehaviour _cursor;

		/// <summary>
		/// Area that receives validate input. _future_area holds a selection made while input was
		/// blocked, and Update applies it once HandlesInputs is true again.
		/// </summary>
		private GasStationArea _current_area;
		private GasStationArea _future_area;
		/// <summary>
		/// Seconds validate has been held on the current area, compared against
		/// HOLD_ACTIVATION_DURATION.
		/// </summary>
		private float _current_area_loading = 0f;

		private UIParallax[] _parallax;

		/// <summary>
		/// Leave sets _should_leave, and the exit runs once the outro dialog has ended; _is_leaving
		/// makes that exit sequence run only once. Show resets both flags.
		/// </summary>
		private bool _should_leave = false;
		private bool _is_leaving = false;

		private bool _is_in_dialog = false;

		/// <summary>
		/// Set to 0.25 s when each dialog ends; while it is above zero, Update skips all input
		/// handling.
		/// </summary>
		private float _ignore_cooldown;

		public Action OnLeavingStation;

		public bool HandlesInputs
		{
			get
			{
				// True only with no dialog, no pending exit, no area overriding station input and
				// no open scratch ticket view.
				return !IsPlayingDialog && !_should_leave && (_current_area == null || !_current_area.OverridesStationInputs) && !_scratch_ticket_view.gameObject.activeInHierarchy;
			}
		}

		public bool IsPlayingDialog
		{
			get
			{
				return _is_in_dialog;
			}
		}

		public ActionDisplayPanel actions_display
		{
			get
			{
				return _actions_display;
			}
		}

		private void Start()
		{
			// The panel starts hidden, and Update does nothing until Show activates it. Parallax
			// components are collected including inactive children, so SetParallax reaches all of
			// them.
			_panel.SetActive(false);
			_parallax = GetComponentsInChildren<UIParallax>(true);
			_cursor = CursorBehaviour.instance;
			_cursor.ShowCursor();
			_dialogs = Configurator.instance.game_props.gas_station_props.narrative;
		}

		private void Update()
		{
			if(!_panel.activeInHierarchy)
			{
				return;
			}

			// An area can ask to leave the station; that area is hidden and the exit begins.
			if(_current_area != null && _current_area.ShouldLeaveGasStation)
			{
				LeaveArea(_current_area);
				Leave();
			}

			if(!IsPlayingDialog)
			{
				// While the cooldown remains, the rest of the frame is skipped, including the exit
				// sequence below.
				if(_ignore_cooldown > 0f)
				{
					_ignore_cooldown -= Time.deltaTime;
					return;
				}

				if(HandlesInputs)
				{
					if(InputManager.instance.Actions.cancel.IsPressed)
					{
						LeaveArea(_current_area);
						Leave();
					}
					_cursor.ChangeCursorType(_current_area != null && _current_area.Interactable ? ECursorType.pointer : ECursorType.idle);
				}

				// Applies a selection that was queued while input was blocked.
				if(HandlesInputs && _future_area != null)
				{
					SelectArea(_future_area);
				}

				if(HandlesInputs && _current_area != null)
				{
					// Areas without hold_to_activate fire on a single press. The others need
					// validate held longer than HOLD_ACTIVATION_DURATION while the cursor fill
					// runs; releasing earlier clears the progress.
					if(!_current_area.hold_to_activate)
					{
						_current_area_loading = 0f;
						if(InputManager.instance.Actions.validate.WasPressed)
						{
							_current_area.Activate();
						}
					}
					else if(InputManager.instance.Actions.validate.WasPressed)
					{
						_cursor.StartFillLoading(HOLD_ACTIVATION_DURATION, null);
						_current_area_loading = 0f;
					}
					else if(InputManager.instance.Actions.validate.IsPressed)
					{
						_current_area_loading += Time.deltaTime;
						if(_current_area_loading > HOLD_ACTIVATION_DURATION)
						{
							_current_area.Activate();
							_current_area_loading = 0f;
							_cursor.ClearLoading();
						}
					}
					else if(InputManager.instance.Actions.validate.WasReleased)
					{
						_current_area_loading = 0f;
						_cursor.ClearLoading();
					}
				}

				// Reached only after the outro dialog started by Leave has ended and the cooldown
				// has run out, because this block runs only when no dialog plays.
				if(_should_leave && !_is_leaving)
				{
					_is_leaving = true;
					SetParallax(false);
					_cursor.HideCursor();
					Hide();
					if(_loop_ambiant_ref != null)
						MusicManager.instance.StopEventRef(_loop_ambiant_ref);
					if(_loop_music_ref != null)
						MusicManager.instance.StopEventRef(_loop_music_ref);

                    // OnLeavingStation is raised only after the save has completed.
                    SaveManager.instance.Save(() => {
                        if(OnLeavingStation != null)
                            OnLeavingStation();
                    });
                }
			}
		}

		/// <summary>
		/// Data and the leaving flags are set at once. Panel activation, the intro dialog, the
		/// loops and the parallax start inside the fade callback.
		/// </summary>
		public void Show(GasStationObject data)
		{
			Data = data;
			_should_leave = false;
			_is_leaving = false;

			GameFlow.instance.FadeInOut(() => {
				_panel.SetActive(true);
                PlayDialog(EGasStationNarrative.intro);

                if (_loop_ambiant_ref != null)
					MusicManager.instance.PlayEventRef(_loop_ambiant_ref);
				if(_loop_music_ref != null)
					MusicManager.instance.PlayEventRef(_loop_music_ref);
				SetParallax(true);
				UpdateInfos();
			});
		}

		private void Hide()
		{
			GameFlow.instance.FadeInOut(() => {
				_panel.SetActive(false);
			});
		}

		/// <summary>
		/// While input is blocked, the area is only queued. Otherwise the previous area is hidden,
		/// and an interactable area becomes current and plays the hover sound; a null or
		/// non-interactable area just leaves no current area.
		/// </summary>
		public void SelectArea(GasStationArea area)
		{
			if(!HandlesInputs)
			{
				_future_area = area;
				return;
			}

			_future_area = null;
			if(_current_area != null)
			{
				LeaveArea(_current_area);
			}
			if(area != null && area.Interactable)
			{
				_current_area = area;
				if(_current_area != null)
				{
					_current_area.Show();
					MusicManager.instance.PlayEventRef(_sfx_mouseover);
				}
			}
		}

		/// <summary>
		/// Does nothing while input is blocked. The current area is cleared only if it is the one
		/// passed in, but the passed area is hidden either way.
		/// </summary>
		public void LeaveArea(GasStationArea area)
		{
			if(!HandlesInputs)
			{
				return;
			}
		
			if(_current_area == area)
			{
				_current_area = null;
			}
			if(area != null)
			{
				area.Hide();
			}
		}

		public void UpdateInfos()
		{
			GasTankPanel.instance.UpdateDisplay();
        }

        /// <summary>
        /// With a loaded save this runs at most once per night: it sets has_clerk_clues, then plays
        /// the clue intro dialog and runs callback after it. Without a loaded save, the dialog
        /// plays every time.
        /// </summary>
        public void GetClue(Action callback)
        {
            if (SaveManager.IsLoaded && SaveManager.instance.current_save.current_night.has_clerk_clues)
                return;

            if (SaveManager.IsLoaded)
                SaveManager.instance.current_save.current_night.has_clerk_clues = true;

            PlayDialog(EGasStationNarrative.shop_clues_intro, callback);
        }

        /// <summary>
        /// Allowed once per night. The ticket's price is charged only if a save is loaded and
        /// SpendMoney succeeds; otherwise nothing happens and callback is never called.
        /// </summary>
        public void BuyTicket(EGasStationShopChoice ticket_type, Action callback)
        {
            if (SaveManager.IsLoaded && SaveManager.instance.current_save.current_night.has_ticket)
                return;

            var stats = Configurator.instance.game_props.gas_station_props.GetStats(ticket_type);

            if (SaveManager.IsLoaded && SaveManager.instance.current_save.SpendMoney(stats.GetUsablePrice(), EMoneyCategory.Shop))
            {
                WalletPanel.instance.AddToWallet(-stats.GetUsablePrice());

                if (_current_area != null)
                    _current_area.gameObject.SetActive(false);

                // Builds a weighted table. The first entry is a loss, with weight 1 minus the win
                // rate and gain 0, followed by each configured gain in ascending order of amount.
                // Example: win rate 0.3 with gains (0.2, 10) and (0.1, 50) gives [(0.7, 0), (0.2,
                // 10), (0.1, 50)].
                var guaranteed_gains = (from s in stats.gains orderby s.gain ascending select new KeyValuePair<float, float>(s.probability, s.gain)).ToList();
                guaranteed_gains.Insert(0, new KeyValuePair<float, float>(1f - stats.GetWinRate(), 0f));

                float gain = RandomProbability(guaranteed_gains);

                // gain_level is the index of the first table entry holding the drawn gain, so 0
                // means a loss and larger gains get higher levels; in the example, a draw of 10
                // gives level 1. The clamp to 0..5 matches the cases in PlayTicketDialog.
                int gain_level = 0;
                if (gain > 0f)
                {
                    gain_level = 1;
                    for (int i = 0; i < guaranteed_gains.Count; i++)
                    {
                        if (guaranteed_gains[i].Value == gain)
                        {
                            gain_level = i;
                            break;
                        }
                    }
                }
                gain_level = Mathf.Clamp(gain_level, 0, 5);

                SaveManager.instance.current_save.current_night.has_ticket = true;

                // Subscribed here and removed in ScratchTicketCompleted, so each purchase handles
                // exactly one completion.
                _scratch_ticket_view.OnCompleted += ScratchTicketCompleted;
                _scratch_ticket_view.Show(new ScratchTicketObject() { stats = stats, gain_level = gain_level, money = gain, type = ticket_type, callback = callback });

                SetParallax(false);
            }
        }

        /// <summary>
        /// Restores the area and parallax that BuyTicket disabled and credits the winnings to the
        /// save, even when they are zero. The wallet changes only for a win, and the dialog for the
        /// gain level plays last.
        /// </summary>
        private void ScratchTicketCompleted(ScratchTicketObject data)
        {
            _scratch_ticket_view.OnCompleted -= ScratchTicketCompleted;

            _scratch_ticket_view.Hide();

            if (_current_area != null)
                _current_area.gameObject.SetActive(true);
            SetParallax(true);

            SaveManager.instance.current_save.EarnMoney(data.money, EMoneyCategory.Shop);

            if (data.money > 0f)
                WalletPanel.instance.AddToWallet(data.money);

            UpdateInfos();

            PlayTicketDialog(data.gain_level, data.callback);
        }

        /// <summary>
        /// Skipped if the newspaper was already taken this night. Otherwise it is marked Acquired
        /// before any payment, the price is charged if the save allows it, and callback runs in
        /// both cases.
        /// </summary>
        public void BuyNewsPaper(Action callback)
        {
            if (SaveManager.IsLoaded && SaveManager.instance.current_save.current_night.gasstation_newspaper != ENewspaperState.NotTaken)
                return;

            SaveManager.instance.current_save.current_night.gasstation_newspaper = ENewspaperState.Acquired;

            var stats = Configurator.instance.game_props.gas_station_props.GetStats(EGasStationShopChoice.newspaper);

            if (SaveManager.IsLoaded && SaveManager.instance.current_save.SpendMoney(stats.GetUsablePrice(), EMoneyCategory.Shop))
            {
                WalletPanel.instance.AddToWallet(-stats.GetUsablePrice());
                Debug.Log("Newspaper bought");
            }

            if (callback != null)
                callback();
        }

        /// <summary>
        /// Only the first call acts: it sets the exit flag, plays the car sound and starts the
        /// outro dialog, and Update finishes the exit.
        /// </summary>
        public void Leave()
		{
			if(!_should_leave)
			{
				_should_leave = true;

				if(_sfx_use_car_ref != null)
					MusicManager.instance.PlayEventRef(_sfx_use_car_ref);

				PlayDialog(EGasStationNarrative.outro);
			}
		}

		private void SetParallax(bool enabled)
		{
			if(_parallax != null)
			{
				foreach(var p in _parallax)
				{
					if(p != null)
						p.enabled = enabled;
				}
			}
		}

		/// <summary>
		/// Picks the current night's TextAsset for the narrative and starts it with no knot.
		/// _is_in_dialog is set only if the start did not throw, so a failed start leaves input
		/// enabled.
		/// </summary>
		public void PlayDialog(EGasStationNarrative narrative, Action callback = null)
		{
            TextAsset dialog = null;

            switch (narrative)
            {
                case EGasStationNarrative.intro:
                    dialog = _dialogs.current.intro;
                    break;
                case EGasStationNarrative.outro:
                    dialog = _dialogs.current.outro;
                    break;
                case EGasStationNarrative.shop_entrance:
                    dialog = _dialogs.current.shop_entrance;
                    break;
                case EGasStationNarrative.shop_exit:
                    dialog = _dialogs.current.shop_exit;
                    break;
                case EGasStationNarrative.shop_clues_intro:
                    dialog = _dialogs.current.shop_clues_intro;
                    break;
                case EGasStationNarrative.shop_clues_outro:
                    dialog = _dialogs.current.shop_clues_outro;
                    break;
                case EGasStationNarrative.shop_ticket:
                    Debug.LogError("Call PlayTicketDialog instead!");
                    break;
                default:
                    break;
            }

            try
            {
                _dialog_display.StartDialogExternal(dialog, string.Empty, OnDialogOver(callback));
                _is_in_dialog = true;
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
		}

        /// <summary>
        /// Picks a knot inside the shop_ticket asset from the gain level: 0 is the losing knot, 2
        /// to 5 are rising win tiers, and any other value, such as 1, uses the low-win knot.
        /// </summary>
        public void PlayTicketDialog(int gain_level, Action callback = null)
        {
            string knot = string.Empty;
            switch (gain_level)
            {
                case 0:
                    knot = "gasstations-shop-ticket-losinghub";
                    break;
                case 2:
                    knot = "gasstations-shop-ticket-win-good-hub";
                    break;
                case 3:
                    knot = "gasstations-shop-ticket-win-great";
                    break;
                case 4:
                    knot = "gasstations-shop-ticket-win-amazing";
                    break;
                case 5:
                    knot = "gasstations-shop-ticket-win-superb";
                    break;
                default:
                    knot = "gasstations-shop-ticket-win-low-hub";
                    break;
            }

            try
            {
                _dialog_display.StartDialogExternal(_dialogs.current.shop_ticket, knot, OnDialogOver(callback));
                _is_in_dialog = true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Builds the completion handler. It hides the dialog, starts the 0.25 s input cooldown,
        /// clears the dialog flag and then runs callback.
        /// </summary>
        private Action OnDialogOver(Action callback)
        {
            return () =>
            {
                _dialog_display.HideDialog();
                _ignore_cooldown = 0.25f;
                _is_in_dialog = false;
                if (callback != null)
                    callback();
            };
        }

        /// <summary>
        /// Adds up the weights in order and returns the value of the first entry whose running
        /// total is greater than x. With [(0.7, 0), (0.2, 10), (0.1, 50)] and x = 0.85, the totals
        /// are 0.7 and then 0.9, so the result is 10. If x is not below the full total, default(T)
        /// is returned.
        /// </summary>
        internal static T MatchingProbability<T>(List<KeyValuePair<float, T>> probabilityTable, float x)
        {
            float MaxProbabilityValue = 0f;

            foreach (var gain in probabilityTable)
            {
                MaxProbabilityValue += gain.Key;
                if (x < MaxProbabilityValue)
                {
                    return gain.Value;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Draws x uniformly between 0 and the sum of the weights, so the weights do not have to
        /// add up to 1.
        /// </summary>
        public static T RandomProbability<T>(List<KeyValuePair<float, T>> probabilityTable)
        {
            float MaxProbabilityValue = 0f;

            foreach (var gain in probabilityTable)
            {
                MaxProbabilityValue += gain.Key;
            }

            float x = UnityEngine.Random.Range(0f, MaxProbabilityValue);

            return MatchingProbability(probabilityTable, x);
        }
    }
}
