/*
 * Shows the end-of-shift summary as a chain of timed steps: a clock page, then a profits list, a
 * losses list and an animated bank balance, and finally raises OnEndShiftDisplayOver. Show hides
 * every row, snapshots the night's figures from the current save into _data, charges the night's
 * costs once, and starts step 1 inside a fade callback. NextStep reads _step, which each step
 * coroutine sets on entry, stops the running coroutine and starts the following one. Steps 1 to 3
 * call NextStep themselves after a hold, and the validate button calls it from Update to jump
 * ahead. Rows open and collapse through ShowLine and HideLine height tweens, which keep running
 * when a step coroutine is stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using NC.Dialogs;
using NC.Game.Flow;
using NC.I18N;
using NC.Inputs;
using NC.Music;
using NC.Passengers.UI;
using NC.Save;
using NC.Timeline;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace NC.UI
{
    /// <summary>
    /// Runs in edit mode too, so Awake, Start and Update guard their play-time work with
    /// Application.isPlaying.
    /// </summary>
    [ExecuteInEditMode]
    public class EndShiftPanel : MonoBehaviour
    {
        /// <summary>
        /// Used both as each row's open or close tween duration and as the wait between consecutive
        /// rows.
        /// </summary>
        private const float ITEM_DELAY = 0.35f;
        /// <summary>
        /// Pause after a group of rows before the next group or the end starts.
        /// </summary>
        private const float GROUP_END_DELAY = 0.5f;
        /// <summary>
        /// Wait used by DoSkipPause when a skip has been flagged.
        /// </summary>
        private const float GROUP_SKIP_DELAY = 1.0f;

        [Header("Common")]
        [SerializeField]
        private GameObject _root = null;
        [SerializeField]
        private ActionDisplayPanel _actions_panel = null;
        [SerializeField]
        private RectTransform _nights_rect = null;
        [SerializeField]
        private TextMeshProUGUI _nights_value = null;
        [SerializeField]
        private RectTransform _popup = null;
        [SerializeField]
        private Color _negative_color = Color.black;

        [Header("SFX")]
        [SerializeField, FMODUnity.EventRef]
        private string _sfx_new_line = string.Empty;
        [SerializeField, FMODUnity.EventRef]
        private string _sfx_new_tabback = string.Empty;

        [Header("Reveals")]
        [SerializeField]
        private PassidexRevealEndDayPanel _reveal_panel = null;

        [Header("Page 1")]
        [SerializeField]
        private GameObject _panel1 = null;
        [SerializeField]
        private TextMeshProUGUI _clock = null;

        [Header("Page 2")]
        [SerializeField]
        private GameObject _panel2 = null;

        [Header("Page 2: Start")]
        [SerializeField]
        private RectTransform _start_rect = null;
        [SerializeField]
        private TextMeshProUGUI _start_text = null;

        [Header("Page 2: Profits")]
        [SerializeField]
        private RectTransform _fares_rect = null;
        [SerializeField]
        private TextMeshProUGUI _fares_text = null;
        [SerializeField]
        private RectTransform _bonus_rect = null;
        [SerializeField]
        private TextMeshProUGUI _bonus_text = null;
        [SerializeField]
        private RectTransform _tips_rect = null;
        [SerializeField]
        private TextMeshProUGUI _tips_text = null;
        [SerializeField]
        private RectTransform _profits_rect = null;
        [SerializeField]
        private TextMeshProUGUI _profits_text = null;

        [Header("Page 2: Losses")]
        [SerializeField]
        private RectTransform _company_rect = null;
        [SerializeField]
        private TextMeshProUGUI _company_cut_text = null;
        [SerializeField]
        private TextMeshProUGUI _company_cut_desc = null;
        [SerializeField]
        private RectTransform _maintenance_rect = null;
        [SerializeField]
        private TextMeshProUGUI _maintenance_text = null;
        [SerializeField]
        private RectTransform _spending_rect = null;
        [SerializeField]
        private TextMeshProUGUI _spending_text = null;
        [SerializeField]
        private RectTransform _investigation_rect = null;
        [SerializeField]
        private TextMeshProUGUI _investigation_text = null;
        [SerializeField]
        private RectTransform _losses_rect = null;
        [SerializeField]
        private TextMeshProUGUI _losses_text = null;

        [Header("Page 2: Total")]
        [SerializeField]
        private RectTransform _bank_rect = null;
        [SerializeField]
        private TextMeshProUGUI _bank_text = null;

        /// <summary>
        /// Number of the step now running (1 to 5), or 0 before the first. NextStep starts the step
        /// after this one, so each step coroutine sets it as its first line.
        /// </summary>
        private int _step = 0;
        /// <summary>
        /// Handle to the running step coroutine, kept so NextStep can stop it before starting the
        /// next.
        /// </summary>
        private Coroutine _coroutine = null;
        /// <summary>
        /// Figures for this shift, read from the save by GetData on each Show.
        /// </summary>
        private ShiftData _data;

        //--

        private bool _can_resize = false;
        /// <summary>
        /// Set in DoStep1 and cleared in EndShift; while true, the validate button advances steps
        /// from Update.
        /// </summary>
        private bool _can_skip = false;
        /// <summary>
        /// Set on every skip; DoSkipPause reads and clears it.
        /// </summary>
        private bool _skip_requested = false;

        //--

        private RectTransform[] _items_profits = null;
        /// <summary>
        /// Together with _items_profits, the rows revealed one by one in DoStep2 and DoStep3, in
        /// array order.
        /// </summary>
        private RectTransform[] _items_losses = null;

        /// <summary>
        /// Invoked from EndShift, after the last step or a final skip.
        /// </summary>
        public Action OnEndShiftDisplayOver;

        //--

        [SerializeField] private string _end_shift_video_path = "Assets/Art/Cutscenes/EndDay.mp4";
        [SerializeField] private string _raw_image_prefab_path = "Assets/Prefabs/UI/Cutscenes/RawImage.prefab";
        [SerializeField] private string _video_player_prefab_path = "Assets/Prefabs/UI/Cutscenes/VideoPlayer.prefab";
        [SerializeField] private VideoClip _end_shift_video_clip;
        [SerializeField] private VideoPlayer _end_shift_video;
        [SerializeField] private RawImage __end_shift_raw_image;
        [SerializeField] private RawImage _raw_image_prefab;
        [SerializeField] private VideoPlayer _video_player_prefab;
        [SerializeField] private string _end_shift_video_streaming = "videos/EndDay.mp4";

        [SerializeField] private string _switch_quad_prefab_path = "Assets/Prefabs/UI/Cutscenes/SwitchQuad.prefab";

        //--

        private void OnEnable()
        {
        }

        private void Awake()
        {
            if (Application.isPlaying)
            {
                // Array order sets reveal order: fares, bonus, tips, then company cut,
                // maintenance, spending, investigation.
                _items_profits = new RectTransform[] { _fares_rect, _bonus_rect, _tips_rect };
                _items_losses = new RectTransform[] { _company_rect, _maintenance_rect, _spending_rect, _investigation_rect };
            }
        }

        private void Start()
        {
            if (Application.isPlaying)
            {
                // The panel starts hidden; Show activates _root inside the fade callback.
                _root.gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
        }

        private void Update()
        {
            // Nothing advances or resizes while the pause panel is open.
            if (Application.isPlaying && !PausePanel.is_active)
            {
                if (_can_skip && InputManager.instance.Actions.validate.WasPressed)
                {
                    _skip_requested = true;
                    _actions_panel.Blink(1);

                    MusicManager.instance.PlayEventRef(_sfx_new_line);

                    // Because NextStep stops the running coroutine, a press drops the rest of the
                    // current step. Pressing during DoStep1 jumps to DoStep2, and pressing during
                    // EndPanel ends the display at once through the default case.
                    NextStep();
                }

                if ((_step > 1) && _can_resize)
                {
                    // From step 2 on, once DoStep2 allows it, the popup copies _panel2's size
                    // every frame, so it follows the panel as rows open and close.
                    _popup.sizeDelta = ((RectTransform)_panel2.transform).sizeDelta;
                }
            }
        }

        public void Show()
        {
            //Instantiating the image:
            __end_shift_raw_image = Instantiate(_raw_image_prefab, transform, false);
            __end_shift_raw_image.name = "RawImage";
            // As the first sibling, the raw image is drawn behind the panel's other UI children.
            __end_shift_raw_image.transform.SetAsFirstSibling();
            __end_shift_raw_image.transform.localPosition = new Vector3(0, 0, 0);

            //Instantiating the video player:
            _end_shift_video = Instantiate(_video_player_prefab, transform, false);
            _end_shift_video.name = "EndShiftVideo";
            _end_shift_video.playOnAwake = true;

            _end_shift_video.clip = _end_shift_video_clip;

            // Every row starts hidden; the steps reveal them with ShowLine.
            _panel1.SetActive(false);
            _panel2.SetActive(false);

            foreach (RectTransform item in _items_profits)
            {
                item.gameObject.SetActive(false);
            }
            _profits_rect.gameObject.SetActive(false);

            foreach (RectTransform item in _items_losses)
            {
                item.gameObject.SetActive(false);
            }

            _start_rect.gameObject.SetActive(false);
            _losses_rect.gameObject.SetActive(false);
            _bank_rect.gameObject.SetActive(false);

            _data = GetData();
            // saved_balance holds the money before the costs below are charged.
            _data.saved_balance = SaveManager.instance.current_save.money;

            // Apply the shift costs; this will be done once per session.
            if (!SaveManager.instance.current_save.current_night.costs_set)
            {
                // Keyed on the night's costs_set flag, so showing the panel again for the same
                // night does not charge twice.
                SaveManager.instance.current_save.SpendMoney(_data.costs.total, EMoneyCategory.Costs);
                SaveManager.instance.current_save.current_night.costs_set = true;
            }

            _nights_value.text = SaveManager.instance.current_save.current_night.night_id.ToString();

            _fares_text.text = _data.fare.ToString("0.##€");
            _bonus_text.text = _data.bonus.ToString("0.##€");
            _tips_text.text = _data.tips.ToString("0.##€");
            _profits_text.text = _data.profits.ToString("0.##€");

            // The minus in the format is a literal, so a cost of 3.2 prints as "-3.2€".
            _company_cut_text.text = _data.costs.cut.ToString("-0.##€");
            // The label's current text serves as the localization key and is replaced by the
            // formatted result. The fares ratio fills the placeholder as a percentage, e.g. 0.25
            // becomes 25.
            string desc = _company_cut_desc.text;
            _company_cut_desc.text = string.Format(LocalizationManager.instance.GetLocalizedString(desc), Configurator.instance.game_props.money_props.company_fares_ratio * 100f);
            _maintenance_text.text = _data.costs.car.ToString("-0.##€");
            _spending_text.text = _data.costs.rent_food_cigs_shop.ToString("-0.##€");
            _investigation_text.text = _data.investigation_cost.ToString("-0.##€");
            _losses_text.text = _data.losses.ToString("-0.##€");

            _start_text.text = _data.start_balance.ToString("0.##€");
            if (_data.start_balance < 0)
            {
                _start_text.color = _negative_color;
            }

            _bank_text.text = string.Empty;

            _can_resize = false;
            // Until DoStep2 enables resizing, the popup keeps the size of the night-number block.
            _popup.sizeDelta = _nights_rect.sizeDelta;

            // Reset so the first NextStep in the callback starts DoStep1.
            _step = 0;

            _can_skip = false;

            // The root appears and step 1 starts only when GameFlow runs this callback.
            GameFlow.instance.FadeInOut(() =>
            {
                _root.gameObject.SetActive(true);

                // The reveal panel is shown only when the night has at least one reveal, and is
                // hidden when the list is null or empty.
                if (_data.reveals != null &&
                    _data.reveals.Count != 0)
                {
                    _reveal_panel.Show(_data.reveals);
                }
                else
                {
                    _reveal_panel.Hide();
                }

                NextStep();
            });
        }

        public void Hide()
        {
            _root.gameObject.SetActive(false);
            // Also deactivates the video objects created by Show, which instantiates new ones on
            // each call.
            __end_shift_raw_image.gameObject.SetActive(false);
            _end_shift_video.gameObject.SetActive(false);
        }

        /// <summary>
        /// When a skip has been flagged, clears the flag and waits GROUP_SKIP_DELAY (1 s);
        /// otherwise it ends at once.
        /// </summary>
        private IEnumerator DoSkipPause()
        {
            if (_skip_requested)
            {
                _skip_requested = false;

                yield return new WaitForSeconds(GROUP_SKIP_DELAY);
            }
        }

        /// <summary>
        /// Page 1 shows the clock and enables skipping. After 2.5 s it swaps in the time one minute
        /// later, fading it in from transparent white over 0.75 s while sliding it down 21 units
        /// into place over 1 s, then moves on after a further 3.5 s.
        /// </summary>
        private IEnumerator DoStep1()
        {
            _step = 1;

            _panel1.SetActive(true);
            _panel2.SetActive(false);

            _clock.text = TimelineManager.instance.GetClock(0);

            // Hack: Allow the skip validation after the 1st screen.
            _can_skip = true;
            _actions_panel.Show(InControl.InputControlType.Action1, "UI.ENDSHIFT.SUMUP.CONTINUE");

            yield return new WaitForSeconds(2.5f);

            string clock_plus_one_minute = TimelineManager.instance.GetClockDate(0).AddMinutes(1f).ToString(TimelineManager.instance.GetClockFormat());
            _clock.color = new Color(Color.white.r, Color.white.g, Color.white.b, 0f);
            _clock.text = clock_plus_one_minute;
            _clock.DOFade(1f, 0.75f);

            Vector3 start_position = _clock.transform.position;
            _clock.transform.position = start_position + new Vector3(0f, 21f, 0f);
            _clock.transform.DOMove(start_position, 1f).SetEase(Ease.OutCubic);

            yield return new WaitForSeconds(3.5f);

            NextStep();
        }

        /// <summary>
        /// Page 2, profits: the start balance, then after 0.5 s the three profit rows 0.35 s apart,
        /// then the profits total, held for 3.5 s, which is about 5 s in all.
        /// </summary>
        private IEnumerator DoStep2()
        {
            _step = 2;

            _panel1.SetActive(false);
            _panel2.SetActive(true);

            _can_resize = false;

            // Resizing waits until the end of the frame in which _panel2 is activated, so Update
            // does not copy its size before then.
            yield return new WaitForEndOfFrame();

            _can_resize = true;

            // ---

            ShowLine(_start_rect, ITEM_DELAY);

            yield return new WaitForSeconds(GROUP_END_DELAY);

            // ---

            foreach (RectTransform item in _items_profits)
            {
                ShowLine(item, ITEM_DELAY);
                yield return new WaitForSeconds(ITEM_DELAY);
            }

            // ---

            ShowLine(_profits_rect, ITEM_DELAY);

            yield return new WaitForSeconds(3.5f);

            NextStep();
        }

        /// <summary>
        /// Collapses the profit rows all at once, with no wait between them, and keeps the start
        /// and profits rows. After 0.5 s it reveals the four loss rows and the losses total in the
        /// same way as step 2.
        /// </summary>
        private IEnumerator DoStep3()
        {
            _step = 3;

            // ---

            foreach (RectTransform item in _items_profits)
            {
                HideLine(item, ITEM_DELAY);
            }

            // Activated again in case step 2 was skipped before these rows were shown.
            _start_rect.gameObject.SetActive(true);
            _profits_rect.gameObject.SetActive(true);

            yield return new WaitForSeconds(GROUP_END_DELAY);

            // ---

            foreach (RectTransform item in _items_losses)
            {
                ShowLine(item, ITEM_DELAY);
                yield return new WaitForSeconds(ITEM_DELAY);
            }

            // ---

            ShowLine(_losses_rect, ITEM_DELAY);

            yield return new WaitForSeconds(3.5f);

            NextStep();
        }

        /// <summary>
        /// Collapses the loss rows and keeps the losses total. After 0.75 s it opens the bank row,
        /// and after 1.25 s more it counts from the start balance to the saved money over 1 s. It
        /// never calls NextStep, so the display stays here until validate is pressed.
        /// </summary>
        private IEnumerator DoStep4()
        {
            _step = 4;

            // ---

            foreach (RectTransform item in _items_losses)
            {
                HideLine(item, ITEM_DELAY);
            }

            // Activated in case step 3 was skipped before the total was shown.
            _losses_rect.gameObject.SetActive(true);

            // If the saved money does not equal start + profits - losses, the save is set to that
            // sum, so the shown result always matches the computed one. This is done before the
            // first wait, so a skip can't stop the step before it.
            float end = SaveManager.instance.current_save.money;
            if (end != _data.end_balance)
            {
                SaveManager.instance.current_save.money = _data.end_balance;
                end = SaveManager.instance.current_save.money;
            }

            // If the step is skipped during this wait or the next one, the bank row keeps whatever
            // text it has then: empty from Show, or the start balance.
            yield return new WaitForSeconds(0.75f);

            // ---

            ShowLine(_bank_rect, ITEM_DELAY);

            float start = _data.start_balance;
            float current = start;

            _bank_text.text = start.ToString("0.##€");

            yield return new WaitForSeconds(1.25f);

            // The tween is not tied to this coroutine, so it keeps counting even if a skip stops
            // the step. Example: with start 40 and end -12.5, the text falls from 40€ to -12.5€
            // and takes _negative_color once the value drops below zero.
            DOTween.To(() => current, x => current = x, end, 1f).OnUpdate(() =>
            {
                _bank_text.text = current.ToString("0.##€");
                if (current < 0)
                {
                    _bank_text.color = _negative_color;
                }
            });
        }

        /// <summary>
        /// Step 5 makes sure the bank row is visible, then ends the display after 0.5 s; pressing
        /// validate during that time ends it at once instead.
        /// </summary>
        private IEnumerator EndPanel()
        {
            _step = 5;

            _bank_rect.gameObject.SetActive(true);

            yield return new WaitForSeconds(GROUP_END_DELAY);

            EndShift();
        }


        /// <summary>
        /// Each call ends the current step coroutine, so a step's own trailing call and a skip
        /// press both lead to the same next step. For a _step of 5 or more it calls EndShift
        /// directly.
        /// </summary>
        private void NextStep()
        {
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
                _coroutine = null;
            }

            switch (_step)
            {
                case 0:
                    _coroutine = StartCoroutine(DoStep1());
                    break;
                case 1:
                    _coroutine = StartCoroutine(DoStep2());
                    break;
                case 2:
                    _coroutine = StartCoroutine(DoStep3());
                    break;
                case 3:
                    _coroutine = StartCoroutine(DoStep4());
                    break;
                case 4:
                    _coroutine = StartCoroutine(EndPanel());
                    break;
                default:
                    EndShift();
                    break;
            }
        }

        private void EndShift()
        {
            _actions_panel.Hide();
            // Clearing this stops Update from calling NextStep again after the display is over.
            _can_skip = false;

            if (OnEndShiftDisplayOver != null)
            {
                OnEndShiftDisplayOver();
            }
        }

        /// <summary>
        /// When no save is loaded, returns a ShiftData whose fields are left at their defaults.
        /// </summary>
        private ShiftData GetData()
        {
            ShiftData data = new ShiftData();

            if (SaveManager.IsLoaded)
            {
                NightSave night_save = SaveManager.instance.current_save.current_night;

                // Only encounters of type played count as customers.
                IEnumerable<EncounterSave> encounters = night_save.encounters.Where(e => e.type == eEncounterType.played);

                data.start_balance = night_save.starting_bank_account_balance;
                data.reveals = night_save.reveals;
                data.customers_count = encounters.Count();
                // Money values are rounded to two decimals, e.g. 12.3456 becomes 12.35, matching
                // the two-decimal labels.
                data.fare = (float)Math.Round(night_save.fares, 2);
                data.tips = (float)Math.Round(night_save.tips, 2);
                data.bonus = (float)Math.Round(night_save.extra_profits, 2);
                data.kms = night_save.kms;
                data.investigation_cost = (float)Math.Round(night_save.investigation_costs, 2);
                data.cigs = night_save.cigarettes;
                data.costs = night_save.GetCosts();
            }

            return data;
        }

        /// <summary>
        /// Opens a row by growing its height from 0 back to its current height while keeping its
        /// width.
        /// </summary>
        private void ShowLine(RectTransform rect, float duration)
        {
            MusicManager.instance.PlayEventRef(_sfx_new_line);

            Vector2 size = rect.sizeDelta;
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, 0f);
            rect.gameObject.SetActive(true);

            // Stops any tween still on this rect, e.g. a HideLine whose completion would otherwise
            // deactivate the row after it reopens.
            rect.DOKill();
            rect.DOSizeDelta(size, duration).SetEase(Ease.OutQuart);
        }

        /// <summary>
        /// Collapses the row's height to 0, then restores the saved size and deactivates it, so a
        /// later ShowLine reads the full height again.
        /// </summary>
        private void HideLine(RectTransform rect, float duration)
        {
            MusicManager.instance.PlayEventRef(_sfx_new_tabback);

            Vector2 saved_size = rect.sizeDelta;

            rect.DOKill();
            rect.DOSizeDelta(new Vector2(saved_size.x, 0f), duration).SetEase(Ease.OutQuart).OnComplete(() =>
            {
                rect.sizeDelta = saved_size;
                rect.gameObject.SetActive(false);
            });
        }
    }
}
