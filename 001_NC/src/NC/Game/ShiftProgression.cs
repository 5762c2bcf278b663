/*
 * A MonoBehaviour meant to track a shift's progress, exposing elapsed time, the shift ratio and
 * derived started and overtime flags. Awake registers the first instance as the static instance
 * and sets the start time to -1, which marks it as not started.
 */
using UnityEngine;
using ELLEDEX.Utils;


namespace NC.Game
{
    public class ShiftProgression : MonoBehaviour
    {
        // ==================================================== members ===============================

        private TimeManager _timemgr;

        private float _start_time;


        // ==================================================== accessors ===============================

        public float time_since_start { get; private set; }
        public float shift_ratio { get; private set; }
        /// <summary>
        /// Overtime begins only past a full shift: a ratio of exactly 1.0 is not overtime, 1.01 is.
        /// </summary>
        public bool is_overtime { get { return shift_ratio > 1.0f; } }
        /// <summary>
        /// -1 is the "not started" marker set in Awake.
        /// </summary>
        public bool is_started { get { return _start_time != -1f; } }


        // ==================================================== Unity ==================================

        [SerializeField]
        GameProperties _config;

        public static ShiftProgression instance { get; private set; }


        void Awake()
        {
            // A later instance leaves the registered one in place and is not destroyed here.
            instance = instance == null ? this : instance;
            _start_time = -1f;
        }


        public void StartShift() { }
        public void EndShift() { }


    }
}
