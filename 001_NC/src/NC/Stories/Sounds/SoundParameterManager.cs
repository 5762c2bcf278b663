/*
 * Ramps parameters on FMOD event instances from their current value to a target over a set
 * duration. SetParameter queues one ramp entry that records the event instance, the parameter
 * handle, the starting value and the start time. Each frame, Update advances every entry and
 * removes those that have reached their target. Start must run before SetParameter, because Start
 * creates the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NC.Stories.Sounds
{
    public class SoundParameterManager : MonoBehaviour
    {
        private List<SoundParameterContent> _spc; 

        private void Start()
        {
            _spc = new List<SoundParameterContent>();
        }

        private void Update()
        {
            // The list is walked backwards so that RemoveAt does not shift entries that have not
            // been updated yet this frame.
            for (int i = _spc.Count - 1; i >= 0; i--)
            {
                bool finished = _spc[i].Update();
                if (finished)
                {
                    _spc.RemoveAt(i);
                }
            }
        }

        public void SetParameter(FMOD.Studio.EventInstance music_instance, SoundProgression progression)
        {
            _spc.Add(new SoundParameterContent(music_instance, progression));
        }

        private class SoundParameterContent
        {
            private FMOD.Studio.EventInstance _music_instance;
            private FMOD.Studio.ParameterInstance _param_instance;

            private string _param;
            private float _duration;

            private float _initial_value;
            private float _target_value;

            private float _start_time;

            public SoundParameterContent(FMOD.Studio.EventInstance music_instance, SoundProgression progression)
            {
                _music_instance = music_instance;
                _param = progression.param;
                _target_value = progression.value;

                _duration = progression.duration;
                // A duration of zero or less falls back to 7 seconds, which also keeps the
                // division in Update from dividing by zero.
                _duration = _duration <= 0 ? 7f : _duration;

                _music_instance.getParameter(_param, out _param_instance);
                // The starting value is read once, here, so the ramp begins from whatever value
                // the parameter held when the entry was created.
                _param_instance.getValue(out _initial_value);
                _start_time = Time.time;
            }

            public bool Update()
            {
                // Example: initial 0, target 10, duration 7, elapsed 3.5 s gives percent 0.5 and a
                // value of 5.
                float percent = (Time.time - _start_time) / _duration;
                // Clamping to 1 makes the last value exactly the target, so the equality check
                // below reports the ramp as finished.
                percent = Mathf.Min(1, percent);

                float val = (_target_value - _initial_value) * percent + _initial_value;
                _param_instance.setValue(val);

                return percent == 1;
            }
        }
    }
}
