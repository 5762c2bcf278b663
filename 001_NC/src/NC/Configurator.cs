/*
 * Keeps one scene-wide Configurator that exposes the GameProperties asset through a static
 * accessor. It also offers readiness checks that log when the instance or its properties are
 * missing. Awake registers the first instance, so other code should read instance only after that
 * Awake has run.
 */
using UnityEngine;

namespace NC
{
    public class Configurator : MonoBehaviour
    {

        // Singleton instance
        static private Configurator _instance;
        static public Configurator instance
        {
            get {
                return _instance;
            }
            private set
            {
                _instance = value;
            }
        }

        public GameProperties game_props;

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            else
            {
                // Destroy(this) removes only this duplicate component. Its GameObject stays, and
                // the first registered instance keeps serving.
                Destroy(this);
            }
        }
        
        static public bool is_ready
        {
            get {
                if (instance != null && instance.game_props != null)
                {
                    return true;
                }

                // The error is logged every time the check fails, so polling this during setup
                // repeats the message.
                Debug.LogError("Configurator does not have an instance or does not have game props.");
                return false;
            }
        }

        static public bool is_sound_props_ready
        {
            get {
                // This builds on is_ready, so with no instance two errors are logged: is_ready's
                // and then this one.
                if (is_ready && instance.game_props.sound_props != null)
                {
                    return true;
                }

                Debug.LogError("Configurator is not ready or does not have sound props.");
                return false;
            }
        }
    }
}
