/*
 * Keeps a pausable game clock as one scene-wide instance: Update adds delta_time to game_time each
 * frame, and SetPause makes delta_time 0 so the clock holds.
 */
using UnityEngine;

namespace ELLEDEX.Utils
{
    /// <summary>
    /// The game's clock: game_time advances by delta_time each frame; while paused delta_time is 0
    /// and game_time stands still.
    /// </summary>
    public class TimeManager : MonoBehaviour
    {
        public static TimeManager instance { get; private set; }

        public float game_time { get; private set; }
        public bool is_paused { get; private set; }
        public float delta_time { get { return is_paused ? 0f : Time.deltaTime; } }

        private void Awake()
        {
            if (instance != null && instance != this)
            {
                // A duplicate removes only this component, not its GameObject, so instance keeps
                // the first one.
                Destroy(this);
            }
            else
            {
                instance = this;
            }
        }

        private void Update()
        {
            game_time += delta_time;
        }

        public void SetPause(bool pause)
        {
            is_paused = pause;
        }

        private void OnDestroy()
        {
            // Only the registered instance clears it, so destroying a duplicate leaves the first
            // registered.
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
