/*
 * Drives the radio and newspaper buttons that appear while driving the taxi. Start links each
 * button's block cost to Configurator, sets their unlock states and hides both panels. Show
 * reveals the radio and then the newspaper, as allowed by the pace config for the current night
 * and encounter count, unless the player is free roaming or on the last night. ReadNewspaper and
 * ListenToRadio spend timeline blocks and record one action per Show. Hide stops any dialog,
 * clears focus and hides both panels.
 */
namespace NC.Roaming.UI
{
    using Dialogs.Display;
    using Music;
    using DG.Tweening;
    using Game;
    using UnityEngine;
    using UnityEngine.UI;
    using Game.Flow;
    using Save;
    using TMPro;
    using NC.Timeline;

    /// <summary>
    /// Manage the flow of events while driving, newspaper and radio
    /// </summary>
    public class RoamingPanel : MonoBehaviour
    {
        /// <summary>
        /// Awake assigns this, so the instance is whichever panel ran Awake last.
        /// </summary>
        public static RoamingPanel instance;

        [SerializeField]
        GamePaceConfiguration _pace_config = default;
        public ERoamingAction action { get; private set; }
        [SerializeField]
        DialogDisplay _dialog_display = default;
        /// <summary>
        /// Visibility comes from the two buttons' parent objects, which Start, Show and Hide
        /// toggle, not from this panel's own object.
        /// </summary>
        public bool is_visible => _newspaper.transform.parent.gameObject.activeInHierarchy || _radio.transform.parent.gameObject.activeInHierarchy;
        public DialogDisplay dialog_display => _dialog_display;

        [Header("Radio")]
        [SerializeField]
        RoamingActionButton _radio = default;
        [Header("Newspaper")]
        [SerializeField]
        RoamingActionButton _newspaper = default;
        [SerializeField]
        TextMeshProUGUI _newspaper_count = default;
        [SerializeField]
        Image _newspaper_icon = default;
        [SerializeField]
        Sprite _newspaper_inactive_sprite = default;
        [SerializeField]
        Sprite _newspaper_active_sprite = default;

        /// <summary>
        /// Show sets this after its free-roaming check and Hide clears it. While it is false,
        /// Focus, ReadNewspaper and ListenToRadio do nothing.
        /// </summary>
        bool is_active;
        /// <summary>
        /// Focus and Hide call LoseFocus on the stored button before replacing or clearing it, so
        /// at most one button stays focused.
        /// </summary>
        RoamingActionButton _highlighted;
        SoundProperties _sounds_props;

        void Awake()
        {
            instance = this;
            action = ERoamingAction.none;
        }

        void Start()
        {
            // The lambdas read game_props on every call, so the cost is looked up when it is asked
            // for, not fixed here.
            _radio.GetBlockCost = () => Configurator.instance.game_props.radio_blocks_cost;
            _newspaper.GetBlockCost = () => Configurator.instance.game_props.newspaper_blocks_cost;

            // Sets the buttons' availability from the save before both panels are hidden until
            // Show.
            CheckUnlocks();

            _newspaper.transform.parent.gameObject.SetActive(false);
            _radio.transform.parent.gameObject.SetActive(false);

            SetNewspaperCount();

            // ReadNewspaper reads the sound properties cached here, so Start must have run before
            // it is called.
            _sounds_props = Configurator.instance.game_props.sound_props;
        }  

        public void Show()
        {
            // Returning here leaves is_active false, so the buttons also ignore input while free
            // roaming.
            if (SaveManager.instance.current_save.is_freeroaming)
                return;

            is_active = true;
            // Clearing the action lets the player make one new choice each time the panel is
            // shown.
            action = ERoamingAction.none;

            NightSave sav = SaveManager.instance.current_save.current_night;
            NightPaceConfig pace = _pace_config.GetPaceConfig(sav.night_id, sav.encounter_played_count);

            // When both features are on, the radio appears at once and the newspaper one second
            // later. When only the newspaper is on, it appears at once with no interval.
            Sequence s = DOTween.Sequence();

            if(!sav.is_the_last_night)
            {
                if (pace.radio)
                    s.AppendCallback(() => ShowRadio());

                if (pace.newspaper)
                {
                    if (pace.radio)
                        s.AppendInterval(1);

                    s.AppendCallback(() => ShowNewspaper());
                }
            }
            else
            {
                // On the last night, both panels are switched off directly, with no animation.
                _newspaper.transform.parent.gameObject.SetActive(false);
                _radio.transform.parent.gameObject.SetActive(false);
            }
        }

