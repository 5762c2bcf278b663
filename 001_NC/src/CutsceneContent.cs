/*
 * Pairs a video clip with a list of FMOD event paths and plays those events alongside it. Play
 * lazily builds a list of event instances that mirrors the path list index for index. It creates
 * an instance only where a path is set and the slot has no valid one, then starts every valid
 * slot. Stop halts each valid instance immediately, and instances persist between calls, so a
 * later Play restarts the same ones.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.Video;

[System.Serializable]
public class CutsceneContent
{
    [SerializeField] private VideoClip _clip;
    [SerializeField, EventRef] private List<string> _snapshot_ref;

    List<FMOD.Studio.EventInstance> _snapshot_instance;

    public string name { get { return _clip.name; } }
    public VideoClip clip { get { return _clip; } }

    public void Play()
    {
        if (_snapshot_instance == null)
        {
            _snapshot_instance = new List<FMOD.Studio.EventInstance>();
        }

        for (int ii = 0; ii < _snapshot_ref.Count; ++ii)
        {
            if (ii >= _snapshot_instance.Count)
            {
                // The placeholder keeps indices aligned with the paths and stays invalid unless a
                // path is set below.
                _snapshot_instance.Add(new FMOD.Studio.EventInstance());
            }
            if (!string.IsNullOrEmpty(_snapshot_ref[ii]))
            {
                // Missing or invalid instances are created in place, so each index lines up
                // with its ref.
                if (!_snapshot_instance[ii].isValid())
                {
                    _snapshot_instance[ii] = FMODUnity.RuntimeManager.CreateInstance(_snapshot_ref[ii]);
                }
            }
            // An empty ref keeps an invalid placeholder, which is skipped here.
            if (_snapshot_instance[ii].isValid())
            {
                _snapshot_instance[ii].start();
            }
        }
    }

    public void Stop()
    {
        for (int ii = 0; ii < _snapshot_instance.Count; ++ii)
        {
            if (_snapshot_instance[ii].isValid())
            {
                _snapshot_instance[ii].stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            }
        }
    }
}
