/*
 * Handles the "time" trigger by consuming a whole number of timeline blocks in the current scene.
 */
using System.Collections.Generic;
using UnityEngine;
using NC.Timeline;
using NC.Car;

namespace NC.Dialogs.Triggers
{
	public class DialogTriggerTime : IDialogTriggerParser
	{
		public DialogTriggerTime ()
		{
		}

		public void Clear ()
		{
		}

		public bool Parse (NCActionTrigger trigger)
		{
			if (trigger.action == "time" && trigger.parameters != null && trigger.parameters.Length >= 1) {
				try {
					float block_count = (float)int.Parse (trigger.parameters [0]);
					// "3" consumes 3 blocks. "0", a negative count or a missing TimelineManager
					// falls through to the error log and returns false.
					if (block_count > 0 && TimelineManager.instance != null) {
						TimelineManager.instance.Consume (block_count, TimelineManager.instance.GetCurrentScene ());
						return true;
					}
				} catch (System.FormatException) {
				}

				Debug.LogError ("Trigger time missing TimelineManager or invalid block count: " + trigger.parameters[0] + " (expected float number > 0");
			}

			return false;
		}

		public bool ParseUserData (List<string> user_data)
		{
			return false;
		}
	}
}
