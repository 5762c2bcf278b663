/*
 * Handles the "sfx" trigger by building an FMOD event path from the sound name and asking
 * MusicManager to play or stop that event. Clear stops and forgets every sound held in
 * _started_sounds.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using NC.Music;
using NC.Timeline;

namespace NC.Dialogs.Triggers
{
    public class DialogTriggerSFX : IDialogTriggerParser
    {
        private List<SoundEvent> _started_sounds;
		private Configurator _configurator;
		public DialogTriggerSFX()
        {
            _configurator = Configurator.instance;
            // This only logs; the trigger is still built when the configurator is missing.
            if (_configurator == null || _configurator.game_props == null)
            {
                Debug.LogError("Configurator is not valid");
            }
            _started_sounds = new List<SoundEvent>();
        }

        public void Clear ()
        {
            for (int i = 0; i < _started_sounds.Count; i++)
            {
                _started_sounds[i].Stop();
            }
            _started_sounds.Clear();
        }

        public bool ParseUserData(List<string> user_data)
        {
            return false;
        }

        public bool Parse(NCActionTrigger trigger)
        {
			if (trigger.action == "sfx") {
				bool play = true;

                string sfx_path = trigger.parameters [0];
                if (!string.IsNullOrEmpty(sfx_path))
                {
                    // A "!" marks a stop request. Everything after the first "!" becomes the name,
                    // so "!door" stops the door event instead of playing it.
                    Match matcher = Regex.Match(sfx_path, @"\!(.*)");
                    if (matcher.Success)
                    {
                        sfx_path = matcher.Groups[1].ToString();
                        play = false;
                    }

                    // The name is lower-cased into the CAR folder, so "Door_Slam" becomes
                    // event:/SFXs/SFX_Personnages/CAR/door_slam. Only sfx_chambre_phone is taken
                    // from the SFX_Chambre folder instead.
                    string event_name = "event:";

                    // Exception
                    if (sfx_path.ToLower() == "sfx_chambre_phone") {
                        event_name += "/SFXs/SFX_Chambre/sfx_chambre_phone";
                    } else {
                        event_name += "/SFXs/SFX_Personnages/CAR/" + sfx_path.ToLower ();
                    }

                    if (play)
                    {
                        MusicManager.instance.PlayEventRef(event_name);
                    }
                    else
                    {
                        // IMMEDIATE mode cuts the event at once instead of letting it fade out.
                        MusicManager.instance.StopEventRef(event_name, FMOD.Studio.STOP_MODE.IMMEDIATE);
                    }
                }

                // Any "sfx" trigger counts as handled, including one with an empty name that plays
                // nothing.
                return true;
			}
            return false;
        }
    }
}
