// Stand-in for the FMOD audio engine (a device): FMOD, FMOD.Studio, FMODUnity; event instances and VCAs keep their state (playing, parameters, volume) and play nothing.
using System;
using System.Collections.Generic;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE, ERR_INVALID_PARAM, ERR_EVENT_NOTFOUND }
}

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    /// <summary>State held behind an event handle.</summary>
    public class EventState
    {
        public readonly string path;
        public PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        public readonly List<string> parameter_names = new List<string>();
        public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        public EventState(string path) { this.path = path; }

        public string Parameter(string name)
        {
            if (!parameters.ContainsKey(name)) { parameters[name] = 0f; parameter_names.Add(name); }
            return name;
        }
    }

    public struct EventInstance
    {
        EventState _state;
        public EventInstance(EventState state) { _state = state; }

        public string path { get { return _state == null ? null : _state.path; } }
        public bool isValid() { return _state != null; }

        public RESULT start()
        {
            if (_state == null) return RESULT.ERR_INVALID_HANDLE;
            // The state jumps straight to PLAYING and stays there until stop is called, unlike
            // FMOD, which passes through STARTING and stops a non-looping event by itself when its
            // sound ends.
            _state.state = PLAYBACK_STATE.PLAYING;
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            if (_state == null) return RESULT.ERR_INVALID_HANDLE;
            // The mode is ignored and the state becomes STOPPED at once, unlike FMOD, where
            // ALLOWFADEOUT passes through STOPPING while the fade-out plays.
            _state.state = PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        /// <summary>Nothing is held natively, so there is nothing to free; the state stays as it is.</summary>
        public RESULT release() { return _state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = _state == null ? PLAYBACK_STATE.STOPPED : _state.state;
            return _state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        /// <summary>No banks describe the events, so an event is taken to have at least one parameter; others appear when named.</summary>
        public RESULT getParameterCount(out int count)
        {
            count = _state == null ? 0 : Math.Max(1, _state.parameter_names.Count);
            return _state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT getParameterByIndex(int index, out ParameterInstance instance)
        {
            instance = default(ParameterInstance);
            if (_state == null) return RESULT.ERR_INVALID_HANDLE;
            int count;
            getParameterCount(out count);
            if (index < 0 || index >= count) return RESULT.ERR_INVALID_PARAM;
            while (_state.parameter_names.Count <= index) _state.Parameter("#" + _state.parameter_names.Count);
            instance = new ParameterInstance(_state, _state.parameter_names[index]);
            return RESULT.OK;
        }

        public RESULT getParameter(string name, out ParameterInstance instance)
        {
            instance = default(ParameterInstance);
            if (_state == null || string.IsNullOrEmpty(name)) return RESULT.ERR_INVALID_PARAM;
            instance = new ParameterInstance(_state, _state.Parameter(name));
            return RESULT.OK;
        }
    }

    public struct ParameterInstance
    {
        EventState _state;
        string _name;
        public ParameterInstance(EventState state, string name) { _state = state; _name = name; }

        public bool isValid() { return _state != null; }

        public RESULT setValue(float value)
        {
            if (_state == null) return RESULT.ERR_INVALID_HANDLE;
            _state.parameters[_name] = value;
            return RESULT.OK;
        }

        public RESULT getValue(out float value)
        {
            value = _state == null ? 0f : _state.parameters[_name];
            return _state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }

    public class VCAState { public float volume = 1f; }

    public struct VCA
    {
        VCAState _state;
        public VCA(VCAState state) { _state = state; }

        public bool isValid() { return _state != null; }

        public RESULT setVolume(float volume)
        {
            if (_state == null) return RESULT.ERR_INVALID_HANDLE;
            _state.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume, out float finalvolume)
        {
            volume = finalvolume = _state == null ? 0f : _state.volume;
            return _state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }
}

namespace FMODUnity
{
    using FMOD.Studio;

    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute { }

    public class EventNotFoundException : Exception
    {
        public EventNotFoundException(string path) : base("FMOD event not found: " + path) { }
    }

    public class VCANotFoundException : Exception
    {
        public VCANotFoundException(string path) : base("FMOD VCA not found: " + path) { }
    }

    public static class RuntimeManager
    {
        static readonly Dictionary<string, VCAState> _vcas = new Dictionary<string, VCAState>();

        static RuntimeManager() { UnityEngine.EngineLoop.OnReset += () => _vcas.Clear(); }

        /// <summary>Every event path exists (no banks to look it up in); an empty one does not.</summary>
        public static EventInstance CreateInstance(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new EventNotFoundException(path);
            return new EventInstance(new EventState(path));
        }

        public static VCA GetVCA(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new VCANotFoundException(path);
            VCAState state;
            if (!_vcas.TryGetValue(path, out state)) _vcas[path] = state = new VCAState();
            return new VCA(state);
        }
    }
}
