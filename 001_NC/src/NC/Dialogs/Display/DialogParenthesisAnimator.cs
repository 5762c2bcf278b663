/*
 * Fades and slides a pair of bracket images in around lines spoken as thoughts, and out again when
 * the speaker changes or the dialog box hides. Each speaker change, and every Hide call, builds a
 * new DOTween sequence. ShowParenthesis or HideParenthesis then join their fade and move tweens
 * into it, so all four tweens run together from its start. A sequence that is still running is
 * completed first, so the brackets reach their resting place before the next animation begins.
 * Durations start from the normal dialog speed in the game properties, can be replaced through
 * SetSpeed, and are scaled by the fade-in or fade-out factor.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace NC.Dialogs.Display
{
    public class DialogParenthesisAnimator : MonoBehaviour
    {
        [SerializeField]
        Image _lparenthesis_img;

        [SerializeField]
        Image _rparenthesis_img;

        /// <summary>
        /// Resting positions of the brackets when they are shown; the show and hide tweens are
        /// offsets from these.
        /// </summary>
        private Vector3 _lparenthesis_origin;
        private Vector3 _rparenthesis_origin;

        private GameProperties _game_props;

        // special animation
        private Sequence _current_sequence;

        private DialogSpeaker _current_speaker;

        // brackets rest at the hide offset instead of their origins
        private bool _parenthesis_offset;

        // currently running dialog animation speed
        private float _anim_speed;

        public bool is_locked
        {
            get
            {
                return _current_sequence != null
                       && _current_sequence.IsActive()
                       && !_current_sequence.IsComplete();
            }
        }

        /// <summary>
        /// Completing the sequence first puts the brackets at their final spot. If they are hidden,
        /// the 20-unit outward hide offset is taken back out, so the stored origins stay the shown
        /// positions.
        /// </summary>
        void OnRectTransformDimensionsChange()
        {
            if (_current_sequence != null)
            {
                _current_sequence.Complete();
            }

            var offset = _parenthesis_offset ? Vector3.left * 20.0f : Vector3.zero;
            _lparenthesis_origin = _lparenthesis_img.rectTransform.position - offset;
            _rparenthesis_origin = _rparenthesis_img.rectTransform.position + offset;
        }

        void Start()
        {
            if (Configurator.instance == null
                || Configurator.instance.game_props == null)
            {
                Debug.LogError("Configurator is not valid");
            }

            this._game_props = Configurator.instance.game_props;

            _lparenthesis_origin = _lparenthesis_img.rectTransform.position;
            _rparenthesis_origin = _rparenthesis_img.rectTransform.position;

            // Brackets start fully transparent, so the first show fades them in from nothing.
            _lparenthesis_img.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            _rparenthesis_img.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

            _anim_speed = _game_props.normal_dialog;
        }

        public void OnPassengerSpeaking(DialogSpeaker dialog_speaker)
        {
            // new dialog while still running a previous one
            if (this.is_locked || _current_speaker == dialog_speaker)
            {
                if (_current_speaker != dialog_speaker)
                {
                    _current_sequence.Complete();
                }
                else
                {
                    return;
                }
            }

            // For example, thoughts followed by passengers joins only the hide tweens, and driver
            // followed by thoughts joins only the show tweens.
            _current_sequence = DOTween.Sequence();

            // hide animation of our current speaker
            if (_current_speaker == DialogSpeaker.thoughts)
            {
                HideParenthesis();
            }

            // show animation of the new speaker
            _current_speaker = dialog_speaker;

            if (_current_speaker == DialogSpeaker.thoughts)
            {
                ShowParenthesis();
            }
        }

        void ShowParenthesis()
        {
            // For example, a speed of 0.4 with a fade-in factor of 0.5 gives tweens of 0.2
            // seconds.
            var speed = _anim_speed * _game_props.dialog_fadein_factor;
            _parenthesis_offset = false;

            // Each bracket is placed 20 units toward the other one, then slides back out to its
            // origin while fading in.
            _lparenthesis_img.rectTransform.position = _lparenthesis_origin + Vector3.right * 20.0f;
            _rparenthesis_img.rectTransform.position = _rparenthesis_origin + Vector3.right * -20.0f;

            _current_sequence.Join(_lparenthesis_img.DOFade(1.0f, speed));
            _current_sequence.Join(_lparenthesis_img.rectTransform.DOMove(_lparenthesis_origin, speed));

            _current_sequence.Join(_rparenthesis_img.DOFade(1.0f, speed));
            _current_sequence.Join(_rparenthesis_img.rectTransform.DOMove(_rparenthesis_origin, speed));
        }

        void HideParenthesis()
        {
            var speed = _anim_speed * _game_props.dialog_fadeout_factor;
            // Both brackets keep moving outward to 20 units past their origins while fading out.
            // This flag tells OnRectTransformDimensionsChange to allow for that offset.
            _parenthesis_offset = true;

            _current_sequence.Join(_lparenthesis_img.DOFade(0.0f, speed));
            _current_sequence.Join(_lparenthesis_img.rectTransform.DOMove(_lparenthesis_origin + Vector3.left * 20.0f, speed));

            _current_sequence.Join(_rparenthesis_img.DOFade(0.0f, speed));
            _current_sequence.Join(_rparenthesis_img.rectTransform.DOMove(_rparenthesis_origin + Vector3.left * -20.0f, speed));
        }

        /// <summary>
        /// Only brackets showing for thoughts are faded; the speaker is reset, so the next thoughts
        /// line shows them again.
        /// </summary>
        public void Hide()
        {
            if (this.is_locked)
            {
                _current_sequence.Complete();
            }

            _current_sequence = DOTween.Sequence();

            if (_current_speaker == DialogSpeaker.thoughts)
            {
                HideParenthesis();
                _current_speaker = DialogSpeaker.driver;
            }
        }

        public void SetSpeed(float anim_speed)
        {
            _anim_speed = anim_speed;
        }
    }
}
