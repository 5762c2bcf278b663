/*
 * Maps the display_passenger and hide_passenger dialog triggers onto callbacks that the owner
 * supplies at construction. Either action returns true even when its callback is null.
 */
using Prompter;
using System.Collections.Generic;
using UnityEngine;

namespace NC.Dialogs.Triggers
{
    public class DialogTriggerPassengerDisplay : IDialogTriggerParser
    {
        private System.Action _display_passenger_callback;
        private System.Action<int> _hide_passenger_callback;

        public DialogTriggerPassengerDisplay(System.Action DisplayPassengerCallback, System.Action<int> HidePassengerCallback)
        {
            _display_passenger_callback = DisplayPassengerCallback;
            _hide_passenger_callback = HidePassengerCallback;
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
			if (trigger.action == "display_passenger") {
				if (_display_passenger_callback != null) {
					_display_passenger_callback.Invoke ();
				}

				return true;
			} else if (trigger.action == "hide_passenger") {
				if (_hide_passenger_callback != null) {
					// The hide callback receives -1 when the trigger carries no parameter.
					int id = -1;
					if (trigger.parameters != null && trigger.parameters.Length >= 1) {
						if (!int.TryParse (trigger.parameters [0], out id)) {
							// This is only a warning; the hide callback is still invoked
							// afterwards.
							Debug.LogWarning ("Hide passenger dialog trigger is not a number: "+trigger.parameters[0]);
						}
					}
					_hide_passenger_callback.Invoke (id);
				}

				return true;
			}

			return false;
		}
    }
}
