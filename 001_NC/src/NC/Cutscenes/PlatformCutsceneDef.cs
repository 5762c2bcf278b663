/*
 * Base type holding a cutscene's playback state, a can-be-stopped flag and three GameObject
 * callbacks. Its virtual members return false, null or nothing by default, for UnityCutscenePlayer
 * to override. The state and the flag change only through their two setters.
 */
using UnityEngine;

namespace NC.Cutscenes
{
    public class PlatformCutsceneDef 
    {
        /// <summary>
        /// UnityCutscenePlayer sets preparing or ready, CutscenePlayer.Update moves ready to
        /// playing, and CutscenePlayer.StopCutscene sets stopped.
        /// </summary>
        public enum eState
        {
            preparing,
            ready, 
            playing,
            stopped,
        }

        public delegate void PlatformEventHandler(GameObject source);

        public bool can_be_stopped { get; private set; }
        public eState state { get; private set; }   

        public void SetCanBeStopped(bool can_be_stopped) {  this.can_be_stopped = can_be_stopped; }
        public void SetState(eState state) { this.state = state; }

        public PlatformEventHandler over_event { get; set; }
        public PlatformEventHandler prepareCompleted { get; set; }
        public PlatformEventHandler loopPointReached { get; set; }  

        public virtual bool is_video { get { return false; } }
        public virtual bool is_loop { get { return false; }  }
        public virtual bool auto_stop { get; set; }
        /// <summary>
        /// The result tells CutscenePlayer.StopCutscene whether to mark the cutscene stopped.
        /// </summary>
        public virtual bool Stop() { return false; }    

        public virtual void SetPlayer(GameObject player) { return; }
        public virtual bool GetIsVideoPlayerAssigend () { return false; }
        public virtual GameObject GetIsMediaRendererObject() { return null; }
        public virtual string specific_music_ref { get; set; }  

        public virtual void ConfigureVideoPlayer(CutsceneDef current_cutscene)
        {
            return;
        }
    }
}
