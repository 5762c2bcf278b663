/*
 * Singleton that plays cutscenes one at a time from a queue of requests. PlayCutscene and its
 * variants only enqueue a CutsceneDef. Each frame, Update reveals the right renderer once the
 * current cutscene turns ready, stops the current one when a request waits or a non-looping video
 * has reached its loop point, and dequeues the next when nothing is current. The shared
 * VideoPlayer and its RawImage renderer are created by UnityCutscenePlayer on first use and stored
 * here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using FMODUnity;
using NC.Music;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using static NC.Cutscenes.CutsceneHolderScript;

namespace NC.Cutscenes
{ 
    public class CutscenePlayer : MonoBehaviour
    {
        [SerializeField] public string _switch_quad_prefab_path = "Assets/Prefabs/UI/Cutscenes/SwitchQuad.prefab";

        [SerializeField] public GameObject _video_player_prefab;
        [SerializeField] public GameObject _raw_image_prefab;
        [SerializeField] string _raw_image_prefab_path = "Assets/Prefabs/UI/Cutscenes/RawImage.prefab";

        /// <summary>
        /// Null until the first video cutscene starts, then reused by every later one.
        /// UnityCutscenePlayer treats its existence as meaning video.
        /// </summary>
        public VideoPlayer _video_player;
        [SerializeField] private string _video_player_prefab_path = "Assets/Prefabs/UI/Cutscenes/VideoPlayer.prefab";

        [SerializeField] private Image _static_renderer;
        [SerializeField] private CutsceneHolderScript _cutscene_holder;

        /// <summary>
        /// Pending requests in arrival order, built in Awake or in Start if still null.
        /// </summary>
        private Queue<CutsceneDef> _cutscene_queue;  

        private Camera _main_camera;
        private GameObject _camera_quad;

        /// <summary>
        /// Null between cutscenes, and Update starts the next queued request only while it is null.
        /// </summary>
        private CutsceneDef _current_cutscene;
        private Vector3 _video_scale;

        /// <summary>
        /// Only true after Update has promoted a ready cutscene to playing, so it stays false while
        /// a video is still preparing.
        /// </summary>
        public bool is_playing { get { return _current_cutscene != null && _current_cutscene._platform_cutscene_player.state == PlatformCutsceneDef.eState.playing; } }
        public CutsceneDef current_cutscene { get { return _current_cutscene; } }

        [SerializeField] private GameObject _media_renderer;

        [SerializeField]
        public GameObject media_renderer
        {
            get
            {
                return _media_renderer;
            }
        }

        private static CutscenePlayer _instance;
        public static CutscenePlayer instance
        {
            get
            {
                return _instance;
            }
            private set
            {
                _instance = value;
            }
        }

        void Awake()
        {
            // The first instance to wake becomes the singleton. A later one removes only this
            // component, not its GameObject, and returns before building a queue.
            if (instance == null)
            {
                instance = this;
            }
            else if (instance != this)
            {
                Debug.LogWarning("Cutscene Player clone has been found, destroying this instance.");
                Destroy(this);
                return;
            }

            _cutscene_queue = new Queue<CutsceneDef>();
        }

        private void OnEnable()
        {
        }

        // Start is called before the first frame update
        void Start()
        {
            if (_cutscene_queue == null) _cutscene_queue = new Queue<CutsceneDef>();
            _video_scale = new Vector3(1, 1, 1);
        }

        public void SetMediaRenderer(GameObject media_render)
        {
            _media_renderer = media_render;
        }

        private void Update()
        {
            if (_current_cutscene != null)
            {
                // Runs once per cutscene because the state moves to playing below. A video hides
                // the still image and shows the video renderer at _video_scale, and a still image
                // does the reverse.
                if (_current_cutscene._platform_cutscene_player.state == PlatformCutsceneDef.eState.ready)
                {
                    if (_static_renderer != null)
                        _static_renderer.transform.localScale = _current_cutscene.is_video ? Vector3.zero : Vector3.one;

                    if(_current_cutscene._platform_cutscene_player.GetIsMediaRendererObject() != null)
                        _current_cutscene._platform_cutscene_player.GetIsMediaRendererObject().transform.localScale = (!_current_cutscene.is_video ? Vector3.zero : _video_scale);

                    _current_cutscene._platform_cutscene_player.SetState(PlatformCutsceneDef.eState.playing);
                }
            }
            else
            {
                if (_static_renderer != null)
                    _static_renderer.transform.localScale = Vector3.zero;

                if (_media_renderer != null)
                    _media_renderer.transform.localScale = Vector3.zero;
            }

            // Set for a non-looping video that is still preparing or playing, so a waiting request
            // does not cut that video short below.
            bool _waiting_for_end = false;

            if (_current_cutscene != null && _current_cutscene.is_video)
            {
                if (_current_cutscene._platform_cutscene_player.state == PlatformCutsceneDef.eState.playing
                    || _current_cutscene._platform_cutscene_player.state == PlatformCutsceneDef.eState.preparing)
                {
                    if (!_current_cutscene._platform_cutscene_player.cutscene.loop)
                    {
                        _waiting_for_end = true;

                        // The loop-point handler raises can_be_stopped. Reading and clearing it
                        // here makes the stop below fire once per raise.
                        bool _can_be_stopped = _current_cutscene._platform_cutscene_player.can_be_stopped;
                        _current_cutscene._platform_cutscene_player.SetCanBeStopped(false);

                        if(_can_be_stopped)
                        {
                            // In this branch loop is false, so the first test always holds and
                            // reaching the loop point is enough to stop.
                            if (!_current_cutscene._platform_cutscene_player.cutscene.loop || _cutscene_queue.Count != 0 || _current_cutscene.auto_stop)
                            {
                                Debug.Log("[cutscene stop]");
                                StopCutscene();
                            }
                        }
                    }
                }
            }

            // Still images, looping videos and finished videos give way to any waiting request at
            // once. For example, with a still image current and one request queued, this stops the
            // image and PlayNextScene below starts the request in the same frame.
            if (!_waiting_for_end && _cutscene_queue.Count != 0)
            {
                StopCutscene();
            }

            if (_current_cutscene == null)
            {
                PlayNextScene();
            }
        }

        /// <summary>
        /// Drops the current cutscene and, with stop_all, every pending request. The state is
        /// marked stopped, and the script's event_ref music stopped, only when the player's Stop
        /// reports that a VideoPlayer exists. Every call, even with nothing to stop, ends by
        /// unloading unused assets and forcing a garbage collection.
        /// </summary>
        public void StopCutscene(bool stop_all = false)
        {
            if (_current_cutscene != null) 
            {
                if (_current_cutscene._platform_cutscene_player.Stop())
                {
                    _current_cutscene._platform_cutscene_player.SetState(PlatformCutsceneDef.eState.stopped);
                    if (!String.IsNullOrEmpty(_current_cutscene._platform_cutscene_player.cutscene.event_ref)
                        && MusicManager.instance != null)
                    {
                        MusicManager.instance.StopEventRef(_current_cutscene._platform_cutscene_player.cutscene.event_ref, _current_cutscene._platform_cutscene_player.cutscene.music_stop_mode);
                    }
                }
                Debug.Log("[cutscene stop: " + _current_cutscene._platform_cutscene_player.cutscene.name + "]");
                _current_cutscene = null;
            }

            if(stop_all)
            {
                _cutscene_queue.Clear();
                Debug.Log("[cutscene stop: clearing all remaining cutscenes.]");
            }

            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }

        /// <summary>
        /// StartCutscene leaves the state at preparing for a video or at ready for a still image,
        /// and Update reacts to ready on a later frame.
        /// </summary>
        void PlayNextScene()
        {
            if (_cutscene_queue.Count != 0)
            {
                _current_cutscene = _cutscene_queue.Dequeue();
                _current_cutscene.StartCutscene();
                Debug.Log("[cutscene next scene play: " + _current_cutscene._platform_cutscene_player.cutscene.name + "]");
            }
        }

        public void ConfigureStaticRenderer(Sprite cutscene_image, Vector3 cutscene_scale)
        {
            _static_renderer.sprite = cutscene_image;
            _static_renderer.transform.localScale = cutscene_scale;
        }

        /// <summary>
        /// Queues a random entry from the holder's list for the filter and returns it. Returns null
        /// when there is no holder or no eligible entry.
        /// </summary>
        public CutsceneScript PlayRandomCutscene(CutsceneFilter filter, PlatformCutsceneDef.PlatformEventHandler video_callback = null, bool auto_stop = false)
        {
            if (_cutscene_holder != null)
            {
                CutsceneScript script = _cutscene_holder.GetRandomCutscene(filter);
                if (script != null)
                {
                    PlayCutscene(script, video_callback, auto_stop);
                    return script;
                }
                else
                {
                    Debug.LogError("Unable to find random custcene for filter [" +  filter.ToString() + "]");
                }
            }
            return null;
        }

        /// <summary>
        /// Looks the name up in the in-game list only, ignoring case. A miss reaches the overload
        /// below as null and is logged there.
        /// </summary>
        public void PlayCutscene(string cutscene_name, PlatformCutsceneDef.PlatformEventHandler video_callback = null, bool auto_stop = false, string specific_music_ref = null)
        {
            CutsceneScript cutscene = _cutscene_holder.GetCutscene(cutscene_name, CutsceneHolderScript.CutsceneFilter.in_game);
            PlayCutscene(cutscene, video_callback,  auto_stop, specific_music_ref);
        }

        public void PlayCutscene(CutsceneScript cutscene, PlatformCutsceneDef.PlatformEventHandler video_callback = null, bool auto_stop = false, string specific_music_ref = null)
        {
            if (cutscene != null)
            {  
                // Only a looping cutscene that is already current is skipped. The same non-looping
                // one, or a script already waiting in the queue, is queued again.
                if (_current_cutscene != null && _current_cutscene._platform_cutscene_player.cutscene == cutscene && _current_cutscene._platform_cutscene_player.cutscene.loop)
                {
                    Debug.Log("[CutscenePlayer: same cutscene as the one playing (" + cutscene.name + "). Skipped.]");
                    return;
                }

                // Nothing plays here; Update picks the request up on a later frame.
                _cutscene_queue.Enqueue(new CutsceneDef(cutscene, video_callback, auto_stop, specific_music_ref));
                Debug.Log("[CutscenePlayer:" + cutscene.name + " Playing .]");
            }
            else
            {
                Debug.LogError("Can't play null cutscenes.");
            }
        }

        /// <summary>
        /// Only looping cutscenes get the five-second timer, since non-looping videos end through
        /// their loop point in Update.
        /// </summary>
        public void StartAutoStop(CutsceneScript cutscene)
        {
            if (cutscene != null && cutscene.loop)
            {
                StartCoroutine(WaitAndStopCutscene(cutscene));
            }
        }

        /// <summary>
        /// Stops the given cutscene after 5 seconds, unless another cutscene has taken over.
        /// </summary>
        IEnumerator WaitAndStopCutscene(CutsceneScript cutscene)
        {
            yield return new WaitForSeconds(5f);
            if(is_playing && _current_cutscene._platform_cutscene_player.cutscene == cutscene)
            {
                StopCutscene();
            }
        }
    }
}
