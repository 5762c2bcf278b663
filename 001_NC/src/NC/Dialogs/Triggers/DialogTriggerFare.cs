/*
 * Handles the "fare" trigger by storing its first parameter as the fare multiplier in the
 * encounter's travel data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace NC.Dialogs.Triggers
{
    public class DialogTriggerFare : IDialogTriggerParser
    {
        DialogEncounter _encounter;

        public DialogTriggerFare(DialogEncounter encounter)
        {
            _encounter = encounter;
        }

        public void Clear()
        {
        }

        public bool Parse(NCActionTrigger trigger)
        {
            if (trigger.action != "fare")
            {
                return false;
            }

            if (trigger.parameters != null
                && trigger.parameters.Length >= 1)
            {
                try
                {
                    // Commas become dots and the invariant culture is used, so "1,5" and "1.5"
                    // both parse as 1.5.
                    float fare_mul = float.Parse(trigger.parameters[0].Replace(",","."), CultureInfo.InvariantCulture);

                    _encounter.travel_data.fare_mul = fare_mul;

                    return true;
                }
                catch (FormatException)
                {
                    // A malformed number logs an error and leaves the multiplier unchanged.
                    Debug.LogError("Trigger fare: invalid fare multiplier [" + trigger.parameters[0] + "] (expected float number)");
                }
            }

            // Also returns false when no parameter is given.
            return false;
        }

        public bool ParseUserData(List<string> user_data)
        {
            return false;
        }
    }
}
