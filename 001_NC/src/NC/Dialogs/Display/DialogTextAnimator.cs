/*
 * Shows one dialog line at a time in a TextMeshPro label, styled per speaker and cross-faded from
 * the previous line with DOTween. OnPassengerTalk, OnDriverTalk and OnStageDirection store the
 * text, the passenger name and the style, then call SetAnimSequence. SetAnimSequence tells the
 * arrow and bracket animators who is speaking. It then builds a sequence that fades the old text
 * out, swaps in the new text through the ApplyTextAndStyle callback, and fades it back in. The
 * speaker of the previous line decides whether the passenger-name label fades. Disappear completes
 * any pending sequence and fades everything out.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using NC.Accessibility;

namespace NC.Dialogs.Display
{
    public class DialogTextAnimator : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI _text;

        [SerializeField]
        TextMeshProUGUI _client_id_text;

        [SerializeField]
        DialogArrowAnimator _arrow_anim;

        [SerializeField]
        DialogParenthesisAnimator _parenthesis_anim;

        [SerializeField]
        Image _background_img;

        /// <summary>
        /// Base tween duration, multiplied by the fade-in or fade-out factor from the game
        /// properties.
        /// </summary>
        private float _anim_speed;

        private string _display_text;
        private string _passenger_name;
        private DialogStyle _display_style;
        private DialogSpeaker _previous_speaker;

        // sequence for opening / hiding / etc.
        private Sequence _text_sequence;

        public bool is_locked
        {
            private set;
            get;
        }

        private Configurator _configurator;

        private UIAccessibility _accessibility;

        // is this the first display?
        private bool _appear_frame;

        void Awake()
        {
            // Stays locked from Awake until Start has hidden the label, the name and the
            // background.
            is_locked = true;
            // This may be null; ApplyTextAndStyle checks it before use.
            _accessibility = _text.GetComponent<UIAccessibility>();
        }

        void OnEnable()
        {
            _appear_frame = true;
        }

        void Start()
        {
            _configurator = Configurator.instance;

            if (_configurator == null
                || _configurator.game_props == null)
            {
                Debug.LogError("Configurator is not valid");
            }

            SetSpeed(_configurator.game_props.normal_dialog);

            // The label and the name start transparent, so the first line fades in from nothing.
            var color = _text.color;
            color.a = 0.0f;
            _text.color = color;

            color = _client_id_text.color;
            color.a = 0.0f;
            _client_id_text.color = color;

            _background_img.enabled = false;
            _arrow_anim.Hide(instant : true, hide_all : true);

            is_locked = false;
        }

        void Update()
        {
        }

        /// <summary>
        /// Runs as a sequence callback, so the text changes only after the old line has faded out.
        /// Alpha is forced to zero here, and the fade that follows raises it to the style's own
        /// alpha.
        /// </summary>
        void ApplyTextAndStyle()
        {
            _text.text = _display_text;
            _text.font = _display_style.font_pro;
            _text.color = new Color(_display_style.color.r,
                                   _display_style.color.g,
                                   _display_style.color.b,
                                   0.0f);
            _text.fontStyle = _display_style.style_pro;
            _text.fontSize = _display_style.size;

            if (_display_style.speaker == DialogSpeaker.passengers)
            {
                _client_id_text.text = _passenger_name;
            }
            else
            {
                _client_id_text.text = string.Empty;
            }

            if (_accessibility != null)
            {
                _accessibility.Apply();
            }
        }

        void SetAnimSequence()
        {
            // For example, an animation speed of 1 with factors of 0.5 and 0.8 gives a fade-out of
            // 0.5 and a fade-in of 0.8.
            var final_fade = _anim_speed * _configurator.game_props.dialog_fadeout_factor;
            var final_aopen = _anim_speed * _configurator.game_props.dialog_fadein_factor;

            _arrow_anim.OnPassengerSpeaking(_display_style.speaker);
            _parenthesis_anim.OnPassengerSpeaking(_display_style.speaker);

            // the animation is starting no matter the situation
            _text_sequence = DOTween.Sequence();
            is_locked = true;

            // The first line after enabling has nothing to fade out. The name, if there is one,
            // fades in first, then the text is set and fades in.
            if (_appear_frame)
            {
                if (_display_style.speaker == DialogSpeaker.passengers
                    && !string.IsNullOrEmpty(_passenger_name))
                {
                    _text_sequence.Append(_client_id_text.DOFade(1.0f, final_aopen));
                }

                _text_sequence.AppendCallback(ApplyTextAndStyle);
                _text_sequence.Append(_text.DOFade(_display_style.color.a,
                                                  final_aopen));
            }
            else
            {
                // hide our text partially
                if (_display_style.speaker != DialogSpeaker.passengers
                    && _previous_speaker == DialogSpeaker.passengers)
                {
                    // Leaving a passenger drops the name. Because this tween is appended first,
                    // the text fade-out below is joined to it and both fade together.
                    _text_sequence.Append(_client_id_text.DOFade(0.0f,
                                                                final_fade));
                }

                _text_sequence.Join(_text.DOFade(0.0f, final_fade));

                // replace our hidden text with our new dialogue
                _text_sequence.AppendCallback(ApplyTextAndStyle);

                if (_display_style.speaker == DialogSpeaker.passengers
                    && _previous_speaker != DialogSpeaker.passengers
                    && !string.IsNullOrEmpty(_passenger_name))
                {
                    // The name fades back in only when a passenger follows someone else, so it
                    // stays visible across consecutive passenger lines.
                    _text_sequence.Append(_client_id_text.DOFade(1.0f, final_aopen));
                }

                // The text fade-in is delayed by half the fade-in duration; for example, a
                // 0.4-second fade-in starts 0.2 seconds late.
                _text_sequence.Join(_text.DOFade(_display_style.color.a,
                                                 final_aopen)
                                         .SetDelay(final_aopen / 2.0f));
            }

            // Unlocks at a fixed half second into the sequence, whatever the fade durations are.
            _text_sequence.InsertCallback(0.5f, () => is_locked = false);

            _background_img.enabled = true;

            _appear_frame = false;
            // Stored so the next line can decide whether the name label fades.
            _previous_speaker = _display_style.speaker;
        }

        public void OnPassengerTalk(string line, string passenger_name, bool swapped_ui = false)
        {
            _display_text = line;
            // With swapped_ui the name is dropped and the driver style is used, so no name
            // appears.
            _passenger_name = !swapped_ui ? passenger_name : string.Empty;

            if (_configurator.game_props.dialog_style_props == null)
            {
                Debug.LogError("Dialog style props not valid on configurator.");
            }
            _display_style = !swapped_ui ?
                _configurator.game_props.dialog_style_props.passengers :
                _configurator.game_props.dialog_style_props.driver ;

            SetAnimSequence();
        }

        public void OnDriverTalk(string line, bool swapped_ui = false)
        {
            _display_text = line;

            if (_configurator.game_props.dialog_style_props == null)
            {
                Debug.LogError("Dialog style props not valid on configurator.");
            }
            // With swapped UI, the driver's line is shown in the passenger style.
            _display_style = !swapped_ui ?
                _configurator.game_props.dialog_style_props.driver :
                _configurator.game_props.dialog_style_props.passengers ;

            SetAnimSequence();
        }

        public void OnStageDirection(string line)
        {
            _display_text = line;

            if (_configurator.game_props.dialog_style_props == null)
            {
                Debug.LogError("Dialog style props not valid on configurator.");
            }
            _display_style = _configurator.game_props.dialog_style_props.stage_directions;

            SetAnimSequence();
        }

        // hide our graphical items
        public void Disappear()
        {
            // ensure sequence is complete before starting disappear
            // animation
            if (_text_sequence != null)
            {
                // Passing true also fires pending callbacks, so a queued text swap and the unlock
                // run before the fade-out starts.
                _text_sequence.Complete(true);
            }

            _text_sequence = DOTween.Sequence();

            // hide up and down arrow, parathesis
            _parenthesis_anim.Hide();
            _arrow_anim.Hide(instant : false, hide_all : false);

            // hide our text
            _text_sequence.Join(_client_id_text.DOFade(0.0f,
                                                      _anim_speed * _configurator.game_props.dialog_fadeout_factor));
            _text_sequence.Join(_text.DOFade(0.0f,
                                            _anim_speed * _configurator.game_props.dialog_fadeout_factor));

            // The background turns off at once, while the text and the name are still fading.
            _background_img.enabled = false;
            // The name fades out with the rest, so the next passenger line fades it back in.
            _previous_speaker = DialogSpeaker.driver;
        }

        /// <summary>
        /// The arrow animator is given the same speed; the bracket animator is not updated here.
        /// </summary>
        public void SetSpeed(float new_speed)
        {
            _anim_speed = new_speed;
            _arrow_anim.SetSpeed(_anim_speed);
        }
    }
}
