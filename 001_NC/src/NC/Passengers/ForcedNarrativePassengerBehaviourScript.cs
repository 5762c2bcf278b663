/*
 * Asset that lists when a chosen passenger is forced into the story. Each entry ties an encounter
 * id to a night count and a passenger count, and says whether the passenger appears on the map.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NC.Passengers
{	
    [CreateAssetMenu(fileName = "ForcedNarrativePassengerBehaviourScript", menuName = "Night Call/Passengers/Forced Narrative Passenger Behaviour")]
    public class ForcedNarrativePassengerBehaviourScript : ScriptableObject
    {
        [System.Serializable]
        public class ForcedPassengerAppearance
        {
            public int encounter_id;
            public int night_count;
            public int passenger_count;

            public bool is_on_map;
        }

        public PassengerObjectScript passenger;
        public List<ForcedPassengerAppearance> appearance_config;
    }
}
