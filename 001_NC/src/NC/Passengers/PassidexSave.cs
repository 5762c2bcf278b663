/*
 * Keeps, for each passenger id, the encounter ids that were played and the reveals unlocked with
 * their unlock time, as serializable lists. A reveal is stored only when the catalogue at
 * Configurator.instance.game_props.reveals has an entry whose id is the passenger id in three
 * digits, an underscore and the reveal id in two digits; for example, passenger 9 with reveal 2
 * gives "009_02". Passenger id 0 holds system reveals. UpdateSystemReveals scans the stored data
 * and grants reveals when completion thresholds or sets of encounters are reached.
 * dialog_variables exposes each stored reveal to dialogs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NC.Passengers;
using Prompter.Runtime;
using UnityEngine;

namespace NC.Passengers
{
	[Serializable]
	public class PassidexSaveReveal
	{
		public int reveal_id;
		public long unlock_timestamp;
		/// <summary>
		/// Rebuilds the unlock date from the stored tick count, so the save holds only a long.
		/// </summary>
		public DateTime unlock_datetime { get { return new DateTime(unlock_timestamp); }}

		public PassidexSaveReveal(int reveal_id, DateTime date)
		{
			this.reveal_id = reveal_id;
			this.unlock_timestamp = date.Ticks;
		}
	}

	[Serializable]
	public class PassidexSaveEncounter
	{
		public short passenger_id;
		/// <summary>
		/// Played encounter ids for this passenger; AddEncounter never adds an id that is already
		/// present.
		/// </summary>
		public List<string> encounters_ids = new List<string>();
		public List<PassidexSaveReveal> reveals = new List<PassidexSaveReveal>();
		public int encounter_count { get { return encounters_ids.Count; } }

		public PassidexSaveEncounter() { }

		public bool ContainsReveal(int reveal_id)
		{
			return GetReveal(reveal_id) != null;
		}

		public PassidexSaveReveal GetReveal(int reveal_id)
		{
			// SingleOrDefault throws if two stored reveals share the id; AddReveal checks
			// ContainsReveal first, so it adds at most one of each.
			return reveals.Where(r => r.reveal_id == reveal_id).SingleOrDefault();
		}
	}

	[Serializable]
	public class PassidexSave
	{
		public List<PassidexSaveEncounter> encounters;

		public PassidexSave() { }

		public void AddEncounter(PassengerObject passenger, PassengerEncounter encounter)
		{
			AddEncounter(passenger.id, encounter.id);
		}

		public void AddEncounter(short passenger_id, string encounter_id)
		{
			// The passenger's record is created on first use; adding an id that is already stored
			// changes nothing.
			PassidexSaveEncounter e = GetOrCreateEncounter(passenger_id);
			if (!e.encounters_ids.Contains(encounter_id))
				e.encounters_ids.Add(encounter_id);
		}

		private PassidexSaveEncounter GetOrCreateEncounter(short passenger_id)
		{
			PassidexSaveEncounter e = GetEncounter(passenger_id);
			if (e == null)
			{
				e = new PassidexSaveEncounter();
				e.passenger_id = passenger_id;
				// The constructor leaves encounters unset, so the list is created here when it is
				// first needed.
				if (encounters == null)
					encounters = new List<PassidexSaveEncounter>();
				encounters.Add(e);
			}
			return e;
		}

		public bool HasPlayedEncounter(PassengerObject passenger, PassengerEncounter e)
		{
			return HasPlayedEncounter(passenger.id, e.id);
		}

		/// <summary>
		/// Only the first record with this passenger id is checked; the result is false when there
		/// are no records or none match.
		/// </summary>
		public bool HasPlayedEncounter(short passenger_id, string encounter_id)
		{
			if (encounters != null)
			{
				for (int i = 0; i < encounters.Count; i++)
				{
					if (encounters[i].passenger_id == passenger_id)
						return encounters[i].encounters_ids.Contains(encounter_id);
				}
			}
			return false;
		}

		public PassidexSaveEncounter GetEncounter(short passenger_id)
		{
			if (encounters != null)
			{
				for (int i = 0; i < encounters.Count; i++)
				{
					if (encounters[i].passenger_id == passenger_id)
						return encounters[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Stores the reveal only if the catalogue has an entry for the id built from the two
		/// numbers, for example 13 and 1 give "013_01"; otherwise nothing changes. SingleOrDefault
		/// throws if the catalogue holds that id twice. A reveal that is already held is not added
		/// again, so its first unlock time stays.
		/// </summary>
		public void AddReveal(short passenger_id, int reveal_id)
		{
			RevealScript s = Configurator.instance.game_props.reveals;
			if (s != null)
			{
				Reveal reveal = s.reveals.SingleOrDefault(x => x.reveal_id == passenger_id.ToString("000") + "_" + reveal_id.ToString("00"));
				if (reveal != null)
				{
					PassidexSaveEncounter e = GetOrCreateEncounter(passenger_id);
					if (!e.ContainsReveal(reveal_id))
					{
						// DateTime.Now stamps the local unlock time, and AddAchievement runs only
						// for a reveal that was just added.
						e.reveals.Add(new PassidexSaveReveal(reveal_id, DateTime.Now));
						AddAchievement(reveal);
						// Passenger id 0 is where AddSystemReveal puts system reveals, hence the
						// separate log text.
						if (passenger_id == 0)
							Debug.Log("PASSIDEX - New system reveal [" + reveal_id + "]");
						else
							Debug.Log("PASSIDEX - New reveal [" + reveal_id + "] for passenger [" + passenger_id + "]");
					}
				}
			}
		}

		public bool HasReveal(short passenger_id, int reveal_id)
		{
			PassidexSaveEncounter e = GetEncounter(passenger_id);
			return e != null && e.ContainsReveal(reveal_id);
		}

		public void AddSystemReveal(int reveal_id)
		{
			AddReveal(0, reveal_id);
		}

		public void AddAchievement(Reveal reveal)
		{
		}

		/// <summary>
		/// Calls AddAchievement again for each stored reveal that is still in the catalogue,
		/// matched with the same id format as AddReveal; it adds no reveal and changes none.
		/// </summary>
		public void RestoreAchievements()
		{
			RevealScript s = Configurator.instance.game_props.reveals;
			if (s != null)
			{
				Debug.Log("PASSIDEX - Checking Achievement");
				for (int i = 0; i < encounters.Count; i++)
				{
					for (int j = 0; j < (encounters[i].reveals.Count); j++)
					{
						Reveal reveal = s.reveals.SingleOrDefault(x => x.reveal_id == encounters[i].passenger_id.ToString("000") + "_" + encounters[i].reveals[j].reveal_id.ToString("00"));
						if (reveal != null)
							AddAchievement(reveal);
					}
				}
			}
		}

		/// <summary>
		/// Returns the stored list itself, so a caller's edits change the save; a passenger with no
		/// record gets a new empty list that is not stored.
		/// </summary>
		public List<PassidexSaveReveal> GetReveals(short passenger_id)
		{
			PassidexSaveEncounter e = GetEncounter(passenger_id);
			if (e != null)
				return e.reveals;
			else
				return new List<PassidexSaveReveal>();
		}

		/// <summary>
		/// Builds a new list on every read, with one variable set to 1 for each stored reveal. Its
		/// name is "_Passidex." plus the passenger id and the reveal id, both in three digits; for
		/// example, passenger 13 with reveal 1 gives "_Passidex.013_001".
		/// </summary>
		public List<DialogVariable> dialog_variables {
			get {
				List<DialogVariable> vars = new List<DialogVariable>();
				if (encounters != null && encounters.Count > 0)
				{
					foreach (PassidexSaveEncounter encounter in encounters)
					{
						if (encounter.reveals != null && encounter.reveals.Count > 0)
							foreach (PassidexSaveReveal reveal in encounter.reveals)
					{
						string key = string.Format("_Passidex.{0}_{1}", encounter.passenger_id.ToString("000"), reveal.reveal_id.ToString("000"));
						vars.Add(new DialogVariable(key, 1));
					}
					}
				}
				return vars;
			}
		}

		/// <summary>
		/// Discards every played encounter and reveal, system reveals included.
		/// </summary>
		public void Reset()
		{
			Debug.LogWarning("PASSIDEX - Reset");
			encounters = new List<PassidexSaveEncounter>();
		}

		/// <summary>
		/// First replaces null lists with empty ones, then gathers each stored reveal as a
		/// three-digit and two-digit id and each played encounter id across all passengers, and
		/// then grants any reveals whose conditions hold. Each grant goes through AddReveal, so
		/// reveals already held are not repeated, but the gathered lists do not include grants made
		/// later in this same call.
		/// </summary>
		public void UpdateSystemReveals()
		{
			List<string> all_revels = new List<string>();
			List<string> all_encounters = new List<string>();
			if (encounters == null)
				encounters = new List<PassidexSaveEncounter>();
			foreach (PassidexSaveEncounter E in encounters)
			{
				if (E.reveals == null)
					E.reveals = new List<PassidexSaveReveal>();
				if (E.encounters_ids == null)
					E.encounters_ids = new List<string>();
				foreach (PassidexSaveReveal reveal in E.reveals)
					all_revels.Add(E.passenger_id.ToString("000") + "_" + reveal.reveal_id.ToString("00"));
				foreach (string encounter_id in E.encounters_ids)
				{
					if (!all_encounters.Contains(encounter_id))
						all_encounters.Add(encounter_id);
				}
			}
			RevealScript reveals = Configurator.instance.game_props.reveals;
			// Reveal ids that are left out of the completion ratio below.
			string[] special_ids = {
				"000_00", "000_01", "000_02", "000_03", "000_04", "000_05", "000_06", "000_07", "000_08", "000_09",
				"000_10", "000_11", "000_12", "000_13", "000_14", "000_15", "000_16", "000_20", "000_21", "000_22",
				"009_02", "013_01", "014_01", "015_01", "018_01", "064_03", "076_01",
				"997_00", "997_01", "997_02", "997_03", "997_04", "997_05", "997_06",
				"998_00", "998_01", "998_02", "998_03", "998_04", "998_05", "998_06", "998_07", "998_08",
				"999_00", "999_01", "999_02", "999_03", "999_04", "999_05", "999_06", "999_07", "999_08",
			};
			// The ratio's denominator counts only catalogue reveals of passengers 1 to 899 that
			// are not in special_ids. The numerator counts the stored reveals among them, so
			// system reveals never count. If the denominator is 0, the division gives
			// infinity or NaN.
			Reveal[] possible_reveals = reveals.reveals
				.Where(r => r.passenger_id > 0 && r.passenger_id < 900)
				.Where(r => !special_ids.Contains(r.reveal_id))
				.ToArray();
			int max_reveals = possible_reveals.Length;
			// Example: with 200 counted catalogue reveals of which 50 are stored, the ratio is
			// 0.25, which grants system reveals 1, 2 and 3.
			float passidex_ratio = (float)all_revels.Count(id => possible_reveals.Any(r => r.reveal_id == id)) / max_reveals;
			// Each threshold is checked on its own, so a high ratio grants every lower tier in the
			// same call.
			if (passidex_ratio >= 0.02f)
				AddSystemReveal(1);
			if (passidex_ratio >= 0.1f)
				AddSystemReveal(2);
			if (passidex_ratio >= 0.25f)
				AddSystemReveal(3);
			if (passidex_ratio >= 0.50f)
				AddSystemReveal(4);
			if (passidex_ratio >= 0.75f)
				AddSystemReveal(5);
			if (passidex_ratio >= 0.98f)
				AddSystemReveal(6);

			// Compares only the number of passengers with at least one played encounter against
			// the number of available passengers, not the ids themselves.
			List <short> encounters_ids = encounters.Where(e => e.encounter_count > 0).Select(e => e.passenger_id).ToList();
			List <short> passengers_ids = Configurator.instance.game_props.passengers.available_passengers.Select(p => p.id).ToList();
			if (encounters_ids.Count == passengers_ids.Count)
				AddSystemReveal(11);

			// Each check accepts the id with either a two-digit or a three-digit reveal part;
			// all_revels builds ids with two digits.
			if ((all_revels.Contains("997_02") || all_revels.Contains("997_002")) &&
				(all_revels.Contains("998_02") || all_revels.Contains("998_002")) &&
				(all_revels.Contains("999_02") || all_revels.Contains("999_002")))
				AddSystemReveal(12);
			
			// Each block below grants one passenger reveal once every listed encounter id of that
			// passenger has been played, checked against the ids gathered at the start of this
			// call.
			if (all_encounters.Contains("009_ludwig_01") && all_encounters.Contains("009_ludwig_02") &&
				all_encounters.Contains("009_ludwig_03") && all_encounters.Contains("009_ludwig_04") &&
				all_encounters.Contains("009_ludwig_05") && all_encounters.Contains("009_ludwig_06") &&
				all_encounters.Contains("009_ludwig_07") && all_encounters.Contains("009_ludwig_08") &&
				all_encounters.Contains("009_ludwig_09"))
				AddReveal(9, 2);

			if (all_encounters.Contains("013_leia_01") && all_encounters.Contains("013_leia_02") &&
				all_encounters.Contains("013_leia_03") && all_encounters.Contains("013_leia_04") &&
				all_encounters.Contains("013_leia_05") && all_encounters.Contains("013_leia_06") &&
				all_encounters.Contains("013_leia_07") && all_encounters.Contains("013_leia_08"))
				AddReveal(13, 1);

			if (all_encounters.Contains("014_fragonard_01") && all_encounters.Contains("014_fragonard_02") &&
				all_encounters.Contains("014_fragonard_03") && all_encounters.Contains("014_fragonard_04") &&
				all_encounters.Contains("014_fragonard_05") && all_encounters.Contains("014_fragonard_06") &&
				all_encounters.Contains("014_fragonard_07"))
				AddReveal(14, 1);

			if (all_encounters.Contains("018_francois_01") && all_encounters.Contains("018_francois_02") &&
				all_encounters.Contains("018_francois_03") && all_encounters.Contains("018_francois_04") &&
				all_encounters.Contains("018_francois_05") && all_encounters.Contains("018_francois_06") &&
				all_encounters.Contains("018_francois_07") && all_encounters.Contains("018_francois_08"))
				AddReveal(18, 1);
			
			if (all_encounters.Contains("064_janet_01") && all_encounters.Contains("064_janet_02") &&
				all_encounters.Contains("064_janet_03") && all_encounters.Contains("064_janet_04") &&
				all_encounters.Contains("064_janet_05"))
				AddReveal(64, 3);

			if (all_encounters.Contains("076_angelique_01") && all_encounters.Contains("076_angelique_02") &&
				all_encounters.Contains("076_angelique_03") && all_encounters.Contains("076_angelique_04"))
				AddReveal(76, 1);
		}

	}
}
