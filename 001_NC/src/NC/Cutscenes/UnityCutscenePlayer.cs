/*
 * Plays one cutscene through the single VideoPlayer and RawImage renderer kept on
 * CutscenePlayer.instance. For a video, StartCutscene marks it preparing, creates the shared
 * player and renderer on first use, loads the clip, hooks the player's prepare and loop-point
 * events to this object's callbacks and starts it. Prepare completion marks it ready, and a loop
 * point lets CutscenePlayer stop whichever cutscene is current. A still image is marked ready at
 * once and shown through the static renderer. Music uses the specific ref if set, otherwise the
 * script's event_ref, both on start and on stop.
 */
using System.Runtime.ConstrainedExecution;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using NC.Music;

namespace NC.Cutscenes
{
    public class UnityCutscenePlayer : PlatformCutsceneDef
    {
        private CutsceneDef _current_cutscene;

        public CutsceneScript cutscene { get; set; }
        public VideoPlayer video_player { get; set; }

        /// <summary>
        /// True once the shared VideoPlayer exists, for any cutscene, so still images count as
        /// video after the first video has run.
        /// </summary>
        public override bool is_video { get { return CutscenePlayer.instance._video_player != null; } }
        public override bool is_loop { get { return cutscene.loop  || !is_video; } }
        public override bool auto_stop { get; set; }
        public override GameObject GetIsMediaRendererObject()
        {
            if (CutscenePlayer.instance._video_player)
                return CutscenePlayer.instance.media_renderer.gameObject;
            return null;
        }

        /// <summary>
        /// Marks ready after starting playback. CutscenePlayer.Update then shows the renderer and
        /// moves the state to playing.
        /// </summary>
        private void OnUnityPrepareComplete(GameObject source)
        {
            CutscenePlayer.instance._video_player.Play();
            SetState(eState.ready);
        }

        private void OnUnityLoopPointReached(GameObject source)
        {
            // Flags whichever cutscene is current on the player, not necessarily this one.
            if(CutscenePlayer.instance.current_cutscene != null) CutscenePlayer.instance.current_cutscene._platform_cutscene_player.SetCanBeStopped(true);
        }

        /// <summary>
        /// Adapts the VideoPlayer event, which passes a VideoPlayer, to the GameObject-based
        /// delegate.
        /// </summary>
        private void OnPrepareComplete(VideoPlayer source)
        {
            prepareCompleted(source.gameObject);
        }

        private void OnLoopPointReached(VideoPlayer source)
        {
            loopPointReached(source.gameObject);
        }

        public override void ConfigureVideoPlayer(CutsceneDef current_cutscene)
        {
            CutscenePlayer.instance._video_player.clip = cutscene.media;
            CutscenePlayer.instance._video_player.isLooping = cutscene.loop;

            _current_cutscene = current_cutscene;
            
            // These handlers are added before the VideoPlayer events are hooked, so the adapters
            // find them set when the events fire.
            this.prepareCompleted += OnUnityPrepareComplete;
            this.loopPointReached += OnUnityLoopPointReached;

            CutscenePlayer.instance._video_player.prepareCompleted += OnPrepareComplete;
            CutscenePlayer.instance._video_player.loopPointReached += OnLoopPointReached;

            // Preparation finishes asynchronously and is reported through prepareCompleted.
            CutscenePlayer.instance._video_player.Prepare();
        }
        
        public override bool Stop()
        {
            // Reports success whenever the shared VideoPlayer exists, which includes still-image
            // cutscenes after a video has been created. over_event fires only in that case.
            bool stopped = CutscenePlayer.instance._video_player != null;
            if (stopped)
            {
                if (this.over_event != null)
                {
                    this.over_event(CutscenePlayer.instance._video_player.gameObject);
                }

                CutscenePlayer.instance._video_player.Stop();
                
                // Clears the target texture's color and depth to black, so the last frame does not
                // flash when the next video starts.
                RenderTexture.active = CutscenePlayer.instance._video_player.targetTexture;
                GL.Clear(true, true, Color.black);
                RenderTexture.active = null;
                
                CutscenePlayer.instance._video_player.frame = 0;
                CutscenePlayer.instance._video_player.targetTexture.DiscardContents();
            }

            // Music starts with a still image as with a video, so it is stopped for both.
            if (MusicManager.instance != null)
            {
                // The override is stopped immediately; only the script's event_ref uses its
                // configured stop mode.
                if(!string.IsNullOrEmpty(this.specific_music_ref))
                {
                    MusicManager.instance.StopEventRef(this.specific_music_ref, FMOD.Studio.STOP_MODE.IMMEDIATE);
                }
                else if(!string.IsNullOrEmpty(this.cutscene.event_ref))
                {
                    MusicManager.instance.StopEventRef(this.cutscene.event_ref, cutscene.music_stop_mode);
                }
            }

            return stopped;
        }

        public virtual void StartCutscene()
        {
            if (cutscene.media != null)
            {
                SetState(eState.preparing);
                SetPlayer(CutscenePlayer.instance.media_renderer);

                ConfigureVideoPlayer(_current_cutscene);

                CutscenePlayer.instance._video_player.Play();
            }
            else
            {
                // A still image needs no preparation, so it is ready at once and Update shows it
                // on its next pass.
                SetState(eState.ready);
                CutscenePlayer.instance.ConfigureStaticRenderer(cutscene.media_static, Vector3.one);
            }

            // Music plays with a still image as with a video.
            if (MusicManager.instance != null)
            {
                if(!string.IsNullOrEmpty(this.specific_music_ref))
                {
                    MusicManager.instance.PlayEventRef(this.specific_music_ref);
                }
                else if(!string.IsNullOrEmpty(this.cutscene.event_ref))
                {
                    MusicManager.instance.PlayEventRef(this.cutscene.event_ref);
                }
            }
        }

        public override void SetPlayer(GameObject player)
        {
            if (CutscenePlayer.instance._video_player == null)
            {
                // Created only once: both prefabs are instantiated under the scene root and then
                // reparented under CutscenePlayer.
                GameObject _video_player = GameObject.Instantiate(CutscenePlayer.instance._video_player_prefab, CutscenePlayer.instance.transform.root, false);
                CutscenePlayer.instance._video_player = _video_player.GetComponent<VideoPlayer>();
                CutscenePlayer.instance._video_player.transform.SetParent(CutscenePlayer.instance.transform);

                CutscenePlayer.instance.SetMediaRenderer(GameObject.Instantiate(CutscenePlayer.instance._raw_image_prefab, CutscenePlayer.instance.transform.root, false));
                CutscenePlayer.instance.media_renderer.transform.SetParent(CutscenePlayer.instance.transform, true);

                // The RawImage prefab must carry a RenderTexture, since its texture is cast to one
                // here.
                RenderTexture rt = (RenderTexture)CutscenePlayer.instance.media_renderer.GetComponent<RawImage>().texture;
                rt.DiscardContents();
                RectTransform rt_transform = CutscenePlayer.instance.media_renderer.GetComponent<RectTransform>();

                rt_transform.anchoredPosition3D = new Vector3(0, 0, 1f);
                // Zero offsets make the rectangle match its anchors exactly.
                rt_transform.offsetMin = new Vector2(0,0);
                rt_transform.offsetMax = new Vector2(0, 0);
            }
        }

        public override bool GetIsVideoPlayerAssigend()
        {
            return CutscenePlayer.instance._video_player != null;
        }
    }
}
