/*
 * Choice button for the dialog test display: ApplyChoice shows the button, with the choice text,
 * only while a choice is set, and a click sends the current choice to OnSelection subscribers.
 */
using NC.Dialogs.Display;
using UnityEngine;
using UnityEngine.UI;

namespace NC.Test.CharacterAnimTester
{
    public class DialogChoiceTest : PrompterChoiceDisplay
    {
        [SerializeField] private Text _ui_text = null;

        protected override void ApplyChoice()
        {
            gameObject.SetActive(has_choice);
            if (has_choice)
            {
                _ui_text.text = _current_choice.GetText();
            }
        }

        public void OnPointerClick()
        {
            if (OnSelection != null)
            {
                OnSelection(_current_choice);
            }
        }
    }
}
