/*
 * Runs the gas station shop. Entering plays an entrance dialog, dims the screen and fades in the
 * item panel. Each frame it then handles hover selection, buying with validate, and leaving with
 * cancel or once nothing is left to buy. Choices are child GasStationShopChoice components that
 * call SelectChoice and UnselectChoice. While _block_inputs is set or a station dialog plays,
 * those calls are deferred or ignored. A purchase clears the selection, blinks the prompt and
 * hands off to the station's newspaper, ticket or clue routine; its callback unblocks inputs,
 * recomputes every choice from the save and fades the panel back in.
 */
using DG.Tweening;
using FMODUnity;
using NC.Inputs;
using NC.Music;
using NC.Save;
using NC.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NC.GasStation.UI
{
    public class GasStationShopArea : GasStationArea
    {
        [Header("Shop")]
        [SerializeField] protected Image _fader = default;
        /// <summary>
        /// Popup offered before entering; Start also makes it the base area's action panel.
        /// </summary>
        [SerializeField] protected GasStationPopUp _enter_action = default;
        [SerializeField] protected Image _enter_action_prompt = default;
        [SerializeField] protected GameObject _choices_panel = default;
        [Header("Shop: items")]
        [SerializeField] protected Text _current_choice_text = default;
        [SerializeField] protected Text _current_choice_price_text = default;
        [Header("SFX")]
        [SerializeField, FMODUnity.EventRef] private string _sfx_enter_station = default;
        [SerializeField, FMODUnity.EventRef] private string _sfx_buy_newspaper = default;
        [SerializeField, FMODUnity.EventRef] private string _sfx_buy_ticket = default;
        [SerializeField, FMODUnity.EventRef] private string _sfx_talk_clerks = default;
        [SerializeField, FMODUnity.EventRef] private string _sfx_mouseover_submenu = default;

        /// <summary>
        /// Every GasStationShopChoice under the choices panel, inactive ones included, collected
        /// once in Start.
        /// </summary>
        private GasStationShopChoice[] _all_choices = default;        
        /// <summary>
        /// Choice under the cursor. When not null, Update turns on cursor friction and the action
        /// cursor, and validate buys this choice.
        /// </summary>
        private GasStationShopChoice _current_choice=null;
        /// <summary>
        /// Selection requested while inputs were blocked or a dialog played; Update applies it on
        /// the first unblocked frame, instead of handling validate.
        /// </summary>
        private GasStationShopChoice _future_choice = null;
        /// <summary>
        /// Set through the entrance dialog and each purchase. While true, Update does nothing and
        /// SelectChoice and UnselectChoice are deferred or ignored.
        /// </summary>
        private bool _block_inputs = default;

        protected override void Start()
        {
            base.Start();
            // Passing true includes inactive children, so choices disabled in the scene are still
            // found.
            _all_choices = _choices_panel.GetComponentsInChildren<GasStationShopChoice>(true);
            SetChoicesActivation(false);
            _choices_panel.SetActive(false);
            _fader.color = new Color(_fader.color.r, _fader.color.g, _fader.color.b, 0);
            _action_panel = _enter_action;
        }

        protected void Update()
        {
            // Shop handling runs only after Activate sets OverridesStationInputs, and pauses
            // during purchases and dialogs.
            if (OverridesStationInputs && _block_inputs==false && _station.IsPlayingDialog == false)
            {
                InputManager.instance.Actions.SetFriction(_current_choice != null);
                CursorBehaviour.instance.ChangeCursorType(_current_choice != null ? Inputs.ECursorType.action : ECursorType.regular);
                
                if (_future_choice != null)
                {
                    SelectChoice(_future_choice);
                }
                else if (InputManager.instance.Actions.validate.WasPressed && _current_choice!=null)
                {
                    // buyable needs both availability and enough money; validate on any other
                    // choice does nothing.
                    if (_current_choice.buyable)
                    {
                        // The enum value is captured before UnselectCurrentChoice clears
                        // _current_choice, because the lambda runs later.
                        EGasStationShopChoice bought_choice = _current_choice.choice;
                        UnselectCurrentChoice();
                        InputManager.instance.Actions.SetFriction(false);
                        CursorBehaviour.instance.ChangeCursorType(ECursorType.regular);

                        BlinkPrompt(
                            () => {
                                Debug.Log("Gas Station: Buy/Use " + bought_choice);
                                _station.actions_display.Hide();
                                // Stays set until the purchase routine calls back. In the default
                                // branch, the ShowShopItems callback inside OnShopItemBought
                                // clears it instead.
                                _block_inputs = true; 
                                switch (bought_choice)
                                {

                                    case EGasStationShopChoice.newspaper: 
                                        // The newspaper path keeps the item panel visible and
                                        // plays its sound only when the station reports the
                                        // purchase done.
                                        _station.BuyNewsPaper(() => { 
                                            _block_inputs = false;
                                            MusicManager.instance.PlayEventRef(_sfx_buy_newspaper);
                                            OnShopItemBought();                                            
                                        }); 
                                        break;
                                    
                                    case EGasStationShopChoice.ticket_joyeux_sourire:
                                    case EGasStationShopChoice.ticket_cash_cash_cash:
                                    case EGasStationShopChoice.ticket_versailles: 
                                        // Tickets and clues hide the panel and play their sound at
                                        // once; the panel returns through OnShopItemBought.
                                        HideShopItems();
                                        MusicManager.instance.PlayEventRef(_sfx_buy_ticket);
                                        _station.BuyTicket(bought_choice, () => { 
                                            _block_inputs = false; 
                                            OnShopItemBought(); 
                                        }); 
                                        break;

                                    case EGasStationShopChoice.tips: 
                                        HideShopItems();
                                        MusicManager.instance.PlayEventRef(_sfx_talk_clerks);
                                        _station.GetClue(() => { 
                                            _block_inputs = false; 
                                            OnShopItemBought(); 
                                        }); 
                                        break;

                                    default:
                                        Debug.LogError("Unknow shop choice: " + bought_choice);
                                        OnShopItemBought();
                                        break;

                                }
                                
                            }, 
                            null);
                    }
                }
                // Checked on every unblocked frame, so buying the last remaining item closes the
                // shop as soon as inputs are unblocked.
                if(HasChoicesLeft()==false)
                {
                    _station.actions_display.Hide();
                    ExitShop();
                }
                if (InputManager.instance.Actions.cancel.WasPressed)
                {
                    _station.actions_display.BlinkAndHide(1);
                    ExitShop();
                }
            }
        }


        /// <summary>
        /// Shared end of every purchase: plays the validate sound, forgets the choice, fades the
        /// panel back in and recomputes each choice's availability and affordability from the
        /// updated save.
        /// </summary>
        private void OnShopItemBought()
        {
            MusicManager.instance.PlayEventRef(Configurator.instance.game_props.sound_props.ui_validate_sfx);
            _current_choice = null;
            ShowShopItems(() => {
                _block_inputs = false;
                _station.actions_display.ShowBack();
            });
            SetChoicesActivation(true);
        }

        /// <summary>
        /// Ignored while a dialog plays. Otherwise it blinks the prompt, takes over station inputs
        /// and blocks them through the shop_entrance dialog. Once that dialog ends, it dims the
        /// screen, shows the choices and clears any selection.
        /// </summary>
        public override void Activate()
        {
            if(_station.IsPlayingDialog)
            { 
                return;
            }

            Debug.Log("Gas Station: enter shop");
            InputManager.instance.Actions.SetFriction(false);
            MusicManager.instance.PlayEventRef(_sfx_enter_station);
            BlinkPrompt(
                () => {
                    HidePopup();
                    OverridesStationInputs = true;
                    _block_inputs = true;
                    _station.PlayDialog(EGasStationNarrative.shop_entrance, () => {                         
                        _fader.DOFade(0.42f, 0.5f).SetEase(Ease.InOutSine);
                        ShowShopItems( () => { 
                            _block_inputs = false;
                            _station.actions_display.ShowBack();
                        });
                        SetChoicesActivation(true);
                        // Clears highlights and buy popups left from an earlier visit.
                        foreach (GasStationShopChoice choice in _all_choices) { choice.Unselect(); }
                        _current_choice = null;
                    });
                },
                null);
        }

        /// <summary>
        /// Returns the station to its normal state: friction on, overlay faded out, selection
        /// cleared, popup and panel hidden, input override released. Does nothing while a dialog
        /// plays.
        /// </summary>
        private void Deactivate()
        {
            if (_station.IsPlayingDialog)
            {
                return;
            }

            InputManager.instance.Actions.SetFriction(true);
            _fader.DOFade(0.0f, 0.5f).SetEase(Ease.InOutSine);            
            UnselectCurrentChoice();
            HidePopup();
            HideShopItems();

            OverridesStationInputs = false;
        }

        private void ExitShop()
        {
            // Runs before the exit dialog starts, because Deactivate returns early once a dialog
            // is playing.
            Deactivate();            
            Debug.Log("Gas Station: Leave shop");
            _station.PlayDialog(EGasStationNarrative.shop_exit, null);            
        }


        /// <summary>
        /// Shows the area and its entry popup only while something remains to buy; Deactivate first
        /// resets any leftover shop state.
        /// </summary>
        public override void Show()
        {
            if (HasChoicesLeft())
            {
                Deactivate();
                base.Show();
                ShowPopup(_enter_action);
            }
        }


        /// <summary>
        /// Fades the panel's CanvasGroup in over 0.5 s. With no CanvasGroup, or alpha already 1,
        /// the callback runs at once, so callers that unblock inputs in it are never left waiting.
        /// </summary>
        private void ShowShopItems(TweenCallback callback=null)
        {
            _choices_panel.SetActive(true);
            CanvasGroup panel = _choices_panel.GetComponent<CanvasGroup>();
            if (panel == null || panel.alpha==1.0f)
            {
                if (callback != null) callback();
            }
            else
            {
                // Kills a running fade-out so its OnComplete cannot deactivate the panel after
                // this fade-in starts.
                panel.DOKill();
                panel.DOFade(1, 0.5f).SetEase(Ease.InOutSine).OnComplete(callback);
                
            }
        }

        /// <summary>
        /// Fades the panel to 0 over 0.5 s and deactivates it only when the fade finishes.
        /// </summary>
        private void HideShopItems()
        {
            CanvasGroup panel = _choices_panel.GetComponent<CanvasGroup>();
            panel.transform.DOKill();
            panel.DOKill();
            panel.DOFade(0, 0.5f).SetEase(Ease.InOutSine).OnComplete(new TweenCallback( ()=> { _choices_panel.SetActive(false); }));
        }

        /// <summary>
        /// True while any of tonight's ticket, newspaper or clerk clues is still unobtained; money
        /// is not considered.
        /// </summary>
        private bool HasChoicesLeft()
        {
            return SaveManager.instance.current_save.current_night.has_ticket==false ||
                SaveManager.instance.current_save.current_night.gasstation_newspaper == ENewspaperState.Missing ||
                SaveManager.instance.current_save.current_night.has_clerk_clues==false;
        }

        /// <summary>
        /// With true, enables each choice and sets its availability from tonight's save and its
        /// affordability from money compared with the configured price. With false, disables all of
        /// them. Every buy popup is hidden either way.
        /// </summary>
        private void SetChoicesActivation(bool active)
        {
            foreach (GasStationShopChoice choice in _all_choices)
            {
                if (active)
                {
                    bool may_buy_yet = true;
                    ShopItemStats stats = Configurator.instance.game_props.gas_station_props.GetStats(choice.choice);
                    float price = stats.GetUsablePrice();
                    bool is_able_to_buy = SaveManager.instance.current_save.money >= price;
                    
                    // A choice of none of these three kinds keeps may_buy_yet true and depends
                    // only on money.
                    if (choice.choice.IsTicket())
                    {
                        may_buy_yet = SaveManager.instance.current_save.current_night.has_ticket==false;
                    }
                    else if (choice.choice.IsNewspaper())
                    {
                        may_buy_yet = SaveManager.instance.current_save.current_night.gasstation_newspaper == ENewspaperState.Missing;                            
                    }
                    else if (choice.choice.IsClue())
                    {
                        may_buy_yet = SaveManager.instance.current_save.current_night.has_clerk_clues == false;
                    }

                    choice.gameObject.SetActive(true);
                    choice.SetState(may_buy_yet, is_able_to_buy);
                }
                else
                {
                    choice.gameObject.SetActive(false);
                }

                if(choice.buy_action!=null)
                {
                    choice.buy_action.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Called by choices on hover. While blocked, the request is stored for Update. Otherwise
        /// it replaces the selection, highlights the new choice and writes its name and price into
        /// the info texts; a null choice only clears the selection.
        /// </summary>
        public void SelectChoice(GasStationShopChoice choice)
        {
            if(_block_inputs || _station.IsPlayingDialog)
            {
                _future_choice = choice;
                return;
            }
            _future_choice = null;
            UnselectCurrentChoice();
            _current_choice = choice;
            if (_current_choice != null)
            {
                _current_choice.Select();
                MusicManager.instance.PlayEventRef(_sfx_mouseover_submenu);
                ShopItemStats stats = Configurator.instance.game_props.gas_station_props.GetStats(_current_choice.choice);
                _current_choice_text.text = stats.name;
                // The name is written first, then the LocalizedText component on the same object
                // is refreshed from it.
                _current_choice_text.GetComponent<I18N.LocalizedText>().UpdateKeyAndTextContent();
                _current_choice_price_text.text = stats.GetUsablePrice().ToString();
            }
        }

        /// <summary>
        /// The argument is not used; this clears whatever is selected. While blocked it does
        /// nothing, and any pending _future_choice stays.
        /// </summary>
        public void UnselectChoice(GasStationShopChoice choice)
        {
            if (_block_inputs || _station.IsPlayingDialog)
            {
                return;
            }            
            UnselectCurrentChoice();
        }

        private void UnselectCurrentChoice()
        {
            if (_current_choice != null)
            {
                _current_choice.Unselect();
                _current_choice = null;
            }            
        }

        /// <summary>
        /// The area accepts interaction only while something remains to buy.
        /// </summary>
        public override bool Interactable { get { return HasChoicesLeft(); } }
    }
}
