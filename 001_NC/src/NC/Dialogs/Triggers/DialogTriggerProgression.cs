/*
 * Handles the "progression" trigger by turning a percentage parameter into a ratio for the car's
 * travel.
 */
using System.Collections.Generic;
using NC.Car;

namespace NC.Dialogs.Triggers
{
    public class DialogTriggerProgression : IDialogTriggerParser
    {
        public DialogTriggerProgression()
        {
        }

        public void Clear ()
        {
        }

        public bool ParseUserData(List<string> user_data)
        {
            return false;
        }

        public bool Parse(NCActionTrigger trigger)
        {
            if (trigger.action == "progression")
            {
                int progression = int.Parse(trigger.parameters[0]);
                // The integer percent becomes a ratio: "75" gives 0.75, which is passed to
                // TravelToRatio.
                float ratio = progression / 100f;
                CarManager.instance.TravelToRatio(ratio);
                return true;
            }
            return false;
        }
    }
}
