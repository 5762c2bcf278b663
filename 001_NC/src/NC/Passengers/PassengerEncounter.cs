/*
 * Serializable data for one passenger encounter: pickup, dropoff and extra destinations, the
 * dialog container, the tip, the music track, and flags for killer clues, climax, the airport and
 * matrix exclusion. A small content record tracks which dialog parts exist.
 */
using NC.Investigation;
using System.Collections.Generic;

namespace NC.Passengers
{
    [System.Serializable]
    public class PassengerEncounterDialogContent
    {
        public bool has_appear = false;
        public bool has_passenger_call = false;
        public bool has_travel = false;

        /// <summary>
        /// Dialog content counts as ready only when it has an appearance, a passenger call and a
        /// travel part.
        /// </summary>
        public bool is_content_ready
        {
            get
            {
                return has_appear && has_passenger_call && has_travel;
            }
        }
    }

    [System.Serializable]
    public class PassengerEncounter
    {
        public enum eLocationType
        {
            pickup,
            dropoff,
            additional
        }

        public PassengerLocationData pickup_location = new PassengerLocationData(eLocationType.pickup);
        public PassengerLocationData dropoff_location = new PassengerLocationData(eLocationType.dropoff);

        public PassengerEncounterDialogContent dialog_content;

        /// <summary>
        /// Tip as a percentage of the travel cost, limited to 0 to 100 in the inspector.
        /// </summary>
        [UnityEngine.Range(0, 100), UnityEngine.Tooltip("Percentage of the travel cost.")]
        public short tip_percentage;

        public float timeline_block;

        public Dialogs.DialogObjectScript dialog_container;
        
        public EKillerName has_clues_for_killer;
        public EKillerName appears_only_for_killer;

        public bool is_climax;
        
        public bool is_going_airport;
        
        public bool is_excluded_from_matrix;

        [FMODUnity.EventRef]
        public string encounter_track;

        public List<PassengerLocationData> additional_destinations;

        /// <summary>
        /// Runtime-only list that is not saved with the asset and starts empty for each instance.
        /// </summary>
        [System.NonSerialized]
        public List<PassengerLocationData> used_destinations = new List<PassengerLocationData>();

        public bool isValid { get { return true; } }

        /// <summary>
        /// Treats killer names as bit flags and requires every bit of the argument to be set.
        /// Example: with clues for A and B, asking for A is true, but asking for A with C is false.
        /// A zero argument always matches.
        /// </summary>
        public bool HasCluesForKiller(EKillerName killer)
        {
            return (has_clues_for_killer & killer) == killer;
        }        
        
        /// <summary>
        /// Uses the dialog container's asset name, so a container must be assigned.
        /// </summary>
        public string id { get { return dialog_container.name; } }
    }

}
