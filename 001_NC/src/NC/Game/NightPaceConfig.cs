/*
 * Holds which roaming features are enabled, plus a night count and an encounter count, as
 * serializable data; the constructor turns on all five feature flags and leaves both counts at
 * zero.
 */
namespace NC.Game
{
    using UnityEngine;

    [System.Serializable]
    public class NightPaceConfig
    {
        public bool gas_stations;
        public bool pois;
        public bool passengers;
        public bool newspaper;
        public bool radio;

        public int night_count;
        public int encounter_count;

        public NightPaceConfig()
        {
            gas_stations = true;
            pois = true;
            passengers = true;
            newspaper = true;
            radio = true;
        }
    }
}
