/*
 * Wraps a PassengerObjectScript asset with per-instance play state. Most properties forward
 * straight to the script, while a bool array kept parallel to the script's encounters list records
 * which encounter dialogs have been played. Instances are built either from a script or from a
 * short id looked up among the configured available passengers, and both paths go through Init,
 * which sizes that array to the encounter count. MarkDialogAsPlayed sets the flags, and
 * has_remaining_dialog, GetRandomDialog and GetNextDialog read them to pick unplayed encounter
 * dialogs.
 */
using NC.Dialogs;
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using ELLEDEX.Utils;
using NC.Investigation;
using System.Text.RegularExpressions;

namespace NC.Passengers
{
	[Serializable]
	public class PassengerObject
	{
		[SerializeField]
		private PassengerObjectScript _passenger_script;

		/// <summary>
		/// Index i is true once encounter i's dialog has been marked played; stays null if Init
		/// never stored a script.
		/// </summary>
		private bool[] _played_dialogs;

		public PassengerObjectScript passenger_script
		{
			get
			{
				return _passenger_script;
			}
		}

		public string name
		{
			get
			{
				return _passenger_script.name;
			}
		}

		public int age
		{
			get
			{
				return _passenger_script.age;
			}
		}

		public string display_name
		{
			get
			{
				return _passenger_script.display_name;
			}
		}

		public string fullname
		{
			get
			{
				return _passenger_script.fullname;
			}
		}

		public string[] skeletons
		{
			get
			{
				return _passenger_script.skeletons;
			}
		}

		public PassengerObjectScript required_passenger
		{
			get
			{
				return _passenger_script.required_passenger;
			}
		}

		public bool exclude_from_flow_matrix
		{
			get
			{
				return _passenger_script.exclude_from_flow_matrix;
			}
		}

		public ePassengerTone tone
		{
			get
			{
				return _passenger_script.tone;
			}
		}

		public ePassengerGender gender
		{
			get
			{
				return _passenger_script.gender;
			}
		}

		public IntRange time_range
		{
			get
			{
				return _passenger_script.time_range;
			}
		}

		public global::ELLEDEX.Utils.Range night_range
		{
			get
			{
				return _passenger_script.nights_range;
			}
		}

		public bool has_intros
		{
			get
			{
				return _passenger_script.intros.Count != 0;
			}
		}

		public bool has_storyline
		{
			get
			{
				return _passenger_script.has_storyline;
			}
		}

		public bool is_forced_passenger
		{
			get
			{
				return _passenger_script.is_forced_passenger;
			}
		}

		public bool[] days_with_intel
		{
			get
			{
				// A null or empty array on the script is replaced with seven false entries, so
				// callers always get an array. The script itself is changed, so every wrapper of
				// the same script shares that array.
				if (_passenger_script.days_with_intel == null || _passenger_script.days_with_intel.Length == 0)
				{
					_passenger_script.days_with_intel = new bool[7];
				}
				return _passenger_script.days_with_intel;
			}
		}

		public EKillerName related_to_killers
		{
			get
			{
				return _passenger_script.related_to_killers;
			}
		}

		public Sprite[] thumbnails
		{
			get
			{
				return _passenger_script.thumbnails;
			}
		}

		public string passenger_track
		{
			get
			{
				return _passenger_script.passenger_track;
			}
		}

		public List<PassengerEncounter> encounters
		{
			get
			{
				return _passenger_script.encounters;
			}
		}

		public List<DialogObjectScript> intros
		{
			get
			{
				return _passenger_script.intros;
			}
		}

		public bool is_valid
		{
			get
			{
				return _passenger_script != null;
			}
		}

