/*
 * Pairs a lookup name with an FMOD event path and creates one event instance on first use, which
 * every later Play and Stop reuses. Play skips an empty path, starts the instance only when it is
 * not already starting or playing, and Stop halts it at once.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

namespace NC.Music
{
    [System.Serializable]
    public class SoundEvent
    {
        [SerializeField]
        private string _name;
        public string name
        {
            get { return _name; }
        }

        [SerializeField, EventRef]
        private string _sound_ref;
        private EventInstance _sound_instance;

        /// <summary>
        /// Play current _sound
        /// </summary>
        public void Play()
        {
            if (string.IsNullOrEmpty(_sound_ref)) return;

            //Get instance only once
            if (!_sound_instance.isValid())
            {
                try
                {
                    _sound_instance = RuntimeManager.CreateInstance(this._sound_ref);
                }
                catch (EventNotFoundException)
                {
                    // After a failed creation the instance stays invalid, so the next Play tries
                    // to create it again.
                    Debug.LogError("FMOD could not find requested SFX: " + this._name);
                    return;
                }
            }

            // A sound that is still starting or playing is left alone, so repeated calls do not
            // restart it.
            PLAYBACK_STATE playback;
            _sound_instance.getPlaybackState(out playback);

            //Play sound if valid
            if (playback != PLAYBACK_STATE.STARTING && playback != PLAYBACK_STATE.PLAYING)
            {
                _sound_instance.start();
            }
        }

        /// <summary>
        /// Stops sfx.
        /// </summary>
        public void Stop()
        {
            _sound_instance.stop(STOP_MODE.IMMEDIATE);
        }
    }
}
