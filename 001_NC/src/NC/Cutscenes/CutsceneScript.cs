/*
 * Asset describing one cutscene: its lookup key, and flags for skipping, random selection,
 * teleport use and looping. It also holds a still image or video clip with path fields, and an
 * FMOD event with the mode used to stop it.
 */
using FMODUnity;
using FMOD.Studio;
using UnityEngine;
using UnityEngine.Video;

namespace NC.Cutscenes
{ 
    [CreateAssetMenu(fileName = "NewCutscene", menuName = "Night Call/Cutscene")]
    [ExecuteInEditMode]
    public class CutsceneScript : ScriptableObject
    {
        public string key;
        public bool can_be_skipped;
        public bool can_be_random;
        public bool used_in_teleport; 
        public bool loop;

        public Sprite media_static;
        public VideoClip media;
        public string media_path;
        public string media_streaming;

        [EventRef] public string event_ref;
        public FMOD.Studio.STOP_MODE music_stop_mode = STOP_MODE.IMMEDIATE;
    }
}
