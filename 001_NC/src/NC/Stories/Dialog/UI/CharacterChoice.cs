/*
 * Choice display whose click forwards its current choice to OnSelection; ApplyChoice changes
 * nothing on screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Prompter.Runtime;
using NC.Dialogs.Display;

namespace NC.Stories.Dialog.UI
{
	public class CharacterChoice : PrompterChoiceDisplay
	{
		protected override void ApplyChoice()
		{
			
		}

		public void OnPointerClick()
		{
			if( OnSelection != null )
			{
				OnSelection( _current_choice );
			}
		}
	}
}
