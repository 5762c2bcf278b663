/*
 * Drives one selectable dialog or menu choice: its text and optional emoticon fade in, its
 * background slides and recolours on hover, and a confirmed click reports back to the owner. Init
 * runs on enable and reads timing from the shared Configurator, so Appear and SetContent depend on
 * it having run first. SetContent fills the text and emoticon, Appear fades them in and turns
 * raycasts on, and Hide or HideText turn the choice off again. PointerEnter, PointerExit and Click
 * can be called by pointer events or by a navigating menu. They share the _visible and _focused
 * flags, and the OnSelection, OnPointerEnter and OnPointerExit callbacks let other classes react.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;

using NC.Inputs;
using NC.Music;

namespace NC.UI.Menu
{
    public class ChoiceButton : MonoBehaviour
    {
        [SerializeField] protected Image _raycast_image;
        [SerializeField] protected Image _background_image;
        [SerializeField] protected Color _text_color_over = Color.white;
        [SerializeField] protected Color _text_color_out = Color.white;
        [SerializeField] protected Color _background_image_color_over = new Color(213f / 255f, 188f / 255f, 114f / 255f);
        /// <summary>
        /// Fully transparent white, so the background stays invisible while the choice is not
        /// hovered.
        /// </summary>
        [SerializeField] protected Color _background_image_color_out = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        [SerializeField] protected TextMeshProUGUI _choice_text;
        [SerializeField] protected Image _emoticon;

        [SerializeField, FMODUnity.EventRef] private string _sfx_hover;
        [SerializeField, FMODUnity.EventRef] private string _sfx_select;

        private Vector3 _background_origin_pos;
        private DG.Tweening.Sequence _appear_sequence;
        private DG.Tweening.Sequence _pointer_sequence;
        private Configurator _configurator;

        /// <summary>
        /// Base duration copied from the configuration in Init, then scaled in Appear to set the
        /// fade time.
        /// </summary>
        private float _speed;
        /// <summary>
        /// Cleared by HideText and set by Init and Appear; while false, hover and click input is
        /// ignored.
        /// </summary>
        protected bool _visible;
        /// <summary>
        /// Set only by PointerEnter, so a click counts only after the choice has been hovered or
        /// selected by navigation.
        /// </summary>
        protected bool _focused;

        /// <summary>
        /// Permet aux classes dérivées ou tierces de réagir lors de la sélection de ce bouton.
        /// </summary>
        public System.Func<ChoiceButton, bool> OnSelection;

        /// <summary>
        /// Permet aux classes dérivées ou tierces de réagir lors d'un survol de ce bouton.
        /// </summary>
        public System.Action<ChoiceButton> OnPointerEnter;

        /// <summary>
        /// Permet aux classes dérivées ou tierces de réagir lors d'un sortie du pointeur de ce bouton.
        /// </summary>
        public System.Action<ChoiceButton> OnPointerExit;

        #region API

        /// <summary>
        /// Le bouton est-il visible, est-il interactif.
        /// </summary>
        public bool visible { get { return _visible; } }

        /// <summary>
        /// Renvoie le composant Text de cet élément UI, permet à des classes extérieures d'y accéder.
        /// </summary>
        public TextMeshProUGUI choice_text { get { return _choice_text; } }

        #endregion

        #region MONOBEHAVIOUR API

        protected virtual void OnEnable()
        {
            Init();
        }

        private void OnDisable()
        {
            // Complete jumps any running fade to its end, so it cannot keep changing colours after
            // they are reset below.
            if (_appear_sequence != null)
                _appear_sequence.Complete();

            // Text and background go transparent and raycasts go off, so the disabled choice
            // neither shows nor catches the pointer until it is enabled and shown again.
            _background_image.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            Color c = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            _choice_text.color = c;

            if (_raycast_image != null)
                _raycast_image.raycastTarget = false;
        }
        #endregion

        #region Public 

        public void Init()
        {
            _configurator = Configurator.instance;

            if (_configurator == null || _configurator.game_props == null)
                Debug.LogError("Configurator is not valid");

            // Init must run before Appear, which multiplies this value and also reads
            // _configurator.
            _speed = _configurator.game_props.normal_dialog;
            // Resting position of the background, used as the point the hover slide returns to.
            _background_origin_pos = _background_image.rectTransform.localPosition;

            _visible = true;
            _choice_text.color = _text_color_out;

            // The background stays transparent until the choice is hovered.
            HideBackground();
        }

        public void Appear()
        {
            _background_origin_pos = _background_image.rectTransform.localPosition;

            // For example, normal_dialog 0.45 and a factor of 2 give 0.45 × 2 / 0.9 = 1.0 second
            // of fade.
            float delay = _speed * _configurator.game_props.dialog_choice_appear_factor / 0.9f;
            _background_image.raycastTarget = true;

            if (_raycast_image != null)
                _raycast_image.raycastTarget = true;

            // Both tweens are joined at the start of an empty sequence, so the emoticon and the
            // text fade in together over the same delay.
            _appear_sequence = DG.Tweening.DOTween.Sequence();
            // The emoticon fades in only when SetContent has given it a sprite.
            if (_emoticon != null && _emoticon.sprite != null) _appear_sequence.Join(_emoticon.DOFade(1f, delay));
            _appear_sequence.Join(_choice_text.DOFade(1f, delay));

            _visible = true;
        }

        public void HideText()
        {
            _visible = false;
            Color c = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            _choice_text.color = c;
            // Rebuilds the text mesh now so the transparent colour shows straight away.
            _choice_text.ForceMeshUpdate();

            if (_emoticon != null)
            {
                // Clearing the sprite means the next Appear skips the emoticon fade unless
                // SetContent sets a new one.
                _emoticon.sprite = null;
                _emoticon.color = c;
            }
        }
        public void HideBackground()
        {
            // Keeps the RGB of the out colour but forces alpha to 0, unlike SetContent and
            // PointerExit, which use the out colour's own alpha.
            _background_image.color = new Color(_background_image_color_out.r, _background_image_color_out.g, _background_image_color_out.b, 0.0f);
        }

        public void Hide()
        {
            if (_appear_sequence != null)
            {
                // Kill(true) completes the tweens before killing them, so their end values are
                // applied and then overwritten by HideText and HideBackground.
                _appear_sequence.Kill(true);
                _appear_sequence = null;
            }
            if (_pointer_sequence != null)
            {
                _pointer_sequence.Kill(true);
                _pointer_sequence = null;
            }

            HideText();
            HideBackground();
            _background_image.raycastTarget = false;

            if (_raycast_image != null)
                _raycast_image.raycastTarget = false;
        }
        #endregion

        #region Events 
        /// <summary>
        /// Permet d'adapter le composant à une modification de la taille du conteneur (resize de popin)
        /// </summary>
        private void OnRectTransformDimensionsChange()
        {
            if (gameObject.activeInHierarchy)
            {
                if (_appear_sequence != null)
                {
                    // Jumps the appear fade to the 0.2-second mark and keeps it playing after the
                    // container is resized.
                    _appear_sequence.Goto(0.2f, true);
                }
            }
        }

        /// <summary>
        /// Réagit lorsque la souris passe au dessus du Choice (bouton).
        /// </summary>
        public virtual void PointerEnter()
        {
            if (!_visible) return;
            _focused = true;
            _background_image.color = _background_image_color_over;

            // Completing the previous hover tween first moves the background to its end point
            // before the new slide starts.
            if (_pointer_sequence != null)
                _pointer_sequence.Complete();
            _pointer_sequence = DG.Tweening.DOTween.Sequence();
            // The background starts 20 units above its rest position and slides back down over 0.2
            // s while the text tweens to the hover colour.
            _background_image.rectTransform.localPosition = _background_origin_pos + Vector3.up * 20;
            _pointer_sequence.Append(_background_image.rectTransform.DOLocalMove(_background_origin_pos, 0.2f));
            _pointer_sequence.Join(_choice_text.DOColor(_text_color_over, 0.2f));

            if (!string.IsNullOrEmpty(_sfx_hover))
                MusicManager.instance.PlayEventRef(_sfx_hover);

            if (OnPointerEnter != null) OnPointerEnter(this);
        }

        /// <summary>
        /// Réagit lorsque la souris quitte le Choice (bouton).
        /// </summary>
        public virtual void PointerExit()
        {
            if (!_visible) return;
            _focused = false;
            _background_image.color = _background_image_color_out;
            // Snaps the background back at once; only the text colour is animated on exit.
            _background_image.rectTransform.localPosition = _background_origin_pos;

            if (_pointer_sequence != null)
                _pointer_sequence.Complete();
            _pointer_sequence = DG.Tweening.DOTween.Sequence();
            _pointer_sequence.Join(_choice_text.DOColor(_text_color_out, 0.2f));

            if (OnPointerExit != null) OnPointerExit(this);
        }

        public virtual void PointerLeftClick(BaseEventData bed)
        {
            // Only left-button pointer events lead to Click; other buttons and non-pointer event
            // data are ignored.
            if (bed is PointerEventData)
            {
                PointerEventData ped = bed as PointerEventData;
                if (ped.button == PointerEventData.InputButton.Left)
                    Click();
            }
        }

        public virtual void Click()
        {
            // A click is dropped if the choice is hidden, if the input device changed this frame,
            // if a controller is active without validate pressed, or if the choice is not focused.
            if (!_visible || InputManager.instance.input_has_changed)
                return;
            if (InputManager.instance.Actions.IsController() && !InputManager.instance.Actions.validate.WasPressed)
                return;
            if (!_focused)
                return;

            bool play_sfx = true;
            if (OnSelection != null)
            {
                // The handler's return value decides whether the select sound plays; with no
                // handler it always plays.
                play_sfx = OnSelection(this);
            }
            if (play_sfx && !string.IsNullOrEmpty(_sfx_select))
                MusicManager.instance.PlayEventRef(_sfx_select);
        }
        #endregion
        public void SetContent(string text)
        {
            // If the match fails, as on an empty string, the text and emoticon are left unchanged
            // and only the background is reset.
            System.Text.RegularExpressions.Match regex_match = _emote_regex.Match(text);

            if (regex_match.Success)
            {
                if (_emoticon != null && regex_match.Groups[2].Success)
                {
                    // The emoticon sprite is looked up by the name captured between the colons.
                    _emoticon.sprite = _configurator.game_props.ui_props.emoticons.GetEmoticon(regex_match.Groups[2].ToString());
                }
                else if (_emoticon != null)
                {
                    _emoticon.sprite = null;
                }

                if (regex_match.Groups[3].Success)
                {
                    _choice_text.text = regex_match.Groups[3].ToString();
                }
                else
                {
                    Debug.LogError("Choice option ( \"" + text + "\" ) not formatted correctly.");
                }

            }

            // Runs whether or not the text matched, so any hover colour on the background is
            // cleared.
            _background_image.color = _background_image_color_out;
        }

        /// <summary>
        /// Group 2 is an optional name between colons and group 3 is the rest of the string. For
        /// example, ": smile : Yes" gives "smile" and "Yes", and "Yes" alone leaves group 2
        /// unmatched.
        /// </summary>
        private static System.Text.RegularExpressions.Regex _emote_regex = new System.Text.RegularExpressions.Regex(@"^(\s*:\s*(\w+)\s*:\s*)?(.+)\s*$");
    }
}
