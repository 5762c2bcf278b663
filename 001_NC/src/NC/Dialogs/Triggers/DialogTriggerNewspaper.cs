/*
 * Handles the "newspaper" dialog trigger by marking the current night's passenger newspaper as
 * acquired in the loaded save.
 */
using NC.Save;
using System.Collections.Generic;
using UnityEngine;

namespace NC.Dialogs.Triggers
{
    public class DialogTriggerNewspaper : IDialogTriggerParser
    {
        public DialogTriggerNewspaper()
        {
        }

        public void Clear ()
        {
        }

        public bool Parse (NCActionTrigger trigger)
        {
            if(trigger.action == "newspaper")
            {
                if (SaveManager.IsLoaded)
                {
                    // The state only moves away from NotPresent, so a state already recorded is
                    // kept when the trigger repeats.
                    if(SaveManager.instance.current_save.current_night.passenger_newspaper == ENewspaperState.NotPresent)
                    {
                        SaveManager.instance.current_save.current_night.passenger_newspaper = ENewspaperState.Acquired; 
                    }
                    return true;
                }
                else
                {
                    // Without a loaded save the trigger is logged and reported as not handled.
                    Debug.LogError("Trigger newspaper: save not loaded");
                }
            }
            return false;
        }

        public bool ParseUserData(List<string> user_data)
        {
            return false;
        }
    }
}
