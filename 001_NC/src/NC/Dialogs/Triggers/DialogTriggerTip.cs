/*
 * Handles the "tip" trigger by setting the encounter's tip multiplier from the money properties.
 * Game properties are read from the Configurator when the trigger is built, so
 * Configurator.instance must already exist at that point.
 */
using System.Collections.Generic;
using UnityEngine;
using NC.Save;

namespace NC.Dialogs.Triggers
{
    public class DialogTriggerTip : IDialogTriggerParser
    {
        private GameProperties _game_props;
        private DialogEncounter _encounter;
        public DialogTriggerTip(DialogEncounter encounter)
        {
            _game_props = Configurator.instance.game_props;
            _encounter = encounter;
        }

        public void Clear()
        {

        }

        public bool Parse(NCActionTrigger trigger)
        {
            if(trigger.action == "tip")
            {
                // Without parameters or travel data the multiplier keeps its previous value, but
                // the trigger still counts as handled.
                if(trigger.parameters != null && trigger.parameters.Length >= 1 && _encounter.travel_data != null)
                {
                    switch(trigger.parameters[0])
                    {
                        case "high":
                            _encounter.travel_data.tip_mul = _game_props.money_props.tip_high;
                            break;
                        case "medium":
                            _encounter.travel_data.tip_mul = _game_props.money_props.tip_medium;
                            break;
                        case "low":
                            _encounter.travel_data.tip_mul = _game_props.money_props.tip_low;
                            break;
                        case "none":
                            _encounter.travel_data.tip_mul = _game_props.money_props.tip_none;
                            break;
                        default:
                            // Any unrecognised level, including a misspelling, silently resets the
                            // multiplier to 1 instead of being reported.
                            _encounter.travel_data.tip_mul = 1f;
                            break;
                    }
                }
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
