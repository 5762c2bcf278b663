/*
 * Handles the "clue" trigger by unlocking one clue through the investigation manager, picked at
 * random from the listed clue IDs that are still locked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NC.Dialogs.Triggers
{
    public class DialogTriggerClue : IDialogTriggerParser
    {
        public DialogTriggerClue()
        {
        }

        public void Clear()
        {
        }

        public bool Parse(NCActionTrigger trigger)
        {
            if (trigger.action != "clue")
            {
                return false;
            }

            if (trigger.parameters != null
                && trigger.parameters.Length >= 1)
            {
                var available_clue = new List<string>();

                foreach (var param in trigger.parameters)
                {
                    // Only locked clues are kept, so a clue that is already unlocked is never
                    // chosen again.
                    if (!NC.Investigation.InvestigationManager.instance
                                                              .IsClueUnlocked(param))
                    {
                        available_clue.Add(param);
                    }
                }

                if (available_clue.Count > 0)
                {
                    // The integer Random.Range excludes its upper bound. With clues a, b and c
                    // where b is unlocked, it returns 0 or 1, picking a or c.
                    string clue = available_clue[UnityEngine.Random.Range(0, available_clue.Count)];
                    NC.Investigation.InvestigationManager.instance.UnlockClue(clue);
                }
                else
                {
                    Debug.LogWarning("Clues " + trigger.raw + " already unlocked");
                }
            }

            // Returns true even when nothing was unlocked or no parameters were given.
            return true;
        }

        public bool ParseUserData(List<string> user_data)
        {
            return false;
        }
    }
}
