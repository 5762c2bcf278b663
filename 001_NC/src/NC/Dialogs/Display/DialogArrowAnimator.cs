/*
 * Animates the arrows that point at the driver or the passengers while they speak, with one
 * DOTween sequence per change. OnPassengerSpeaking fades out the previous speaker's arrow and
 * fades in the new one, and Hide fades out one or both arrows. Each of these two first completes
 * any running sequence, then creates a new one. The private helpers only append to that current
 * sequence, so they must run after it is created. Durations scale the configured fade factors by
 * the value given to SetSpeed; before SetSpeed is called that value is 0 and every fade is
 * instant.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace NC.Dialogs.Display
{
	public class DialogArrowAnimator : MonoBehaviour
	{
		[SerializeField]
		private Image _driver_arrow_img;
		/// <summary>
		/// Saved in Awake and refreshed on layout changes; PointToDriver snaps the driver arrow
		/// back here before fading it in.
		/// </summary>
		private Vector3 _driver_arrow_origin_pos;

		[SerializeField]
		private Image _passenger_arrow_img;

		[SerializeField]
		private RectTransform _passenger_arrow_mask;
		/// <summary>
		/// World position the passenger mask slides back to; saved in Start and refreshed on layout
		/// changes.
		/// </summary>
		private Vector3 _passenger_arrow_mask_origin_pos;

		/// <summary>
		/// ArrowDef holds meta-data of arrow objects.
		/// </summary>
		private class ArrowDef
		{
			public Vector3 origin;
			public Image image;

			public ArrowDef(Image image)
			{
				if (image == null)
				{
					Debug.LogError("Arrow image can't be null.");
				}

				this.image = image;
				this.origin = image.transform.position;
			}
		}

		private ArrowDef _driver_arrow, _passenger_arrow;

		private Sequence _current_sequence;
		private DialogSpeaker _current_speaker;
		private GameProperties _game_props;

		private float _anim_speed;

		/// <summary>
		/// Returns true if the dialog sequence has not finished
		/// </summary>
		/// <value><c>true</c> if this instance is locked; otherwise, <c>false</c>.</value>
		public bool is_locked
		{
			get
			{
				// True only while a sequence exists, is still alive in DOTween and has not reached
				// its end.
				return _current_sequence != null && _current_sequence.IsActive() && !_current_sequence.IsComplete();
			}
		}

		private void OnRectTransformDimensionsChange()
		{
			// _game_props is set in Awake, so resize events that arrive before initialization are
			// ignored.
			if (_game_props != null && gameObject.activeInHierarchy)
			{
				if (_current_sequence != null)
				{
					// Jumps the running animation to its end so the positions saved next are final
					// ones, not mid-tween values.
					_current_sequence.Complete();
				}

				_passenger_arrow_mask_origin_pos = _passenger_arrow_mask.transform.position;
				_driver_arrow_origin_pos = _driver_arrow_img.rectTransform.position;
			}
		}

		// Use this for initialization
		void Awake()
		{
            _game_props = Configurator.instance.game_props;

            // Saving positions
            _driver_arrow_origin_pos = _driver_arrow_img.rectTransform.position;

            // Initializing arrow instances
            _driver_arrow = new ArrowDef(_driver_arrow_img);
			_passenger_arrow = new ArrowDef(_passenger_arrow_img);
		}

		void Start()
		{
			// Useless if _passenger_arrow_mask 's parent is the same as _driver_arrow_img
			// Saving positions
			_passenger_arrow_mask_origin_pos = _passenger_arrow_mask.transform.position;

			if( Configurator.instance == null || Configurator.instance.game_props == null)
            {
                Debug.LogError("Configurator is not valid");
            }

			// Hide Arrows at start
			Hide(true, true);
		}

		/// <summary>
		/// Called by the DialogReader when the character who talks changes
		/// </summary>
		/// <param name="dialog_speaker">Dialog speaker.</param>
		public void OnPassengerSpeaking(DialogSpeaker dialog_speaker)
		{
			// The same speaker again does nothing. A new speaker during a running sequence first
			// completes it instantly. Example: the driver arrow is still fading in when the
			// passengers speak; the fade finishes, then the driver arrow fades out and the
			// passenger arrow is shown.
			if( is_locked || (_current_speaker == dialog_speaker))
			{
				if( _current_speaker != dialog_speaker)
				{
					_current_sequence.Complete();
				}
				else
				{
					return;
				}
			}

			// Initialize sequence
			_current_sequence = DOTween.Sequence();
			// If butting in the middle of another dialog -> reset last speaker to display arrow 
            switch(_current_speaker)
            {
            	case DialogSpeaker.driver:
            		HideDriver();
            		break;
            	case DialogSpeaker.passengers:
            		HidePassenger();
            		break;
            }
            // Stored before the next switch so a later Hide knows which arrow to fade; thoughts
            // has no arrow.
            _current_speaker = dialog_speaker;

            switch( dialog_speaker)
            {
            	case DialogSpeaker.thoughts:
            		break;

            	case DialogSpeaker.driver:
            		PointToDriver();
            		break;

            	case DialogSpeaker.passengers:
            		PointToPassenger();
            		break;
            }
		}


		private void HideDriver(bool instant=false)
		{
			// Used as the DOFade duration in seconds; instant forces it to 0.
			float speed = _game_props.dialog_fadeout_factor * _anim_speed;

			_current_sequence
				.Append(_driver_arrow.image.DOFade(0.0f, instant ? 0.0f : speed));
		}

		private void HidePassenger(bool instant = false)
		{
			float speed = _game_props.dialog_fadeout_factor * _anim_speed;

			_current_sequence
				.Append(_passenger_arrow.image.DOFade(0.0f, instant ? 0.0f : speed));
			// The mask height collapses to 0 in a zero-length tween appended after the fade, so
			// the arrow is clipped only once it is invisible.
			Vector2 new_size = _passenger_arrow_mask.sizeDelta;
			new_size.y = 0;
			_current_sequence.Append(_passenger_arrow_mask.DOSizeDelta(new_size, 0.0f, false));
		}


		private void PointToPassenger()
		{
			float speed = _game_props.dialog_fadein_factor * _anim_speed;

			// Delays the start of the whole sequence by half a second, including any fade-out
			// already appended by the hide step.
			_current_sequence.SetDelay(0.5f);
			_current_sequence.Append(_passenger_arrow.image.DOFade(1.0f, speed));
			
			Vector2 new_size = _passenger_arrow_mask.sizeDelta;
			new_size.y = _passenger_arrow.image.rectTransform.sizeDelta.y;
			// Joined tweens run alongside the fade: the mask grows to the arrow's height in a
			// third of the fade time and slides from an offset of (-8, 15) to its saved origin in
			// half of it. Example: factor 0.6 and speed 1 give a 0.6 s fade, a 0.2 s reveal and a
			// 0.3 s slide.
			_current_sequence.Join(_passenger_arrow_mask.DOSizeDelta(new_size, speed/3.0f, false));
			_current_sequence.Join(_passenger_arrow_mask.DOMove(_passenger_arrow_mask_origin_pos, speed/2.0f, false).ChangeStartValue(_passenger_arrow_mask_origin_pos+new Vector3(-8.0f, 15.0f), -1));
		}

		private void PointToDriver()
		{
			float speed = _game_props.dialog_fadein_factor * _anim_speed;

			_driver_arrow.image.rectTransform.position = _driver_arrow_origin_pos;
			_current_sequence.SetDelay(0.5f);
			_current_sequence.Append(_driver_arrow.image.DOFade(1.0f, speed));
		}

		public void SetSpeed(float anim_speed)
		{
			_anim_speed = anim_speed;
		}

		/// <summary>
		/// Hide arrow pointing at characters
		/// </summary>
		public void Hide(bool instant=false, bool hide_all=false)
		{
			if( is_locked)
			{
				_current_sequence.Complete();
			}

			// Initialize sequence
			_current_sequence = DOTween.Sequence();

			if( hide_all)
			{
				HideDriver(instant);
				HidePassenger(instant);
			}
			else
			{
				if(_current_speaker == DialogSpeaker.driver)
				{
					HideDriver(instant);
				}
				else if(_current_speaker == DialogSpeaker.passengers)
				{
					HidePassenger(instant);
				}
			}

			// Reset to thoughts, which matches no arrow, so the next speaker change hides nothing
			// and any later speaker starts a new animation.
			_current_speaker = DialogSpeaker.thoughts;
		}
	}
}
