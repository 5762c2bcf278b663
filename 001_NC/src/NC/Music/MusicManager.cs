using System;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;

using UnityEngine;

using ELLEDEX.Utils;


namespace NC.Music
{
    /// <summary>
    /// Main interface between Unity and FMOD sound library
    /// </summary>
    public class MusicManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake to run. Later copies remove themselves, so callers always reach
        /// the one live manager through this.
        /// </summary>
        public static MusicManager instance { get; private set; }

        //store sounds in a dictionary
        private Dictionary<string, EventInstance> _event_instances;

        //delays
        private Dictionary<string, float> _play_delay = null;

        //Sound data
        SoundProperties _sound_props = null;

        // VCAs
        private VCA _volume_master;
        private VCA _volume_sfx;
        private VCA _volume_music;

        private void Awake()
        {
            //Fetch repository to get sfx ref.
            if (Configurator.is_sound_props_ready)
            {
                // This is read before the singleton check. It stays null when the configurator's
                // sound props aren't ready, and PlayOneShot uses it without checking.
                _sound_props = Configurator.instance.game_props.sound_props;
            }

            //sets the manager as a singleton
            if (instance == null)
                instance = this;
            else
            {
                // Only this component is removed, not its GameObject. The return keeps the
                // duplicate from building its own dictionaries or fetching VCAs.
                Destroy(this);
                return;
            }

            // Instances are keyed by a local name. PlayEventRef uses the FMOD path itself as that
            // name.
            _event_instances = new Dictionary<string, FMOD.Studio.EventInstance>();
            _play_delay = new Dictionary<string, float>();

            // Gets a valid reference to the vcas
            try
            {
                // Each VCA lookup has its own try, so one missing VCA doesn't stop the others. A
                // missing one stays at its default, and its volume property then falls back.
                _volume_master = RuntimeManager.GetVCA("vca:/MASTER");
            }
            catch (VCANotFoundException)
            {
                Debug.LogError("Missing vca MASTER. Check FMOD Build, update it or ask Morgan!");
            }
            try
            {
                _volume_sfx = RuntimeManager.GetVCA("vca:/SOUNDS");
            }
            catch (VCANotFoundException)
            {
                Debug.LogError("Missing vca SOUNDS. Check FMOD Build, update it or ask Morgan!");
            }
            try
            {
                _volume_music = RuntimeManager.GetVCA("vca:/MUSIC");
            }
            catch (VCANotFoundException)
            {
                Debug.LogError("Missing vca MUSIC. Check FMOD Build, update it or ask Morgan!");
            }
        }

