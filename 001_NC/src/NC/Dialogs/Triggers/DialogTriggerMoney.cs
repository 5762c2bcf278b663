/*
 * Handles the "money" dialog trigger. It applies an integer amount to the loaded save, as a spend
 * or an earning, and adds the same signed amount to the encounter's extra travel money.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NC.Save;
using NC.Timeline;
using NC.UI;

namespace NC.Dialogs.Triggers
{
    public class DialogTriggerMoney : IDialogTriggerParser
    {
        private DialogEncounter _encounter;
        public DialogTriggerMoney (DialogEncounter encounter)
        {
            _encounter = encounter;
        }

        public void Clear()
        {
        }

		public bool Parse(NCActionTrigger trigger)
		{
			if (trigger.action == "money" && trigger.parameters != null && trigger.parameters.Length >= 1) {
				try {
					// The parameter must be an integer string. "-20" gives -20, while "2.5" throws
					// FormatException and falls through to the error log.
					float money = (float)int.Parse(trigger.parameters[0]);
					if (money != 0) {
						// Without a loaded save the save is left alone, yet the encounter total
						// below is still updated and true is returned.
						if (SaveManager.IsLoaded) {
							// Display money in wallet if negative amount
							if (money < 0) {
								// Show wallet
								TimelineManager.instance.Show ();
								// Spend immediatly
								SaveManager.instance.current_save.SpendMoney (Mathf.Abs (money), EMoneyCategory.Investigation); 
								// Add with counter
								WalletPanel.instance.AddToWallet (money,  () => {
									// The timeline is hidden again only when the wallet counter's
									// completion callback fires.
									TimelineManager.instance.Hide ();
								});
							} 
							// Give directly
							else {
								SaveManager.instance.current_save.EarnMoney (money, EMoneyCategory.Investigation);
							}
						}

						// The signed amount is added here, so a -20 trigger lowers extra_money by
						// 20 even though SpendMoney received 20.
						if (_encounter != null) {
							_encounter.travel_data.extra_money += money;
						}
					}
					// A zero amount skips both effects but still counts as handled.
					return true;
				} catch (FormatException) {
				}

				Debug.LogError ("Trigger money: save not loaded or invalid money amount [" + trigger.parameters [0] + "] (expected float number > 0");
			}

			return false;
		}

        public bool ParseUserData(List<string> user_data)
        {
            return false;
        }
    }
}
