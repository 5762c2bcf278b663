/*
 * Handles the "movie" trigger through a CutscenePlayer. The first parameter names a cutscene to
 * play, or "stop", and later parameters pick a passenger callback. With no parameters, a random
 * in-game cutscene plays. Clear stops any running cutscene. The display and hide callbacks are
 * supplied by whoever creates this parser and are passed on to the player.
 */
using System.Collections.Generic;
using UnityEngine;

using NC.Cameras;
using NC.Cutscenes;

namespace NC.Dialogs.Triggers
{
    public class DialogTriggerCutscene : IDialogTriggerParser
    {
        CutscenePlayer _cutscene_player;
        PlatformCutsceneDef.PlatformEventHandler _display_passenger_callback;
        PlatformCutsceneDef.PlatformEventHandler _hide_passenger_callback;

        public DialogTriggerCutscene(CutscenePlayer cutscene_player,
                                     PlatformCutsceneDef.PlatformEventHandler DisplayPassengerCallback,
                                     PlatformCutsceneDef.PlatformEventHandler HidePassengerCallback)
        {
            _cutscene_player = cutscene_player;
            _display_passenger_callback = DisplayPassengerCallback;
            _hide_passenger_callback = HidePassengerCallback;
        }

        public void Clear()
        {
            // Clear passes false to StopCutscene, while the "stop" trigger passes true.
            if (_cutscene_player != null)
            {
                _cutscene_player.StopCutscene(false);
            }
        }

        public bool Parse(NCActionTrigger trigger)
        {
            if (trigger.action != "movie")
            {
                return false;
            }

            // Without a player, the trigger is still reported as handled.
            if (_cutscene_player == null)
            {
                return true;
            }

            if (trigger.parameters != null
                && trigger.parameters.Length >= 1)
            {
                string cutscene_name = trigger.parameters[0];

                PlatformCutsceneDef.PlatformEventHandler cb = null;

                // When both display_passenger and hide_passenger appear, the later one wins;
                // no_text is accepted here and has no effect.
                for (int i = 1; i < trigger.parameters.Length; ++i)
                {
                    switch (trigger.parameters[i])
                    {
                        case "display_passenger":
                            cb = _display_passenger_callback;
                            break;
                        case "hide_passenger":
                            cb = _hide_passenger_callback;
                            break;
                        case "no_text":
                            break ;
                        default:
                            // Unknown words are logged but do not stop the cutscene from playing.
                            Debug.LogError("CutScene parameter not handled: " + trigger.parameters[i]);
                            break;
                    }
                }

                // Stopping ignores any callback chosen above.
                if (cutscene_name == "stop")
                {
                    _cutscene_player.StopCutscene(true);
                }
                else
                {
                    _cutscene_player.PlayCutscene(cutscene_name,
                                                 cb);
                }
            }
            else
            {
                // For example, a bare "movie" trigger plays a random cutscene from the in-game
                // filter.
                _cutscene_player.PlayRandomCutscene(CutsceneHolderScript.CutsceneFilter.in_game);
            }

            return true;
        }

        public bool ParseUserData(List<string> user_data)
        {
            return false;
        }
    }
}