        /**
         * Sets the music's int param value. Used to tell the music to start playing current-dialog-related SFX and such.
         *
         * @param music_instance - The music event instance to target.
         * @param param_value - The value of the target float param value.
         */
        private void SetMusicParamValue(EventInstance music_instance, int param_value, int param_idx)
        {
            // Sets the parameter at param_idx on the given instance to param_value. Nothing
            // happens when the instance is invalid, such as the default passed when no matching
            // music is registered.
            bool success;
            int param_count;
            ParameterInstance node;

            success = false;

            //Check if there is music instance that can output sound
            if (music_instance.isValid())
            {
                //Get the number of parameters on the target music trac and make sure operations are successful
                success = music_instance.getParameterCount(out param_count) == FMOD.RESULT.OK;

                //Make sure the request param exists
                if (success)
                {
                    // An event with no parameters is skipped without a warning. Only a failed
                    // index lookup logs.
                    if (param_count > 0)
                    {
                        //Set the timer value
                        success = music_instance.getParameterByIndex(param_idx, out node) == FMOD.RESULT.OK;
                        if (success)
                        {
                            node.setValue(param_value);
                        }
                        else
                        {
                            Debug.LogWarning("Music Manager: Couldn't find parameter " + param_idx + " on dialog track.");
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("Music Manager: Couldn't find parameter count on dialog track.");
                }
            }
        }

        /**
         * Sets the POI music int param value. Used to tell the music to start playing current-dialog-related SFX and such.
         *
         * @param param_value - The value of the target float param value.
         */
        public void SetPOIMusicParamValue(int param_value)
        {
            EventInstance target;
            // A default EventInstance is invalid, so nothing is set when "poi_music" isn't
            // registered.
            target = default(EventInstance);

            if (_event_instances.ContainsKey("poi_music"))
            {
                target = _event_instances["poi_music"];
            }

            SetMusicParamValue(target, param_value, 0);
        }

        /// <summary>
        /// Sets the passenger music int param value. Used to tell the music to start playing current-dialog-related SFX and such.
        /// </summary>
        /// <param name="param_value">The value of the target float param value.</param>
        /// <param name="param_idx">The index of the parameter to set.</param>
        public void SetPassengerMusicParamValue(int param_value, int param_idx = 0)
        {
            EventInstance target;
            target = default(EventInstance);

            // When both are registered, "killer_music" takes priority over "passenger_music".
            if (_event_instances.ContainsKey("killer_music"))
            {
                target = _event_instances["killer_music"];
            }
            else if (_event_instances.ContainsKey("passenger_music"))
            {
                target = _event_instances["passenger_music"];
            }

            SetMusicParamValue(target, param_value, param_idx);
        }

        /**
         * Creates and adds a reference to a FMOD music event.
         *
         * @param name - Local name to access the sound.
         * @param fmod_ref - Reference of the FMOD music event.
         */
        public void AddSound(string name, string fmod_ref)
        {
            try
            {
                // Adding an existing name again replaces the stored instance with a freshly
                // created one.
                if (!_event_instances.ContainsKey(name))
                {
                    _event_instances.Add(name, RuntimeManager.CreateInstance(fmod_ref));
                }
                else
                {
                    EventInstance created = RuntimeManager.CreateInstance(fmod_ref);
                    _event_instances[name].release();
                    _event_instances[name] = created;
                }
            }
            catch (Exception e)
            {
                // When creation throws, any earlier entry under this name is left as it was.
                Debug.LogWarning("Unable to find sound \"" + name + "\" in FMOD library. Skipped.");
                Debug.LogWarning(e.ToString());
            }
        }

        /**
         * Removes a sound from the SoundManager.
         *
         * @param name - The local name of the sound to remove.
        */
        public void RemoveSound(string name)
        {
            if (_event_instances.ContainsKey(name))
            {
                _event_instances.Remove(name);
            }
        }

        /**
         * Tests if a given sound is already in the SoundManager.
         *
         * @param name - The name of the sound to test.
         * @returns - True if the sound is present, false otherwise.
         */
        public bool IsSoundDefined(string name)
        {
            return _event_instances.ContainsKey(name);
        }

        // TRIGGERS

        /**
         * Sends triggers to FMOD.
         *
         * @param parameters - A dictionary containing all triggers to be sent.
         */
        public void SetTriggers(string music_name, Dictionary<string, float> parameters)
        {
            // Each entry goes through SetTrigger. A name the event lacks logs an error and is
            // skipped, while the other entries are still applied.
            foreach (var param in parameters)
            {
                SetTrigger(music_name, param.Key, param.Value);
            }
        }

        // Set one trigger
        public void SetTrigger(string music_name, string param_name, float value)
        {
            ParameterInstance param = default(ParameterInstance);

            if (_event_instances.ContainsKey(music_name))
            {
                // The handle is fetched from the event's current instance on every call, so a
                // replaced instance or another event with the same parameter name is never
                // set through a stale handle.
                _event_instances[music_name].getParameter(param_name, out param);

                // Set the param for this trigger.
                if (param.isValid())
                {
                    param.setValue(value);
                }
                else
                {
                    Debug.LogError("FMOD - Invalid param [" + param_name + "] for [" + music_name + "]");
                }
            }
        }

        // SFX PLAY
        /// <summary>
        /// Plays a sound event from its reference string.
        /// </summary>
        /// <param name="event_ref">FMOD event reference (E.G. "event:/UI/ui_cancel").</param>
        public void PlayEventRef(string event_ref)
        {
            if (!string.IsNullOrEmpty(event_ref))
            {
                // The event path doubles as the local name. Every call creates a new instance and
                // replaces the one stored under that path.
                AddSound(event_ref, event_ref);
                PlaySound(event_ref);
            }
        }

        /// <summary>
        /// Stops a sound event from its reference string.
        /// </summary>
        /// <param name="event_ref">FMOD event reference (E.G. "event:/UI/ui_cancel").</param>
        public void StopEventRef(string event_ref, FMOD.Studio.STOP_MODE stop_mode = FMOD.Studio.STOP_MODE.IMMEDIATE)
        {
            StopSound(event_ref, stop_mode);
        }

        /**
         * Plays a sound.
         *
         * @param name - The local name of the sound to play.
         */
        public void PlaySound(string name)
        {
            PLAYBACK_STATE state;

            if (_event_instances.ContainsKey(name))
            {
                _event_instances[name].getPlaybackState(out state);

                // A sound that is starting or playing is left alone rather than restarted. One
                // that is still stopping is started again.
                if (state == PLAYBACK_STATE.STOPPED || state == PLAYBACK_STATE.STOPPING)
                {
                    _event_instances[name].start();
                }
            }
            else
            {
                Debug.LogError(name + " sound can't be played, it's not been added to the music manager.");
            }
        }

        /**
         * Plays a sound after a given delay.
         *
         * @param name - The local name of the sound to play.
         * @param delay - The delay (in seconds) before playing the sound.
         */
        public void PlayWithDelay(string name, float delay)
        {
            // Calling this again for the same name moves the deadline rather than queuing a second
            // play.
            if (!_play_delay.ContainsKey(name))
            {
                _play_delay.Add(name, 0f);
            }

            // The deadline is in TimeManager game time. For example, game_time 12.5 with delay 2
            // gives 14.5, and Update plays it on the first frame where game_time is at least 14.5.
            _play_delay[name] = TimeManager.instance.game_time + delay;
        }

        /**
         * Stops a sound.
         *
         * @param name - The local name of the sound to stop.
         */
        public void StopSound(string name, STOP_MODE stop_mode = STOP_MODE.IMMEDIATE)
        {
            if (_event_instances.ContainsKey(name))
            {
                _event_instances[name].stop(stop_mode);
            }
            // Stopping also cancels a pending delayed play, so the sound doesn't start later.
            if (_play_delay.ContainsKey(name))
            {
                _play_delay.Remove(name);
            }
        }

        /// <summary>
        /// Plays the sound related to a given interaction. This method is pretty useless now, but could change
        /// depending on interactions.
        /// </summary>
        /// <param name="name">Interaction Name.</param>
        public void PlayOneShot(string name)
        {
            //Override, kinda annoying bc we cache the instance in other cases
            if (!string.IsNullOrEmpty(name))
            {
                // This plays through the SoundEvent list on the settings asset, not through the
                // instances cached here.
                SoundEvent ev = _sound_props.GetSoundEvent(name);
                if (ev != null)
                {
                    ev.Play();
                }
                else
                {
                    Debug.LogError(name + " can't be played.");
                }
            }
            else
            {
                Debug.LogError("Invalid sound name (null or empty).");
            }
        }

        /**
         * Tests if a sound is currently playing.
         *
         * @param name - The local name of the sound to test.
         * @return - True if the sound is currently playing, false otherwise.
         */
        public bool IsSoundPlaying(string name)
        {
            PLAYBACK_STATE state;

            if (_event_instances.ContainsKey(name))
            {
                _event_instances[name].getPlaybackState(out state);
                if (state == PLAYBACK_STATE.PLAYING)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            // Reached only for names that were never added; these always report false.
            Debug.LogError(name + " sound can't be tested, it's not added to the music manager.");
            return false;
        }

        /**
         * This routine plays delayed sounds once their delay is met.
         */
        void Update()
        {
            float game_time;
            List<string> to_remove;

            // Pending plays are checked every frame against the same game clock that PlayWithDelay
            // used.
            game_time = TimeManager.instance.game_time;

            //to remove list creation
            to_remove = new List<string>();

            //Process play delays
            foreach (KeyValuePair<string, float> kvp in _play_delay)
            {
                //If delay for the sound is met, play sound and remove sound from delay list
                if (kvp.Value <= game_time)
                {
                    // When the name was never added, PlaySound logs an error, but the entry is
                    // still dropped from the queue.
                    PlaySound(kvp.Key);
                    // Keys are collected here and removed after the loop, because removing from
                    // the dictionary during foreach would break the enumeration.
                    to_remove.Add(kvp.Key);
                }
            }

            //remove played sounds from delay list
            foreach (string key in to_remove)
            {
                _play_delay.Remove(key);
            }
        }

        private void OnDestroy()
        {
            // Every registered instance is stopped immediately before the dictionary is cleared.
            StopAll();

            if (_event_instances != null)
            {
                _event_instances.Clear();
            }
        }

        public void StopAll()
        {
            //interrupt every performed tasks
            if (_event_instances != null)
            {
                foreach (KeyValuePair<string, EventInstance> kvp in _event_instances)
                {
                    // StopSound removes entries only from _play_delay, never from
                    // _event_instances, so calling it while enumerating this dictionary is fine.
                    StopSound(kvp.Key, FMOD.Studio.STOP_MODE.IMMEDIATE);
                }
            }
        }

	    /// <summary>
	    /// If the VCA wasn't found, the getter reports 0.5 and the setter ignores the value. Values
	    /// are clamped to 0..1, so 1.4 is stored as 1. The getter returns the volume that was set,
	    /// not the final combined volume.
	    /// </summary>
	    public float volume_master
        {
            get
            {
                //Get volume properties
                if (!_volume_master.isValid()) return 0.5f;
                else
                {
                    float volume;
                    float finalvolume;

                    _volume_master.getVolume(out volume, out finalvolume);
                    return volume;
                }
            }
            set
            {
                //Set volume properties
                float _value;
                if (!_volume_master.isValid()) return;

                _value = Mathf.Clamp(value, 0, 1);
                _volume_master.setVolume(_value);
            }
        }

        /// <summary>
        /// Follows the same rules as volume_master, applied to the MUSIC VCA.
        /// </summary>
        public float volume_music
        {
            get
            {
                //Get volume properties
                if (!_volume_music.isValid()) return 0.5f;
                else
                {
                    float volume;
                    float finalvolume;

                    _volume_music.getVolume(out volume, out finalvolume);
                    return volume;
                }
            }
            set
            {
                //Set volume properties
                float _value;
                if (!_volume_music.isValid()) return;

                _value = Mathf.Clamp(value, 0, 1);
                _volume_music.setVolume(_value);
            }
        }

        /// <summary>
        /// Follows the same rules as volume_master, applied to the SOUNDS VCA.
        /// </summary>
        public float volume_sfx
        {
            get
            {
                //Get volume properties
                if (!_volume_sfx.isValid()) return 0.5f;
                else
                {
                    float volume;
                    float finalvolume;

                    _volume_sfx.getVolume(out volume, out finalvolume);
                    return volume;
                }
            }
            set
            {
                //Set volume properties
                float _value;
                if (!_volume_sfx.isValid()) return;

                _value = Mathf.Clamp(value, 0, 1);
                _volume_sfx.setVolume(_value);
            }
        }
    }
}
