/*
 * A button that passes its animation name to OnAnimationTriggered when clicked, and each frame
 * fills a bar with the animator's layer-0 progress in that state. SetAnimationContent binds the
 * name, animator and label first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NC.Test
{
	public class CharacterAnimButton : MonoBehaviour
	{
		string _anim_name;
		Animator _animator;
		int _anim_hash;

		[SerializeField]
		Text _button_text;

		[SerializeField]
		Image _state_img;

		public delegate void EventOnAnimationTriggered(string anim_name);
		public EventOnAnimationTriggered OnAnimationTriggered;

		public void SetAnimationContent(string anim_name, string button_text, Animator animator)
		{
			_anim_name = anim_name;
			_animator = animator;
			_anim_hash = Animator.StringToHash(anim_name);
			_button_text.text = button_text;
		}

		void Update()
		{
			if(_state_img == null)
			{
				return;
			}
			// The bar collapses every frame, so it shows only while this state is current.
			_state_img.rectTransform.localScale = new Vector3(0, 1, 1);
			if(_state_img != null && _animator != null)
			{
				AnimatorStateInfo state_info = _animator.GetCurrentAnimatorStateInfo(0);
				if(state_info.shortNameHash == _anim_hash)
				{
					// Capped because normalizedTime goes past 1 once a state loops.
					_state_img.rectTransform.localScale = new Vector3(Mathf.Min(1.0f, 1.0f * state_info.normalizedTime), 1, 1);
				}
			}
		}

		public void OnButtonClick()
		{
			if(OnAnimationTriggered != null)
			{
				OnAnimationTriggered(_anim_name);
			}
		}
	}
}
