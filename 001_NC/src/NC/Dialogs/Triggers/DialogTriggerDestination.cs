/*
 * Handles the "destination" trigger by passing the destination number from its first parameter to
 * the dialog display.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using NC.Dialogs.Display;

namespace NC.Dialogs.Triggers
{
    public class DialogTriggerDestination : IDialogTriggerParser
    {
        DialogDisplay _dialog_display;

        public DialogTriggerDestination(DialogDisplay dialog_display)
        {
            _dialog_display = dialog_display;
        }

        public void Clear()
        {
        }

        public bool Parse(NCActionTrigger trigger)
        {
            if (trigger.action != "destination")
            {
                return false;
            }

            // The display receives -1 when no number is given.
            int new_destination = -1;

            if (trigger.parameters != null
                && trigger.parameters.Length >= 1)
            {
                if (!Int32.TryParse(trigger.parameters[0], out new_destination))
                {
                    // TryParse sets the out value to 0 when it fails, so the value is reset here:
                    // "abc" yields -1, not 0.
                    new_destination = -1;
                }
            }

            _dialog_display.ChangeDestination(new_destination);
            return true;
        }

        public bool ParseUserData(List<string> user_data)
        {
            return false;
        }
    }
}
