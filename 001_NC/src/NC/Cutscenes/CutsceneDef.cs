/*
 * Bundles one queued cutscene request. The constructor copies the script, end callback, auto-stop
 * flag and music override into its own UnityCutscenePlayer, and StartCutscene hands playback to
 * that player.
 */
using UnityEngine;
using UnityEngine.Video;
using NC.Music;

namespace NC.Cutscenes
{
    public class CutsceneDef
    {
        [SerializeField] private RenderTexture _cutscene_rt;

        public UnityCutscenePlayer _platform_cutscene_player = new UnityCutscenePlayer();

        public CutsceneDef(CutsceneScript cutscene, PlatformCutsceneDef.PlatformEventHandler over_event, bool auto_stop, string specific_music_ref)
        {   
            _platform_cutscene_player.cutscene = cutscene;
            _platform_cutscene_player.over_event = over_event;
            _platform_cutscene_player.auto_stop = auto_stop;
            _platform_cutscene_player.specific_music_ref = specific_music_ref;
        }

        public virtual void StartCutscene()
        {
            _platform_cutscene_player.StartCutscene();
        }

        /// <summary>
        /// True whenever the script has no still image, which is a different test from the player's
        /// own is_video check on the shared VideoPlayer.
        /// </summary>
        public bool is_video { get { return _platform_cutscene_player.cutscene.media_static == null; } }
        public bool is_loop { get { return _platform_cutscene_player.cutscene.loop || !_platform_cutscene_player.is_video; } }
        public bool auto_stop { get { return _platform_cutscene_player.auto_stop; } }
    }
}
