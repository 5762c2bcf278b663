/*
 * Tracks one night of play: encounters with passengers, newspaper and shop flags, the current
 * scene, time blocks spent in the taxi and the room, and the money and distance that feed the
 * night's costs. Encounters are inserted at index 0, so the list runs from newest to oldest, and
 * lookups that scan from the start find the latest entry first. GetCosts combines the night's
 * totals with the money settings from Configurator.instance.game_props to produce a NightCosts
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NC;
using NC.Investigation;
using NC.Dialogs;
using NC.Passengers;
using NC.Car;
using UnityEngine;

namespace NC.Save
{
	public struct NightCosts
	{
		public float cut;
		public float car;
		public float rent_food_cigs_shop;
		/// <summary>
		/// The absolute value of the sum; for example, cut 12, car 5 and the rest 30 give 47, and
		/// the same parts negated also give 47.
		/// </summary>
		public float total { get { return Mathf.Abs(cut + car + rent_food_cigs_shop); }}
	}

	[Serializable]
	public class NightSave
	{
		[SerializeField] int _night_id;

		[SerializeField] List<EncounterSave> _encounters;
		public List<string> reveals = new List<string>();

		[SerializeField] ENewspaperState _newspaper;
		[SerializeField] ENewspaperState _client_newspaper;
		[SerializeField] bool _has_bought_scracth_ticket;
		[SerializeField] bool _has_clerk_clues;

		[SerializeField] ENightScene _scene;
		[SerializeField] float _taxi_block_count;
		[SerializeField] float _room_block_count;

		// costs

		public float starting_bank_account_balance;
		public float starting_gas;

		public float fares;
		public float tips;
		public float extra_profits;
		public float cigarettes;
		public float kms;
		public float investigation_costs;
		public float gas_money_spent;
		public float shop_money_spent;
		public bool costs_set = false;

		/// <summary>
		/// Night 7 counts as the last night.
		/// </summary>
		public bool is_the_last_night { get { return _night_id == 7; } }

		public List<EncounterSave> encounters { get { return _encounters; } }
		public int encounter_met_count { get { return _encounters.Where(p => p.type == eEncounterType.met).Count(); } }
		public int encounter_played_count { get { return _encounters.Where(p => p.type == eEncounterType.played).Count(); } }
		public EncounterSave last_encounter {
			get {
				// The newest encounter, because inserts go to index 0; null when there are none.
				return _encounters.Count > 0 ? _encounters[0] : null;
			}
		}

		public float taxi_block_count { get { return _taxi_block_count; } set { _taxi_block_count = value; } }
		public float room_block_count { get { return _room_block_count; } set { _room_block_count = value; } }
		/// <summary>
		/// Blocks left after the taxi blocks used, measured from the configured taxi maximum; for
		/// example, a maximum of 10 with 7 used gives 3, and using more than the maximum gives a
		/// negative value.
		/// </summary>
		public float room_extra_time { get { return Configurator.instance.game_props.taxi_max_blocks - _taxi_block_count; } }

		public ENewspaperState gasstation_newspaper { get { return _newspaper; } set { _newspaper = value; } }
		public ENewspaperState passenger_newspaper { get { return _client_newspaper; } set { _client_newspaper = value; } }

		public bool has_ticket { get { return _has_bought_scracth_ticket; } set { _has_bought_scracth_ticket = value; } }
		public bool has_clerk_clues { get { return _has_clerk_clues; } set { _has_clerk_clues = value; } }

		public int night_id { get { return _night_id; } set { _night_id = value; } }
		public ENightScene scene { get { return _scene; } private set { _scene = value; } }

		public NightSave(float bank_account_balance, float gas) {
			this.starting_bank_account_balance = bank_account_balance;
			this.starting_gas = gas;
			_encounters = new List<EncounterSave>();
		}

		public void SaveMetEncounter(PassengerObject passenger, Vector2 meeting_position)
		{
			_encounters.Insert(0, new EncounterSave(passenger, meeting_position));
		}

		/// <summary>
		/// Returns the type of this passenger's newest encounter, because the list runs newest
		/// first; returns none if the passenger was never encountered tonight.
		/// </summary>
		public eEncounterType IsEncounterVisited(PassengerObject passenger)
		{
			foreach (EncounterSave encounter in _encounters)
				if (encounter.passenger_id == passenger.id)
					return encounter.type;
			return eEncounterType.none;
		}

		public void SaveVisitedEncounter(DialogEncounter dialog_encounter)
		{
			// The meeting point is the first point of the encounter's path when it has one,
			// otherwise the car's current position.
			Vector2 meeting_position = dialog_encounter.path != null ? dialog_encounter.path.path[0].game_position : CarManager.instance.GetPosition();
			EncounterSave encounter = new EncounterSave(dialog_encounter.passenger, meeting_position, dialog_encounter);
			_encounters.Insert(0, encounter);
			// Only encounters with travel data add their distance to the night's kilometres, which
			// GetCosts uses for car maintenance.
			if (dialog_encounter.travel_data != null)
				this.kms += dialog_encounter.travel_data.distance;
		}

		/// <summary>
		/// Distinct passenger ids, from the most recently encountered to the earliest.
		/// </summary>
		public List<short> GetMetPassengerIDs()
		{
			List<short> ids = new List<short>();
			for (int i = 0; i < _encounters.Count; i++)
			{
				if (!ids.Contains(_encounters[i].passenger_id))
					ids.Add(_encounters[i].passenger_id);
			}
			return ids;
		}

		public short GetLastPlayedPassengerID()
		{
			for (int i = 0; i < _encounters.Count; i++)
			{
				if (_encounters[i].type == eEncounterType.played)
					return _encounters[i].passenger_id;
			}
			// -1 when no encounter this night was played.
			return -1;
		}

		public void SetInTaxi()
		{
			scene = ENightScene.Taxi;
		}

		public void SetInRoom()
		{
			scene = ENightScene.Room;
		}

		/// <summary>
		/// Any scene other than Room, not only Taxi, adds to the taxi count.
		/// </summary>
		public void Consume(ENightScene scene, float blocks)
		{
			if (scene == ENightScene.Room)
				_room_block_count += blocks;
			else
				_taxi_block_count += blocks;
		}
		/// <summary>
		/// Example with fares 100, a company ratio of 0.2, fixed maintenance 5, a maintenance ratio
		/// of 0.1 and 30 kms: cut is 20 and car is 8. rent_food_cigs_shop is added to gas and shop
		/// spending but is not rounded.
		/// </summary>
		public NightCosts GetCosts()
		{
			MoneyProperties mp = Configurator.instance.game_props.money_props;
			NightCosts costs = new NightCosts();
			// Setting up the company's cut of the fares
			costs.cut = fares * mp.company_fares_ratio;
			// Computing car maintenance
			costs.car = mp.car_maintenance_fixed + kms * mp.car_maintenance_ratio;
			// Setting up taxi, shop and rent expenditures
			costs.rent_food_cigs_shop = mp.rent_food_cigs;
			costs.rent_food_cigs_shop += gas_money_spent + shop_money_spent;
			// Rounding to 2 digits
			costs.cut = (float)Math.Round((double)costs.cut, 2);
			costs.car = (float)Math.Round((double)costs.car, 2);
			return costs;
		}
	}
}
