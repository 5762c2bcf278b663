/*
 * Plays a Prompter dialog in a simple test UI. Play builds a PrompterStory, hands it to the base
 * display through Init, and wires up action triggers and answer selection. Update then pulls one
 * line each time _current_line has been cleared, and shows the choices once the story can no
 * longer continue. The Next button and the choice buttons both go through ChooseAnswer, and
 * LocalOnChoiceSelection clears _current_line so that the next Update fetches the following line.
 */
using DG.Tweening;
using NC.Dialogs.Display;
using NC.I18N;
using NC.UI;
using Prompter.Runtime;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NC.Test.CharacterAnimTester
{
    public class DialogPlayerTest : PrompterDisplay
    {
        // Events
        public delegate void EventOnActionTriggered(ActionTrigger action);
        /// <summary>
        /// Raised with every ActionTrigger that the current story emits, through
        /// BounceActionTrigger.
        /// </summary>
        public EventOnActionTriggered OnActionTriggered = null;

        // Managed in Editor
        [SerializeField] private GameObject _ui_group = null;
        [SerializeField] private Text _ui_text = null;
        /// <summary>
        /// Filled in order by ShowChoices; OnInit casts every entry to DialogChoiceTest, so each
        /// entry must be of that type.
        /// </summary>
        [SerializeField] private List<PrompterChoiceDisplay> _choices = null;

        //Reference
        private GameObject _passenger_gameobject = null;

        //Component
        private PrompterStory _story = null;

        //Working variables
        private Dialog _dialog = null;
        /// <summary>
        /// Null means a new line is to be fetched on the next Update; Play and every answer
        /// selection reset it.
        /// </summary>
        private string _current_line = null;
        private int _waiting_anim_over = 0;

        //Wrapper
        public PrompterStory Play(Dialog dialog)
        {
            // A null dialog returns null and leaves any current story, its subscriptions and the
            // display as they were.
            if (dialog != null)
            {
                _story = new PrompterStory(dialog);
                if (_story != null)
                {
                    _current_line = null;
                    Init(_story);
                    _story.OnActionTriggered += BounceActionTrigger;
                    _story.StartDialog(null);
                    // The answer handler is removed before being added, so replaying on the same
                    // display keeps a single subscription.
                    OnAnswerSelection -= LocalOnChoiceSelection;
                    OnAnswerSelection += LocalOnChoiceSelection;

                    return _story;
                }
            }
            return null;
        }

        public void HideDisplay()
        {
            _ui_group.gameObject.SetActive(false);
            HideChoices();
        }

        //Wrapper
        private void LocalOnChoiceSelection(ChoiceSection choice)
        {
            _current_line = null;
            if (choice != null)
            {
                _story.ChooseAnswer(choice);
            }
        }

        /// <summary>
        /// Polled each frame, but a line is requested only while _current_line is null. After Play,
        /// the first frame shows one line, and further lines wait until an answer or a Next click
        /// clears it. If the story cannot continue after that line, its choices are shown.
        /// </summary>
        private void Update()
        {
            if (_story != null && _current_line == null)
            {
                _current_line = _story.GetNextLine();
                SetDialogLine(_current_line);

                if (!_story.can_continue)
                {
                    ShowChoices(_story.GetChoices());
                }
            }
        }

        private void BounceActionTrigger(ActionTrigger action_trigger)
        {
            if (OnActionTriggered != null)
            {
                OnActionTriggered(action_trigger);
            }
        }

        /// <summary>
        /// Null or empty lines are skipped, so the previous text and the group's visibility stay as
        /// they were.
        /// </summary>
        protected override void DisplayNewLine(string new_dialog_line, bool can_continue)
        {
            if (!string.IsNullOrEmpty(new_dialog_line))
            {
                _ui_group.gameObject.SetActive(true);
                _ui_text.text = new_dialog_line;
            }
        }

        protected override void HideChoices()
        {
            foreach (PrompterChoiceDisplay choice in _choices)
            {
                choice.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Choices are read from the current story. An empty or missing list hides every button.
        /// Otherwise the first N buttons get the N choices and the rest get null; for example, 2
        /// choices on 4 buttons fill buttons 0 and 1 and clear buttons 2 and 3.
        /// </summary>
        protected override void ShowChoices(List<ChoiceSection> choices)
        {
            List<ChoiceSection> available_choices = _story.GetChoices();
            if (available_choices == null || available_choices.Count == 0)
            {
                HideChoices();
                return;
            }

            //Populates the ChoiceButtons with the possible choices.
            for (int i = 0; i < _choices.Count; i++)
            {
                if (available_choices != null && available_choices.Count > i)
                {
                    _choices[i].SetChoice(available_choices[i]);
                }
                else
                {
                    _choices[i].SetChoice(null);
                }
            }
        }

        /// <summary>
        /// Does nothing before Play. After that it sends a null answer through ChooseAnswer, the
        /// same handler the choice buttons are wired to.
        /// </summary>
        public void OnNextButtonClick()
        {
            if (_story != null)
            {
                ChooseAnswer(null);
            }
        }

        /// <summary>
        /// Removing the handler before adding it leaves each button with a single subscription,
        /// even when Init runs again.
        /// </summary>
        protected override void OnInit()
        {
            foreach (DialogChoiceTest choiceButton in _choices)
            {
                choiceButton.OnSelection -= ChooseAnswer;
                choiceButton.OnSelection += ChooseAnswer;
            }
        }
    }
}
