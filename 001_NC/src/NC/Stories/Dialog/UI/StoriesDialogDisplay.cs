/*
 * Shows dialog and can send a two-option choice to a character picker instead of the usual choice
 * list. It also plays an outro video when the dialog ends. ShowCharacterChoice arms the picker,
 * and the next ShowChoices call sends the first two choices to it once. Further calls are ignored
 * until a character is chosen, which answers the dialog, hides the picker and disarms it. When the
 * video reaches its end, its object is hidden and the thanks message is shown.
 */
using UnityEngine;
using UnityEngine.Video;
using System.Collections.Generic;
using Prompter.Runtime;

using NC.Dialogs.Display;

using NC.Stories.Dialog;
using NC.Stories.Dialog.UI;

namespace NC.Stories.Dialog.UI
{
    public class StoriesDialogDisplay : DialogDisplay
    {                
		[SerializeField]
		private CharacterChoiceDisplay 	_character_choices;        
        [SerializeField]
        private VideoPlayer _outro_videoplayer;
        [SerializeField]
        private GameObject _thanks_message;

		private bool _show_character_choice = false;
		private bool _waiting_for_character = false;

		override protected void RegisterTriggers()
		{
			base.RegisterTriggers();
			_character_choices.OnCharacterChosen += OnCharacterChosen;
		}

		void OnCharacterChosen( ChoiceSection choice )
		{
			this.ChooseAnswer(choice);
			this._character_choices.HideChoices();
			_show_character_choice = false;
			_waiting_for_character = false;
		}

		override protected void ShowChoices(List<ChoiceSection> choices)
		{
			if( _show_character_choice )			
			{
				if( !_waiting_for_character )
				{
					// Needs at least two choices; only the first two are offered.
					_character_choices.ShowChoices( choices[0], choices[1] );
					_waiting_for_character = true;
				}
			}
			else
			{
				base.ShowChoices( choices );
			}
		}

		public void ShowCharacterChoice()
		{
			_show_character_choice = true;
			_waiting_for_character = false;
		}

        override protected void EndDialog()
        {
            _outro_videoplayer.enabled = true;
            _outro_videoplayer.loopPointReached += OnOutroOver;

            base.EndDialog();
        }

        void OnOutroOver(VideoPlayer source)
        {
            _outro_videoplayer.gameObject.SetActive(false);
            _thanks_message.SetActive(true);
        }
    }    
}