		/// <summary>
		/// False when there are no encounters at all, since the loop then never finds an unplayed
		/// flag.
		/// </summary>
		public bool has_remaining_dialog
		{
			get
			{
				bool[] played_dialogs = _played_dialogs;
				foreach (bool flag in played_dialogs)
				{
					if (!flag)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool shown_on_map { get; private set; }

		public short id
		{
			get
			{
				// Gives -1 without a script, the same negative value the constructor and
				// ToPassengerObject reject.
				return (!(_passenger_script != null)) ? ((short)(-1)) : _passenger_script.id;
			}
		}

		/// <summary>
		/// A negative or unknown id only logs an error and leaves the script unset, so is_valid
		/// reports false and id returns -1.
		/// </summary>
		public PassengerObject(short passenger_id)
		{
			if (passenger_id < 0)
			{
				Debug.LogError("Invalid passenger ID");
			}
			else
			{
				PassengerObjectScript script = GetScript(passenger_id);
				if (script == null)
				{
					Debug.LogError("Unknow passenger for id [" + passenger_id + "]. Check passengers holder: either the object is missing or the passenger encounter was saved and the object was removed.");
				}
				else
				{
					Init(script);
				}
			}
		}

		public PassengerObject(PassengerObjectScript passenger_script)
		{
			Init(passenger_script);
		}

		private void Init(PassengerObjectScript passenger_script)
		{
			if (passenger_script != null)
			{
				_passenger_script = passenger_script;
				_played_dialogs = new bool[_passenger_script.encounters.Count];
				for (int i = 0; i < _played_dialogs.Length; i++)
				{
					_played_dialogs[i] = false;
				}
			}
			else
			{
				Debug.LogError("Passenger Script should not be null.");
			}
		}

		public static PassengerObjectScript GetScript(short id)
		{
			// Skips null entries and returns the first script with a matching id, or null when
			// none matches.
			return Configurator.instance.game_props.passengers.available_passengers.Where((PassengerObjectScript p) => p != null && p.id == id).FirstOrDefault();
		}

		public static List<PassengerObject> ToPassengerObjects(List<short> passengers_ids)
		{
			List<PassengerObjectScript> passengers = Configurator.instance.game_props.passengers.available_passengers;
			// Negative or unknown ids are dropped. Order is kept, and duplicates give separate
			// objects with their own played flags, so [3, -1, 3] with passenger 3 available yields
			// two objects.
			return (from p in passengers_ids
				where p >= 0 && passengers.Any((PassengerObjectScript x) => x.id == p)
				select new PassengerObject(p)).ToList();
		}

		public static PassengerObject ToPassengerObject(short passenger_id)
		{
			if (passenger_id < 0)
			{
				return null;
			}
			return new PassengerObject(passenger_id);
		}

		public void SetShownOnMap(bool val)
		{
			shown_on_map = val;
		}

		/// <summary>
		/// Returns the first encounter whatever its played flag, or null for a null or empty list.
		/// </summary>
		public PassengerEncounter GetNextEncounter()
		{
			if (_passenger_script.encounters != null && _passenger_script.encounters.Count != 0)
			{
				return _passenger_script.encounters[0];
			}
			return null;
		}

		/// <summary>
		/// Matches by container reference and marks every encounter that uses it; an unmatched
		/// dialog changes nothing.
		/// </summary>
		public void MarkDialogAsPlayed(DialogObjectScript dialog_container)
		{
			List<PassengerEncounter> list = _passenger_script.encounters;
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].dialog_container == dialog_container)
				{
					_played_dialogs[i] = true;
				}
			}
		}

		public DialogObjectScript GetRandomIntro()
		{
			if (has_intros)
			{
				// The int overload of Random.Range excludes the maximum, so the index runs from 0
				// to Count - 1.
				int index = UnityEngine.Random.Range(0, _passenger_script.intros.Count);
				return _passenger_script.intros[index];
			}
			return null;
		}

		public DialogObjectScript GetDialog(int dialog_id)
		{
			// dialog_id is a position in encounters, not a passenger or dialog id.
			return _passenger_script.encounters[dialog_id].dialog_container;
		}

		public DialogObjectScript GetRandomDialog()
		{
			if (has_remaining_dialog)
			{
				List<DialogObjectScript> list = new List<DialogObjectScript>();
				for (int i = 0; i < _played_dialogs.Length; i++)
				{
					if (!_played_dialogs[i])
					{
						list.Add(GetDialog(i));
					}
				}
				// The list holds at least one entry because has_remaining_dialog found an unplayed
				// flag. Nothing is marked here, so the caller must call MarkDialogAsPlayed or the
				// same dialog can come back.
				return list[UnityEngine.Random.Range(0, list.Count)];
			}
			return null;
		}

		public DialogObjectScript GetNextDialog()
		{
			if (has_remaining_dialog)
			{
				// Returns the lowest unplayed index in encounter order.
				for (int i = 0; i < _played_dialogs.Length; i++)
				{
					if (!_played_dialogs[i])
					{
						return GetDialog(i);
					}
				}
			}
			return null;
		}

		public string GetPassengerNameOnly()
		{
			// Expects a one-to-three digit prefix and an underscore. "12_Guest-demo" fills group 2
			// with "Guest", while "12_Guest" leaves group 2 unmatched and group 1 holds "Guest". A
			// name with no such prefix gives null.
			Regex regex = new Regex("[0-9]{1,3}_((.*)-demo|(.*))");
			Match match = regex.Match(display_name);
			if (match.Success)
			{
				if (match.Groups[2].Success)
				{
					return match.Groups[2].ToString();
				}
				return match.Groups[1].ToString();
			}
			return null;
		}

		public override string ToString()
		{
			if (_passenger_script != null)
			{
				return _passenger_script.ToString();
			}
			return "UNKNOWN";
		}
	}
}
