/*
 * Shows a bar of up to four input prompts, each pairing a controller button with a localized
 * label. Show turns on a panel for each slot whose action is not InputControlType.None, fades the
 * bar in and picks a horizontal or vertical layout group. Hide fades the bar out and deactivates
 * it when the fade ends. Blinking, highlighting and timed background fills address slots by a
 * 1-based number.
 */
using InControl;
using NC.I18N;
using NC.Inputs;
using NC.Music;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NC.UI
{
    /// <summary>
    /// One prompt slot. Its fields hold component references, so copies of the struct still act on
    /// the same scene objects.
    /// </summary>
    [System.Serializable]
    public struct ActionDisplay
    {
        public GameObject panel;
        public Image background;
        public UIDynamicButton button;
        public TextMeshProUGUI text;

        /// <summary>
        /// Resets the background to a transparent simple image, which also undoes a fill set by
        /// FillBackground. The label is written before LocalizedText updates from it; callers in
        /// this class pass keys such as SELECT_KEY as the text.
        /// </summary>
        public void SetData(string action1_text, InputControlType action1)
        {
            text.text = action1_text;
            background.type = Image.Type.Simple;
            background.color = new Color(1, 1, 1, 0f);
            text.GetComponent<LocalizedText>().UpdateKeyAndTextContent();
            button.SetAction(action1);
        }
    }


    public class ActionDisplayPanel : MonoBehaviour
    {
        public const string SELECT_KEY = "UI.SELECT";
        public const string BACK_KEY = "UI.BACK";

        /// <summary>
        /// Must hold at least four slots, since Show indexes 0 to 3.
        /// </summary>
        [SerializeField] ActionDisplay[] _actions = null;

        LayoutGroup _layout = null;

        /// <summary>
        /// Every panel starts hidden and the bar inactive until a Show call. Each loop copy shares
        /// its Image, so the colour change reaches the real component.
        /// </summary>
        private void Start()
        {
            foreach (ActionDisplay action in _actions)
            {
                action.background.color = new Color(1, 1, 1, 0);
                action.panel.SetActive(false);
            }
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Number of slots filled by the last Show call, from 0 to 4.
        /// </summary>
        public int actions_count { get; private set; }

        public void ShowSelect()
        {
            Show(InputControlType.Action1, SELECT_KEY);
        }

        public void ShowSelectBack()
        {
            Show(InputControlType.Action1, SELECT_KEY, InputControlType.Action2, BACK_KEY);
        }

        public void ShowBack()
        {
            Show(InputControlType.Action2, BACK_KEY);
        }

        public void Show(InputControlType action1, string action1_text, InputControlType action2 = InputControlType.None, string action2_text = null, InputControlType action3 = InputControlType.None, string action3_text = null, InputControlType action4 = InputControlType.None, string action4_text = null, bool vertical = false)
        {
            // The four slots are handled alike, and a None action hides its panel, so gaps are
            // allowed. For example, setting action1 and action3 gives actions_count 2, with the
            // second slot hidden.
            actions_count = 0;

            _actions[0].panel.SetActive(action1 != InputControlType.None);
            if (action1 != InputControlType.None)
            {
                _actions[0].SetData(action1_text, action1);
                actions_count++;
            }

            _actions[1].panel.SetActive(action2 != InputControlType.None);
            if (action2 != InputControlType.None)
            {
                _actions[1].SetData(action2_text, action2);
                actions_count++;
            }

            _actions[2].panel.SetActive(action3 != InputControlType.None);
            if (action3 != InputControlType.None)
            {
                _actions[2].SetData(action3_text, action3);
                actions_count++;
            }

            _actions[3].panel.SetActive(action4 != InputControlType.None);
            if (action4 != InputControlType.None)
            {
                _actions[3].SetData(action4_text, action4);
                actions_count++;
            }

            gameObject.SetActive(true);

            CanvasGroup group = GetComponent<CanvasGroup>();

            group.alpha = 0;
            // Killing running tweens first stops a pending Hide fade, whose completion would
            // otherwise deactivate the bar right after it was shown.
            group.DOKill();
            group.DOFade(1, .25f).SetEase(Ease.OutQuart);

            if (!vertical)
            {
                SetHorizontalLayout();
            }
            else
            {
                SetVerticalLayout();
            }
        }

        public void ShowVertical(InputControlType action1, string action1_text, InputControlType action2 = InputControlType.None, string action2_text = null, InputControlType action3 = InputControlType.None, string action3_text = null, InputControlType action4 = InputControlType.None, string action4_text = null)
        {
            Show(action1, action1_text, action2, action2_text, action3, action3_text, action4, action4_text, true);
        }

        public void Hide()
        {
            // An inactive bar has nothing to fade. While a fade-out is running, a second call
            // restarts it.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }


            CanvasGroup group = GetComponent<CanvasGroup>();
            group.DOKill();
            group.DOFade(0, .25f).SetEase(Ease.OutQuart).OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
        }


        public void Blink(int action)
        {
            // Out-of-range slot numbers are clamped; for example, 0 blinks slot 1 and 7 blinks
            // slot 4.
            action = Mathf.Clamp(action, 1, 4);
            UIAnimations.BlinkAction(_actions[action - 1].background);
        }

        public void BlinkAndHide(int action)
        {
            action = Mathf.Clamp(action, 1, 4);
            // The closure passed in hides the whole bar.
            UIAnimations.BlinkAction(_actions[action - 1].background, null, () =>
            {
                Hide();
            });
        }

        public void Highlight(int action, bool enable)
        {
            action = Mathf.Clamp(action, 1, 4);

            if (enable)
            {
                UIAnimations.HighlightAction(_actions[action - 1].background);
            }
            else
            {
                UIAnimations.StopHighlightAction(_actions[action - 1].background);
            }
        }

        public void FillBackground(int action, float duration)
        {
            // Unlike Blink and Highlight, the slot number is not clamped here and must be between
            // 1 and 4. The background becomes an opaque white horizontal fill that grows from 0 to
            // 1 over duration seconds at constant speed.
            var action_display = _actions[action - 1];
            action_display.background.color = Color.white;
            action_display.background.type = Image.Type.Filled;
            action_display.background.fillMethod = Image.FillMethod.Horizontal;
            action_display.background.fillAmount = 0;

            action_display.background.DOKill();
            action_display.background.DOFillAmount(1, duration).SetEase(Ease.Linear);
        }

        public void EmptyBackground(int action)
        {
            // Stops the fill and empties it. The image stays in Filled mode until SetData sets it
            // back to Simple.
            var action_display = _actions[action - 1];
            action_display.background.DOKill();
            action_display.background.fillAmount = 0;
        }

        public void PlayBackSfx()
        {
            SoundProperties sound_prop = Configurator.instance.game_props.sound_props;
            // Plays nothing when no cancel sound is configured.
            if (!string.IsNullOrEmpty(sound_prop.ui_cancel_sfx))
            {
                MusicManager.instance.PlayEventRef(sound_prop.ui_cancel_sfx);
            }
        }

        public void SetHorizontalLayout()
        {
            // An existing horizontal group is kept as it is. Otherwise the old group is removed
            // with DestroyImmediate, because Unity allows only one LayoutGroup per GameObject and
            // a deferred Destroy would leave it in place when AddComponent runs.
            if (_layout != null && _layout is HorizontalLayoutGroup)
            {
                return;
            }
            if (_layout != null)
            {
                DestroyImmediate(_layout);
            }
            HorizontalLayoutGroup hor_lay = gameObject.AddComponent<HorizontalLayoutGroup>();
            hor_lay.spacing = 18;
            hor_lay.childAlignment = TextAnchor.LowerRight;
            hor_lay.childControlWidth = true;
            hor_lay.childControlHeight = false;
            hor_lay.childForceExpandWidth = false;
            hor_lay.childForceExpandHeight = false;
            _layout = hor_lay;
        }

        public void SetVerticalLayout()
        {
            // Same swap as SetHorizontalLayout, with tighter spacing for stacked prompts.
            if (_layout != null && _layout is VerticalLayoutGroup)
            {
                return;
            }
            if (_layout != null)
            {
                DestroyImmediate(_layout);
            }
            VerticalLayoutGroup vert_lay = gameObject.AddComponent<VerticalLayoutGroup>();
            vert_lay.spacing = 4;
            vert_lay.childAlignment = TextAnchor.LowerRight;
            vert_lay.childControlWidth = true;
            vert_lay.childControlHeight = false;
            vert_lay.childForceExpandWidth = false;
            vert_lay.childForceExpandHeight = false;
            _layout = vert_lay;
        }

        public bool is_visible
        {
            // Stays true during a Hide fade-out, until its completion deactivates the object.
            get { return gameObject.activeInHierarchy; }
        }
    }
}
