/*
 * Stores one passenger's authored data as a Unity asset: identity, demographics, night and time
 * windows, flow flags, killer relation, intro dialogs, encounters and references to external art
 * and audio. The two methods only read this data. ToString tags the display name with the id, and
 * GetEncounterByDialog searches encounters linearly for the one tied to a given dialog.
 */
using System.Collections.Generic;

using UnityEngine;

using ELLEDEX.Utils;

using NC.Dialogs;
using NC.Investigation;

namespace NC.Passengers {
	[System.Serializable()]
	public class PassengerObjectScript: ScriptableObject {
		// DATA FIELDS

		public bool driver = false;

		public short id;
		public string fullname;
		public string display_name;

		/// <summary>
		/// Range only limits the Inspector slider; code can still assign any short value.
		/// </summary>
		[Range(0, 110)]
		public short age;
		public ePassengerGender gender;
		public ePassengerEthnicity ethnicity;
		public ePassengerTone tone;
		public ePassengerCallType call_type;

		public List<int> reveal_ids;

		public Range nights_range;
		public IntRange time_range;

		public bool exclude_from_flow_matrix;
		public bool recurrent;
		public bool stories;
		public bool has_storyline;

		public bool is_forced_passenger;
		public bool[] days_with_intel;

		public EKillerName related_to_killers;

		public PassengerObjectScript required_passenger;

		public List<DialogObjectScript> intros;
		public List<PassengerEncounter> encounters;

		// External resources
		public string asset_path;
		public string[] skeletons;
		public Sprite[] thumbnails;
		[FMODUnity.EventRef]
		public string passenger_track;

		// INTERNALS
		public bool is_multiple;
		public short multiple_id;

		// FUNCTIONS
		public override string ToString() {
			// For example, id 7 with display_name "Driver" gives "[7] Driver".
			return "[" + this.id + "] " + this.display_name;
		}

		/// <summary>
		/// Returns the first encounter whose dialog_container compares equal to dialog, or null if
		/// none does; a null encounters list throws in the foreach.
		/// </summary>
		public PassengerEncounter GetEncounterByDialog(DialogObjectScript dialog) {
			foreach(PassengerEncounter encounter in this.encounters) {
				if(encounter.dialog_container == dialog) return encounter;
			}
			return null;
		}


	} // public class PassengerObjectScript : ScriptableObject	

} // namespace NC.Passengers
