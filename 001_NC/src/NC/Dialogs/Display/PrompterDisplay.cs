/*
 * Abstract base for dialog views driven by a PrompterStory. Init stores the story and calls
 * OnInit, and SetDialogLine and ChooseAnswer both read that story. SetDialogLine sends a line to
 * DisplayNewLine. When there is no line and the story can't continue, it passes the story's
 * choices to ShowChoices instead. Subclasses pick an answer by index through ChooseAnswer, which
 * resolves the choice, raises OnAnswerSelection and then forwards the choice to the story.
 */
using NC.Music;
using Prompter.Runtime;
using System.Collections.Generic;
using UnityEngine;

namespace NC.Dialogs.Display
{
    public abstract class PrompterDisplay : MonoBehaviour
    {
        public delegate void EventOnChoiceSelection( ChoiceSection choice = null );
        public EventOnChoiceSelection OnAnswerSelection;

        /// <summary>
        /// Set by Init; while it is null, SetDialogLine ignores every call.
        /// </summary>
        protected PrompterStory iv = null;
        
        public void Init( PrompterStory story )
        {
            iv = story;
            OnInit();
        }

        public void SetDialogLine( string dialog_line ) 
        {
            if ( iv != null ) 
            { 
                bool can_continue = iv.can_continue;
                // A null line while the story can't continue marks a choice point. Choices are
                // shown only when the list is non-empty, and the method returns in either case.
                if ( ( dialog_line == null )
                    && ( !can_continue ) )
                {
                    List<ChoiceSection> choice_text = iv.GetChoices();
                    if ( choice_text != null &&
                         choice_text.Count > 0 )
                    {   
                        ShowChoices( choice_text );
                    }
                    return;
                }

                // A null line while the story can still continue reaches this check and does
                // nothing.
                if ( dialog_line != null )
                {
                    DisplayNewLine( dialog_line, can_continue );
                    if (NC.Music.MusicManager.instance != null)
                    {
                        NC.Music.MusicManager.instance.PlayOneShot( "skip_text" );
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("Music Manager is null");
                    }
                }
            }
        }

        protected abstract void DisplayNewLine( string new_dialog_line, bool can_continue );
        protected abstract void ShowChoices( List<ChoiceSection> choices );
        protected abstract void HideChoices();
        
        protected abstract void OnInit();

        protected virtual void ChooseAnswer( ChoiceSection choice ) {
            if ( choice != null )
            {
                // Listeners hear about the choice before it is passed to the story.
                if ( OnAnswerSelection != null ) {
                    OnAnswerSelection(choice);
                }
                iv.ChooseAnswer(choice);
            }
        }

        protected void ChooseAnswer( int choice_id ) {
            List<ChoiceSection> choiceSections = iv.GetChoices();

            // Rejects any id equal to or past the count with a warning. With 3 choices, ids 0 to 2
            // pass and 3 is refused. The sound plays only after a valid choice.
            if ( choiceSections != null &&
                choiceSections.Count > choice_id )
            {
                ChooseAnswer(choiceSections[choice_id]);
                if (NC.Music.MusicManager.instance != null)
                {
                    NC.Music.MusicManager.instance.PlayOneShot( "validate_choice" );
                }
                else
                {
                    UnityEngine.Debug.LogError("Music Manager is null");
                }
            }
            else {
                Debug.LogWarning( "Dialog choice ID is not valid." );
            }
        }
    }
}
