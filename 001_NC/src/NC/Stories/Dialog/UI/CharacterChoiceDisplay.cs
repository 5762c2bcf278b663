/*
 * Shows two CharacterChoice entries through Animator triggers and relays whichever one is clicked
 * to OnCharacterChosen. Start subscribes to both entries, so they must be assigned in the
 * inspector before it runs. A selection fires the event and then triggers Hide. Hover triggers are
 * skipped while the animation lock is set, and OutChoice returns to Show.
 */
using UnityEngine;

using Prompter.Runtime;

namespace NC.Stories.Dialog.UI
{    
    public class CharacterChoiceDisplay : MonoBehaviour
    {        
        public delegate void EventOnCharacterChosen( ChoiceSection choice );
		public EventOnCharacterChosen OnCharacterChosen;

		[SerializeField]
		private CharacterChoice _char_choice_a;
		[SerializeField]
		private CharacterChoice _char_choice_b;

		private Animator _animator;
		private bool _locked;
		public CharacterChoice char_choice_a
		{
			get{return _char_choice_a; }
		}
		public CharacterChoice char_choice_b
		{
			get{return _char_choice_b; }
		}

		private void Start()
		{
			_animator = GetComponent<Animator>();
			char_choice_a.OnSelection += OnSelection;
			char_choice_b.OnSelection += OnSelection;
		}

		void OnSelection( ChoiceSection choice )
		{
			if( OnCharacterChosen != null )
			{
				OnCharacterChosen(choice);
			}
			_animator.SetTrigger("Hide");
		}

		public void SetAnimationLock()
		{
			_locked = true;
		}
		public void ReleaseAnimationLock()
		{
			_locked = false;
		}

		/// <summary>
		/// Show is triggered before both entries receive their choices, and both entries must be
		/// non-null.
		/// </summary>
		public void ShowChoices( ChoiceSection choice_a, ChoiceSection choice_b )
		{
			_animator.SetTrigger("Show");

			_char_choice_a.SetChoice( choice_a );
			_char_choice_b.SetChoice( choice_b );
		}

		public void HideChoices()
		{
			_animator.SetTrigger("Hide");
		}

		public void HoverChoiceA()
		{
			if( !this._locked )
			{
				this._animator.SetTrigger("HoverA");
			}
		}

		public void OutChoice()
		{
			if( !this._locked )
			{
				// Clearing both hover triggers stops a hover that the Animator has not consumed
				// yet from firing after the pointer has left.
				this._animator.ResetTrigger( "HoverA" );
				this._animator.ResetTrigger( "HoverB" );
				this._animator.SetTrigger( "Show" );
			}
		}

		public void HoverChoiceB()
		{
			if( !this._locked )
			{
				this._animator.SetTrigger("HoverB");
			}
		}
    }
}
