/*
 * Serializable data shared across saves: passidex progress, game config and completed
 * investigation ids.
 */
using NC.Passengers;
using System.Collections.Generic;

namespace NC.Save
{    
    [System.Serializable]
    public class CommonData
    {
        public PassidexSave passidex;
        public GameConfig config;

        public List<string> completed_investigation = new List<string>();
    }
}
