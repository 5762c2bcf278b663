/*
 * Handles the "reveal" trigger, whose parameter names a passenger and a reveal as
 * passengerID_revealID. It records the reveal both in common data and in the current night's save.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NC.Save;

namespace NC.Dialogs.Triggers
{
    public class DialogTriggerReveal : IDialogTriggerParser
    {
        public DialogTriggerReveal()
        {

        }

        public void Clear ()
        {
        }

        public bool Parse(NCActionTrigger trigger)
        {
			if (trigger.action == "reveal" && trigger.parameters != null && trigger.parameters.Length >= 1) {
				string reveal_id = trigger.parameters [0];
				string[] s = reveal_id.Split('_');
				// Exactly one underscore is required. "12_3" gives passenger 12 and key 3, while
				// "12_3_4" splits into three parts and is rejected.
				if (s.Length == 2) {
					try {
						short passenger_id = short.Parse (s [0]);
						int reveal_key = (int)short.Parse (s[1]);

						// Set save
						CommonDataManager.SaveReveal (passenger_id, reveal_key);

						// The night stores the raw string, not the parsed numbers.
						SaveManager.instance.current_save.current_night.reveals.Add (reveal_id);

						return true;
					} catch (FormatException) {
					}
				}
				
				Debug.LogError ("Trigger reveal invalid format: [" + reveal_id + "] (expected: passengerID_revealID)");
			}

			return false;
        }

        public bool ParseUserData(List<string> user_data)
        {
            return false;
        }
    }
}
