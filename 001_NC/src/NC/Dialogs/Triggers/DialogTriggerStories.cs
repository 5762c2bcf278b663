/*
 * Handles the "ncs" trigger, whose parameters are a sequence of commands. Each command drives
 * either the camera animator or the stories dialog display.
 */
using System.Collections.Generic;
using UnityEngine;
using NC.UI;
using NC.Stories.Dialog.UI;

namespace NC.Dialogs.Triggers
{
    public class DialogTriggerStories : IDialogTriggerParser
    {
        private Animator _cam_animator;
        private StoriesDialogDisplay _dialog_display;
        public DialogTriggerStories(Animator camera_animator, StoriesDialogDisplay dialog_display)
        {
            _cam_animator = camera_animator;
            _dialog_display = dialog_display;
        }

        public void Clear()
        {
        }

        public bool ParseUserData(List<string> user_data)
        {
            return false;
        }

        public bool Parse(NCActionTrigger trigger)
        {
            if (trigger.action == "ncs")
            {
                // Parameters run in order, so "cam_intro" then "choice" starts the intro camera
                // and afterwards shows the choice. Unknown words are skipped.
                for (int i = 0; i < trigger.parameters.Length; ++i)
                {
                    if (trigger.parameters[i] == "cam_intro")
                    {
                        // Pending ToPlayer and ToSpeaker triggers are cleared first. Animator
                        // triggers stay set until a transition consumes them, so an unconsumed one
                        // could otherwise fire after the intro camera trigger.
                        _cam_animator.ResetTrigger("ToPlayer");
                        _cam_animator.ResetTrigger("ToSpeaker");
                        _cam_animator.SetTrigger("IntroCam");
                    }
                    else if (trigger.parameters[i] == "choice")
                    {
                        _dialog_display.ShowCharacterChoice();
                    }
                    else if (trigger.parameters[i] == "cam_outro")
                    {
                        _cam_animator.ResetTrigger("ToPlayer");
                        _cam_animator.ResetTrigger("ToSpeaker");
                        _cam_animator.SetTrigger("OutroCam");
                    }
                }

                // Returns true once the action matches, whatever the parameters contained.
                return true;
            }
            return false;
        }
    }
}
