/*
 * Handles the "font-size" trigger by storing its first parameter as the configured text size and
 * applying it at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using NC.Save;
using NC.Accessibility;

namespace NC.Dialogs.Triggers
{
    /// <summary>
    /// scenario triggers handling the font size
    /// </summary>
    public class DialogTriggerFontSize : IDialogTriggerParser
    {
        public DialogTriggerFontSize()
        {
        }

        public void Clear()
        {
        }

        public bool Parse(NCActionTrigger trigger)
        {
            if (trigger.action != "font-size")
            {
                return false;
            }

            if (trigger.parameters != null
                && trigger.parameters.Length >= 1)
            {
                try
                {
                    int font_size = int.Parse(trigger.parameters[0]);
                    // Out-of-range values are clamped to the range 0 to 3, so "7" becomes 3 and
                    // "-2" becomes 0.
                    font_size = Mathf.Clamp(font_size, 0, 3);

                    // The size is written to the shared config before ApplyFontSize is called.
                    CommonDataManager.config.text_size = (ETextSize)font_size;
                    CommonDataManager.config.ApplyFontSize();

                    return true;
                }
                catch (FormatException)
                {
                    // Non-numeric input logs an error, changes nothing and returns false.
                    Debug.LogError("Trigger font-size invalid font size: "
                                   + trigger.parameters[0]
                                   + " (expected [0,3]");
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
