/*
 * Handles the music-control and killermusic-control dialog triggers. It clamps an integer
 * parameter to 0..100 and sends it to a music parameter, picking the target from whichever sounds
 * MusicManager has defined. The MusicManager singleton is captured when the trigger is built, so
 * it must already exist then.
 */
using UnityEngine;
using System.Collections.Generic;
using NC.Music;

namespace NC.Dialogs.Triggers
{
    public class DialogTriggerMusic : IDialogTriggerParser
    {
        private MusicManager _music_manager;
        public DialogTriggerMusic(string passenger_name)
        {
            if (MusicManager.instance != null)
            {
                _music_manager = MusicManager.instance;
            }
        }

        public void Clear()
        {
        }

        public bool Parse(NCActionTrigger trigger)
        {
            // Underscores become hyphens, so "music_control" and "killermusic_control" match as
            // well.
            string action = trigger.action.Replace('_', '-');
            if (action == "music-control" || action == "killermusic-control")
            {
                if (trigger.parameters != null && trigger.parameters.Length >= 1)
                {
                    int value = -1;
                    // On success value holds the parsed integer. Every branch below clamps it, so
                    // "150" becomes 100 and "-5" becomes 0.
                    if (int.TryParse(trigger.parameters[0], out value))
                    {
                        // If killer music Is defined
                        if(_music_manager.IsSoundDefined("killer_music"))
                        {
                            // From Killer Dialog 1
                            if ( action == "killermusic-control" )
                            {
                                _music_manager.SetPassengerMusicParamValue(Mathf.Clamp(value, 0, 100), 0);
                            }
                            // From Killer Dialog 2
                            else
                            {
                                _music_manager.SetPassengerMusicParamValue(Mathf.Clamp(value, 0, 100), 1);
                            }
                        }
                        // If POI music is defined
                        else if(_music_manager.IsSoundDefined("poi_music"))
                        {
                            _music_manager.SetPOIMusicParamValue(Mathf.Clamp(value, 0, 100));
                        }
                        // Default behavior
                        else
                        {
                            _music_manager.SetPassengerMusicParamValue(Mathf.Clamp(value, 0, 100), 0);
                        }
                        
                    }
                    else
                    {
                        Debug.LogError("Dialog: Music parameter is incorect.");
                    }
                }
                // Either action returns true even when the parameter is missing or not a number,
                // so the trigger counts as handled.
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