        void ShowNewspaper()
        {
            // This runs as a sequence callback, possibly a second after Show, so the free-roaming
            // state is checked again.
            if (SaveManager.instance.current_save.is_freeroaming)
                return;

            UIAnimations.ShowPanel(this.gameObject, _newspaper.transform.parent.gameObject);
            SetNewspaperCount();
        }

        void SetNewspaperCount()
        {
            NightSave sav = SaveManager.instance.current_save.current_night;
            int count = 0;

            if (sav.gasstation_newspaper == ENewspaperState.Acquired)
                count++;

            if (sav.passenger_newspaper == ENewspaperState.Acquired)
                count++;

            // The badge appears only when both newspapers are acquired (count 2). With one or
            // none, its parent is hidden.
            if (count > 1)
            {
                _newspaper_count.transform.parent.gameObject.SetActive(true);
                _newspaper_count.text = count.ToString();
            }
            else
                _newspaper_count.transform.parent.gameObject.SetActive(false);
        }

        void ShowRadio()
        {
            if (SaveManager.instance.current_save.is_freeroaming)
                return;

            UIAnimations.ShowPanel(this.gameObject, _radio.transform.parent.gameObject);
        }

        public void Hide()
        {
            is_active = false;

            // Any dialog still running is stopped so it does not outlive the hidden panel.
            if (_dialog_display.has_dialog)
                _dialog_display.ForceStop();

            if(_highlighted != null)
                LoseFocus(_highlighted);

            _highlighted = null;

            UIAnimations.HidePanel(this.gameObject, _newspaper.transform.parent.gameObject, null);
            UIAnimations.HidePanel(this.gameObject, _radio.transform.parent.gameObject, null);
        }

        public void Focus(RoamingActionButton button)
        {
            // Focus requests are ignored unless Show has activated the panel.
            if(!is_active)
                return;

            if (_highlighted != null)
                LoseFocus(_highlighted);

            _highlighted = button;
            button.Focus();
        }

        public void LoseFocus(RoamingActionButton button)
        {
            button.LoseFocus();
        }

        public void CheckUnlocks()
        {
            NightSave sav = SaveManager.instance.current_save.current_night;

            // On the last night, both actions are locked whatever newspapers were acquired.
            if (sav.is_the_last_night)
            {
                _newspaper.SetState(false);
                _radio.SetState(false);
            }
            else
            {
                // The newspaper unlocks if either the gas-station or the passenger newspaper was
                // acquired. The icon sprite follows the resulting is_available.
                _newspaper.SetState(sav.gasstation_newspaper == ENewspaperState.Acquired || sav.passenger_newspaper == ENewspaperState.Acquired);
                _newspaper_icon.sprite = _newspaper.is_available ? _newspaper_active_sprite : _newspaper_inactive_sprite;
                _radio.SetState(true);
            }
        }

        public void ReadNewspaper()
        {
            if(!is_active)
                return;

            // Once an action is recorded, later clicks are ignored until Show resets it.
            if (action != ERoamingAction.none)
                return;

            if (_newspaper.is_available)
            {
                // Any timeline preview is cancelled before the newspaper's block cost is consumed
                // for the Taxi scene.
                TimelineManager.instance.CancelPreview();
                NC.Timeline.TimelineManager.instance.Consume(Configurator.instance.game_props.newspaper_blocks_cost, ENightScene.Taxi);
                action = ERoamingAction.read_newspaper;

                // The select sound plays only when a sound reference is configured.
                if(!string.IsNullOrEmpty(_sounds_props.roaming_newspaper_select_sfx))
                    MusicManager.instance.PlayEventRef(_sounds_props.roaming_newspaper_select_sfx);
            }
        }

        public void ListenToRadio()
        {
            if(!is_active)
                return;

            if (action != ERoamingAction.none)
                return;

            if (_radio.is_available)
            {
                // Same order as the newspaper: cancel the preview, consume the radio's block cost,
                // then record the action.
                TimelineManager.instance.CancelPreview();
                NC.Timeline.TimelineManager.instance.Consume(Configurator.instance.game_props.radio_blocks_cost, ENightScene.Taxi);
                action = ERoamingAction.listen_to_radio;
            }
        }

    }
}
