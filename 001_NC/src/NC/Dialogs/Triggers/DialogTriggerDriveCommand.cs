/*
 * Handles the "travel" trigger. "start" as the first parameter starts the car and the driver's
 * driving animation, while any other or missing parameter stops both.
 */
using System.Collections.Generic;
using NC.Music;
using UnityEngine;

namespace NC.Dialogs.Triggers
{
    public class DialogTriggerDriveCommand : IDialogTriggerParser
    {
        private List<NC.Music.SoundEvent> _started_sounds;

        public DialogTriggerDriveCommand()
        {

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
            if (trigger.action == "travel")
            {
                if (trigger.parameters != null && trigger.parameters.Length >= 1 && trigger.parameters[0] == "start")
                {
                    // Without a CarManager instance nothing happens, yet the trigger still returns
                    // true.
                    if (NC.Car.CarManager.instance != null)
                    {
                        Debug.Log("DIALOG TRIGGER -> START TRAVEL");
                        NC.Car.CarManager.instance.StartCar();
                        NC.Car.CarManager.instance.driver_anim_manager.Drive();
                    }
                }
                else
                {
                    // For example, "travel" with "stop", with "end" or with no parameter all reach
                    // this branch.
                    if (NC.Car.CarManager.instance != null)
                    {
                        Debug.Log("DIALOG TRIGGER -> STOP TRAVEL");
                        NC.Car.CarManager.instance.StopCar();
                        NC.Car.CarManager.instance.driver_anim_manager.Stop();
                    }
                }

                return true;
            }

            // Any other action returns false, marking the trigger as not handled here.
            return false;
        }
    }
}
