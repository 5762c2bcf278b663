/*
 * A ScriptableObject asset listing pace settings per night, looked up by night count and encounter
 * count together.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NC.Game 
{
    [CreateAssetMenu(fileName = "Pace_Configuration", menuName = "Night Call/Game/Pace Configuration")]
    public class GamePaceConfiguration : ScriptableObject
    {
        public List<NightPaceConfig> pace_configs;

        public NightPaceConfig GetPaceConfig(int night_count, int encounter_count)
        {
            // A null or empty list returns null, but a non-empty list with no match returns a new
            // NightPaceConfig, so callers see two different outcomes for a miss.
            if (pace_configs == null || pace_configs.Count == 0)
                return null;

            NightPaceConfig default_config_found = null;

            for (int i = 0; i < pace_configs.Count; i++)
            {
                var conf = pace_configs[i];
                if (conf != null)
                {
                    // Null entries are skipped and the first entry matching both counts wins when
                    // duplicates exist.
                    if (conf.night_count == night_count && conf.encounter_count == encounter_count)
                        return pace_configs[i];
                }
            }

            if (default_config_found != null)
                return default_config_found;
            return new NightPaceConfig();
        }
    }
}
