/*
 * Handles "suspect_remove" by marking a board suspect as dismissed by the cop in
 * InvestigationManager.
 */
using Prompter;
using System.Collections.Generic;
using NC.Investigation;
using NC.Save;
using NC.Passengers;
using UnityEngine;

namespace NC.Dialogs.Triggers
{
    public class DialogTriggerSuspectRemove : IDialogTriggerParser
    {
        public DialogTriggerSuspectRemove()
        {
        }

        public void Clear ()
        {
        }

        public bool Parse (NCActionTrigger trigger)
        {
			if (trigger.action == "suspect_remove") {
				if (trigger.parameters != null && trigger.parameters.Length >= 1) {
					string id = trigger.parameters [0];

					// "?" leaves the choice to InvestigationManager, which supplies a suspect that
					// is not the killer.
					if (id == "?") {
						id = InvestigationManager.instance.GetSuspectNonKiller ().id;
					}

					InvestigationManager.instance.SetSuspectState (id, EBoardItemState.DismissedByCop);
				}
                // The trigger counts as handled even when no suspect id was given.
                return true;
            }

            return false;
        }

        public bool ParseUserData(List<string> user_data)
        {
            return false;
        }
    }
}
