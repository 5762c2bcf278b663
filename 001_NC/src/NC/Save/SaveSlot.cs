/*
 * Holds one playthrough's persistent state (nights, dialog variables, investigation, money, gas,
 * play time, car position, seed) and reads and writes it as JSON under
 * Application.persistentDataPath. InitSlot builds a fresh state at night 1, and InitNextNight
 * pushes the current night onto the front of passed_nights, so that list is newest first. Money
 * and gas changes are booked into the current night's totals, and money changes refresh the
 * Money.Bank.Low variable. Index 99 is a temporary slot that Load rejects and Save skips; 142 is
 * free roam, which Load builds fresh as a SaveSlotFreeRoam and Save never writes.
 */
using Prompter.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using NC.Dialogs;
using NC.Game;
using NC.Passengers;
using NC.Utils;
using NC.Investigation;
using System.IO;

namespace NC.Save
{

	[System.Serializable]
	public class SaveSlot
	{

		/// <summary>
		/// Not written to JSON, so Load sets it from the requested index after deserialising; -1
		/// marks a slot InitSlot has not yet indexed, and Save and Delete refuse it.
		/// </summary>
		[NonSerialized]
		public int slot_index = -1;


		[SerializeField]
		protected NightSave _current_night;
		[SerializeField]
		protected List<NightSave> _passed_nights;
		[SerializeField]
		protected List<DialogVariable> _dialog_variables;
		[SerializeField]
		protected InvestigationSave _investigation;

		[SerializeField]
		protected float _money_in_bank;
		[SerializeField]
		protected float _gas_in_tank;
		[SerializeField]
		protected bool _intro_watched;
		[SerializeField]
		protected eDifficulty _difficulty;

		/// <summary>
		/// Stored as DateTime ticks through last_used_date, which Save sets to the local time just
		/// before writing.
		/// </summary>
		[SerializeField]
		protected long _last_used_timestamp;
		[SerializeField]
		protected long _total_play_time;
		[SerializeField]
		protected Vector2 _car_saved_position;
		[SerializeField]
		protected int _seed;

		//-----------------
		#region GETTERS

		public NightSave current_night { get { return _current_night; } }
		/// <summary>
		/// Index 0 is the most recently finished night because InitNextNight inserts at the front;
		/// null when no night has finished.
		/// </summary>
		public NightSave last_night { get { return _passed_nights.Count > 0 ? _passed_nights[0] : null; } }
		public InvestigationSave investigation { get { return _investigation; } }
		public List<DialogVariable> dialog_variables { get { return _dialog_variables; } }
		public List<NightSave> passed_nights { get{ return _passed_nights; } }

		public System.DateTime last_used_date { 
			// Ticks round-trip the date and time but not its DateTimeKind, so a loaded value has
			// Kind Unspecified.
			get{return new DateTime(_last_used_timestamp); }
			set { _last_used_timestamp = value.Ticks; }
		}
		public long total_play_time { 
			get{return _total_play_time;}
			set { _total_play_time = value;}
		}

		/// <summary>
		/// Treated as seconds. Seconds are ignored: 3725 s gives "1h2m", 45 s gives "0m", and
		/// 90000 s gives "25h".
		/// </summary>
		public string total_play_time_string{
			get{
				TimeSpan span = TimeSpan.FromSeconds(_total_play_time);
				string ret = string.Empty;

				if ((int)span.TotalHours > 0) { ret += ((int)span.TotalHours).ToString() + "h"; }
				if (span.Minutes > 0) { ret += span.Minutes.ToString() + "m"; }
				if (string.IsNullOrEmpty(ret)) { ret = "0m";}
				return ret;
			}
		}

		public virtual float money { 
			get{return _money_in_bank;}
			set { _money_in_bank = value; } 
		}

		public virtual float gas {
			get{
				return _gas_in_tank;
			}
			set { 
				// Capped at GetGasTankMax but not floored here; ConsumeGas is the path that keeps
				// gas at or above zero.
				_gas_in_tank = Mathf.Min( value, GetGasTankMax() );
			} 
		}

		public virtual bool intro_watched                
		{ 
			get{return _intro_watched;}
			set { _intro_watched = value; } 
		}

		public bool car_has_position
		{
			// Vector2.zero doubles as "no saved position", so a car actually saved at the origin
			// reads as having none.
			get{return car_saved_position != Vector2.zero;}
		}

		public Vector2 car_saved_position
		{
			get{return _car_saved_position;}
		}

		public DifficultyScript difficulty                               
		{
			get{
				var props = Configurator.instance.game_props.investigation;
				// Indexes the configured difficulties by the investigation's difficulty cast to
				// int, so the enum order must match the array order, and Configurator.instance
				// must exist.
				return 	props.difficulties[(int)this._investigation.difficulty];
			}
		}
		public int seed { 
			get{return _seed; }
			set {this._seed = value; }
		}

		/// <summary>
		/// 142 is the same free-roam index that Load and Save special-case.
		/// </summary>
		public bool is_freeroaming { get { return this.slot_index == 142;}}

		#endregion
		//-----------------
		public enum eDifficulty { easy, normal, hard }

		/// <summary>
		/// Wipes nights, investigation and dialog variables, restarts money and gas from the
		/// configured starting values, and rolls a seed from 1 to 9999 because the int Random.Range
		/// upper bound is exclusive. InitFirstNight runs last so night 1 opens with the restored
		/// money and gas.
		/// </summary>
		public virtual void InitSlot( int index )
		{
			_current_night = null;
			_passed_nights = new List<NightSave>();
			_investigation = new InvestigationSave();

			_money_in_bank = Configurator.instance.game_props.money_props.starting_money_bank;
			_gas_in_tank = Configurator.instance.game_props.gas_station_props.starting_gas;

			slot_index = index;

			_dialog_variables = new List<DialogVariable>();
			_seed = UnityEngine.Random.Range(1,10000);

			InitFirstNight();
		}

		public void InitInvestigation(InvestigationScript investigation, EDifficulty difficulty)
		{
			// Replaces any earlier investigation state, appends the investigation's dialog
			// variables to whatever list is already held, and starts every suspect at
			// EBoardItemState.Normal.
			_investigation = new InvestigationSave();

			if( _dialog_variables == null )
			{
				_dialog_variables = new List<DialogVariable>();            
			}

			_investigation.investigation_id = investigation.id;
			_investigation.difficulty       = difficulty;

			foreach( var v in investigation.dialog_variables )
			{
				_dialog_variables.Add( v );
			}

			foreach( var suspect in investigation.suspects )
			{
				var ss = new InvestigationSuspectData();
				ss.id = suspect.id;
				ss.state = EBoardItemState.Normal;

				this._investigation.suspects.Add( ss );
			}

			Debug.Log( "Save slot " + slot_index + " investigation ID [" + _investigation.investigation_id + "] difficulty ["+difficulty+"]" );
		}

		//-----------------
		public void SanityChecks()
		{
			// Fills in the first configured investigation when the id is empty, then checks the id
			// against the configured investigations and the free-roam one; an unknown id is only
			// logged and stays in place.
			if (CommonDataManager.IsLoaded)
				CommonDataManager.config.SetFontSizeVariable();

				if( string.IsNullOrEmpty(_investigation.investigation_id) )
			{
				_investigation.investigation_id = Configurator.instance.game_props.investigation.investigations[0].id;
				Debug.LogError( "Save slot " + slot_index+ " had no investigation ID. Using default one!" );
			}

			bool found = false;
			foreach( var own in Configurator.instance.game_props.investigation.investigations )
			{
				if( own.id == _investigation.investigation_id )
				{
					found = true;
					break;
				}
			}
			if( found == false )
			{
				found |= _investigation.investigation_id  == Configurator.instance.game_props.investigation.freeroam_investigation.id;
			}
			if( found == false )
			{
				Debug.LogError( "Save slot " + slot_index + " has an invalid investigation ID [" + _investigation.investigation_id + "]" );
			}
		}

		//-----------------
		public DialogVariable[] GetGameSystemVariables()
		{
			// With no InvestigationManager or no investigation, the killer becomes the value 999
			// cast to EKillerName; the night number falls back to 1 when no current night exists.
			var killer_name = (EKillerName)(InvestigationManager.instance == null || InvestigationManager.instance.investigation == null ? 999 : (int)InvestigationManager.instance.investigation.killer_identity);
			var night_count = this._current_night != null ? this._current_night.night_id: 1;

			// Money is truncated toward zero, e.g. 12.9 gives 12 and -3.7 gives -3; the difficulty
			// flags read the difficulty property and so need Configurator.instance.
			return new DialogVariable[10] 
			{
				
				new DialogVariable("_Difficulty.Easy", 	difficulty.value == EDifficulty.Easy ? 1 : 0),
				new DialogVariable("_Difficulty.Normal", difficulty.value == EDifficulty.Normal ? 1 : 0),
				new DialogVariable("_Difficulty.Hard", 	difficulty.value == EDifficulty.Hard ? 1 : 0 ),
				new DialogVariable("_Difficulty.Hard", 	difficulty.value == EDifficulty.Hard ? 1 : 0 ),


				new DialogVariable("_Killer.Is.Judge", 	killer_name == EKillerName.judge ? 1 : 0),
				new DialogVariable("_Killer.Is.Sandman",killer_name == EKillerName.sandman ? 1 : 0 ),
				new DialogVariable("_Killer.Is.Angel", 	killer_name == EKillerName.angel ? 1 : 0 ),

				new DialogVariable ("_Day.Number", 		night_count ),

				new DialogVariable ("_Money.Balance", (int)money ), 
				new DialogVariable("_Freeroam", 		this.is_freeroaming ? 1 : 0 )
			};
		}

		//-----------------
		// DIALOG VARIABLES - used by stories
		//-----------------
		public int GetDialogVariableValue( string key )
		{
			// Returns the value of the first entry with exactly this name (case-sensitive), or 0
			// when none exists, so an unset variable reads as 0.
			List<DialogVariable> rows = SaveManager.instance.current_save.dialog_variables;
			for( int i = 0; i < rows.Count; i++ )
			{
				if( rows[i].name == key )
				{                            
					return rows[i].value;
				}
			}

			return 0;
		}

		public void SetDialogVariableValue( string key, int new_value )
		{
			// Replaces the first entry with exactly this name in place, or appends a new one at
			// the end.
			var new_variable = new DialogVariable( key, new_value );
			List<DialogVariable> rows = SaveManager.instance.current_save.dialog_variables;
			for( int i = 0; i < rows.Count; i++ )
			{
				if( rows[i].name == key )
				{                            
					rows[i] = new_variable;
					return;
				}
			}  

			rows.Add( new_variable );
		}

		public void AddToDialogVariable(string key, int add_value)
		{
			// A missing key counts as 0, so adding 5 to an unset variable stores 5.
			int value = GetDialogVariableValue(key) + add_value;
			SetDialogVariableValue(key, value);
		}

		public void InitFirstNight() 
		{
			// Night 1 starts from the slot's current money and gas, and the saved car position is
			// cleared.
			this._current_night = new NightSave( this._money_in_bank, this.gas );
			this._current_night.night_id = 1;
			this._car_saved_position = Vector2.zero;
		}

		public void InitNextNight() 
		{
			if (this._passed_nights == null)
				this._passed_nights = new List<NightSave>();

			if( this._current_night != null )
			{
				this._passed_nights.Insert( 0, _current_night );
				this._current_night = null;
			}

			this._current_night = new NightSave( this._money_in_bank, this.gas );
			// Ids count from the passed list: after nights 1 and 2 have been pushed, the new night
			// gets id 3.
			this._current_night.night_id = this._passed_nights.Count + 1;
			this._car_saved_position = Vector2.zero;
		}

		//-----------------
		public List<short> GetAllMetPassengerIDs()
		{
			var ret = new List<short>();

			// Walks passed nights from oldest to newest, inserting each at the front, so the
			// result runs newest night first with the current night's ids at the very front; IDs
			// repeated across nights are kept.
			for( int i = _passed_nights.Count-1; i >= 0; i-- )
			{
				ret.InsertRange( 0, _passed_nights[i].GetMetPassengerIDs() );
			}
			if (this._current_night != null)
				ret.InsertRange( 0, _current_night.GetMetPassengerIDs() );

			return ret;
		}

		public List<EncounterSave> GetAllSavedEncounters( short passenger_id=-1, bool played_only=false )
		{
			// A passenger_id below 0 disables the passenger filter. Passed nights are scanned
			// newest first, and the current night's encounters are appended last.
			var ret = new List<EncounterSave>();

			foreach( var night in SaveManager.instance.current_save.passed_nights )
			{                
				foreach( var encounter in night.encounters )
				{
					if( passenger_id >= 0 && encounter.passenger_id != passenger_id )
						continue;
					if( played_only && played_only && encounter.type != eEncounterType.played )
						continue;
					
					ret.Add(encounter);
				}                        
			}

			if (SaveManager.instance.current_save.current_night != null)
			{
				foreach (var encounter in SaveManager.instance.current_save.current_night.encounters)
				{
					if (passenger_id >= 0 && encounter.passenger_id != passenger_id)
						continue;
					if (played_only && played_only && encounter.type != eEncounterType.played)
						continue;

					ret.Add(encounter);
				}
			}

			return ret;
		}

		public bool HasMetPassenger( short id )
		{
			// True only when at least one encounter with this passenger id has type played.
			var saved_list = GetAllSavedEncounters(id, played_only:true);
			return saved_list.Count > 0;
		}
		public bool HasPlayedDialogForPassenger( PassengerObject passenger, PassengerEncounter encounter )
		{
			// Looks for a played encounter of this passenger whose dialog_name equals the
			// encounter's id.
			var saved_list = GetAllSavedEncounters(passenger.id, played_only:true);
			if( saved_list.Count > 0 )
			{
				foreach( var saved_encounter in saved_list )
				{
					if( saved_encounter.dialog_name == encounter.id )
						return true;
				}
			}
			return false;
		}

		public int GetPassengerPlayCountInCurrentPlaythrough( PassengerObject passenger )
		{
			// Counts played encounters with this passenger across passed nights and the current
			// night; other encounter types are not counted.
			int ret = 0;
			foreach( var night in SaveManager.instance.current_save.passed_nights )
			{
				foreach( var encounter in night.encounters )
				{
					if( encounter.passenger_id != passenger.id )
						continue;
					if( encounter.type != eEncounterType.played )
						continue;

					ret++;
				}
			}

			if (SaveManager.instance.current_save.current_night != null)
			{
				foreach (var encounter in SaveManager.instance.current_save.current_night.encounters)
				{
					if (encounter.passenger_id != passenger.id)
						continue;
					if (encounter.type != eEncounterType.played)
						continue;

					ret++;
				}
			}
			return ret;
		}

		//-----------------
		// MONEY
		//-----------------
		private void UpdateMoneyDialogVariables()
		{
			// Money.Bank.Low is 0 with a balance of zero or more, 1 when negative but above the
			// difficulty threshold, and 2 at or below it: with a threshold of -100, -50 gives 1
			// and -150 gives 2. Every entry with that name is replaced.
			int threshold = this.difficulty.bank_money_threshold;
			var new_var = new DialogVariable("Money.Bank.Low", this._money_in_bank >= 0 ? 0 :
				this._money_in_bank > threshold ? 1 : 2);

			bool have = false;
			for( int i = 0; i < _dialog_variables.Count; i++ )
			{
				if( _dialog_variables[i].name == new_var.name )
				{
					_dialog_variables[i] = new_var;
					have = true;
				}
			}        

			if( !have )
			{
				_dialog_variables.Add( new_var );
			}        
		}

		public void EarnMoney( float amount, EMoneyCategory category )
		{
			// The full amount goes into the bank; the category only picks which night total
			// records it, with Investigation and Shop both counted as extra_profits. Gas logs an
			// error but the money is still added, and the other categories need a non-null current
			// night.
			var final_amount = amount;
			this._money_in_bank += final_amount;

			switch (category)
			{
				case EMoneyCategory.Gas: Debug.LogError("Not possible"); break;
				case EMoneyCategory.Investigation: this.current_night.extra_profits += final_amount; break;
				case EMoneyCategory.Shop: this.current_night.extra_profits += final_amount; break;
				case EMoneyCategory.Fare: this.current_night.fares += final_amount; break;
				case EMoneyCategory.Tips: this.current_night.tips += final_amount; break;
			}
			UpdateMoneyDialogVariables();
		}

		public bool SpendMoney( float price, EMoneyCategory category )
		{
			// The sign of price is dropped, so -20 and 20 both spend 20. The balance is not
			// checked and can go negative, and the method returns true either way; Tips and Fare
			// log an error after the money is already taken.
			price = Mathf.Abs(price);
			this._money_in_bank -= price;

			switch (category)
			{
				case EMoneyCategory.Investigation: this.current_night.investigation_costs += price; break;
				case EMoneyCategory.Gas: this.current_night.gas_money_spent += price; break;
				case EMoneyCategory.Shop: this.current_night.shop_money_spent += price; break;
				case EMoneyCategory.Tips: case EMoneyCategory.Fare: Debug.LogError("Not possible"); break;
			}                                        

			UpdateMoneyDialogVariables();                        

			return true;
		}

		//-----------------
		// GAS
		//-----------------
		public float GetGasTankFillPercent()
		{
			// Returns a fraction, not a percentage: 25 gas in a 50 tank gives 0.5.
			return _gas_in_tank / GetGasTankMax();     
		}
		public float GetGasTankMax()
		{
			if( Configurator.instance != null )
			{
				return Configurator.instance.game_props.gas_station_props.max_gas;
			}
			// Fallback maximum used when no Configurator instance exists.
			return 99;
		}

		public void ConsumeGasFromBlocks( float blocks )
		{
			// Each block costs 3 units before the difficulty multiplier: 2 blocks at a
			// gas_spent_mul of 1.5 remove 9.
			ConsumeGas( (1*3) * blocks);
		}
		public void ConsumeGas( float gas )
		{
			// Scaled by the difficulty's gas_spent_mul, then floored at 0 so consumption never
			// leaves the tank negative.
			_gas_in_tank -= gas * this.difficulty.gas_spent_mul;

			_gas_in_tank = Mathf.Max (0, _gas_in_tank);
		}

		public bool HasEnoughGasFor( float blocks )
		{
			// Expects 3 units per block with no difficulty scaling and needs strictly more than
			// that: 6 gas for 2 blocks returns false.
			float gas_expected = (1.5f * 2) * blocks;
			return _gas_in_tank > gas_expected;
		}
		//-----------------

		public void UpdateDialogVariables( List<DialogVariable> variables )
		{            
			if( _dialog_variables == null )
				_dialog_variables = new List<DialogVariable>();            

			for( int i = 0; i < variables.Count; i++ )
			{
				var var = variables[i];
				// Only names starting with an underscore are copied, minus the listed prefixes:
				// _Met.Flag is copied, while _Day.Number and Flag are not.
				if( var.name.StartsWith("_") && !var.name.StartsWith("_Passidex") && !var.name.StartsWith("_Killer.Is") && 
					!var.name.StartsWith("_Day.Number") && !var.name.StartsWith("_Difficulty") ) // private variable
				{
					// Already have?
					bool found = false;
					for( int j = 0; j < _dialog_variables.Count; j++ )
					{
						// Names compare case-insensitively here, so _flag updates an existing
						// _Flag entry; the incoming variable is stored as a new DialogVariable
						// built from it.
						if( _dialog_variables[j].name.ToLower() == var.name.ToLower() )
						{
							_dialog_variables[j] = new DialogVariable( var );
							found = true;
							break;
						}
					}

					if( found == false )
					{
						_dialog_variables.Add( new DialogVariable( var ) );
					}
				}
			}
		}

		public void SaveCarPosition( Vector2 p )
		{
			_car_saved_position = p;
		}

		/// <summary>
		/// Reinitialises in place with the same slot index, discarding all progress in memory; the
		/// file is untouched until the next Save.
		/// </summary>
		public void Reset() { this.InitSlot( this.slot_index ); }

		public void RollbackNight()
		{
			// Passed nights are newest first, so this is the night before the current one.
			var previous_day = this._passed_nights.FirstOrDefault();
			// With no finished night to return to, money and gas go back to the configured
			// starting values and night 1 is reopened.
			if( previous_day == null )
			{
				this._money_in_bank = Configurator.instance.game_props.money_props.starting_money_bank;
				this._gas_in_tank = Configurator.instance.game_props.gas_station_props.starting_gas;
				this._current_night = null;
				InitFirstNight();
			}
			else
			{
				this._passed_nights.Remove( previous_day );
				this._money_in_bank = previous_day.starting_bank_account_balance;
				this._gas_in_tank = previous_day.starting_gas;
				// Clearing the current night before calling InitNextNight keeps the removed night
				// out of the passed list and starts a fresh current night with its id, using the
				// restored money and gas.
				this._current_night = null;
				InitNextNight();
			}
		}
		//-----------------
		// SAVEGAME FUNCTIONS
		//-----------------
		public static bool Exists( int slot_index )
		{
			// Checks the file for this index, which for 99 is autosave.nc.
			var filepath = GetFilepath( slot_index );
			return File.Exists( filepath );
		}

		public static void Load( int index, bool full_load, Action<bool, SaveSlot> callback)
		{
			// -1 and 142 are answered through the callback, while 99 throws ArgumentException
			// instead.
			if (index == -1)
			{
				Debug.LogError( "Cannot save a slot with a -1 index. Init slot first!");
				if( callback != null )
				{
					callback.Invoke( false, null );
				}
				return;
			}

			if( index == 99 )
			{
				throw new System.ArgumentException("Cannot load TEMP save slot!");
			}

            // Free roam
            if( index == 142 )
            {
                var save = new SaveSlotFreeRoam();
                save.InitSlot( index );
                if( callback != null )
				{
					callback.Invoke(true, save);
				}
                return;
            }


			SaveSlot slot = null;

			// Without full_load, slot stays null unless the file loads, so a missing file gives
			// the callback (false, null); with full_load, a missing file yields a freshly
			// initialised slot with success false.
			if( full_load )
			{
				slot = new SaveSlot();
				slot.InitSlot( index );
				Debug.Log( "Loading - slot " + index + "...");
			}

			var filepath = GetFilepath( index );
			bool success = false;
			if(File.Exists(filepath))
			{
				try
				{
					var jsonString = File.ReadAllText( filepath );
					var loaded_slot = JsonUtility.FromJson<SaveSlot>( jsonString );

					slot = loaded_slot;
					if( slot != null )
					{
						slot.slot_index = (int)index;
					}
					// check for nulls
					if( slot.investigation.suspects.Count == 0 )
					{
						// A save with an empty suspect list gets one Normal-state entry per
						// suspect of the configured investigation with the same id.
						var inv = Configurator.instance.game_props.investigation.investigations.Where( (i)=>{return i.id == slot.investigation.investigation_id;} );
						var inv_script = inv.FirstOrDefault();
						foreach( var suspect in inv_script.suspects )
						{
							var ss = new InvestigationSuspectData();
							ss.id = suspect.id;
							ss.state = EBoardItemState.Normal;
							slot.investigation.suspects.Add( ss );
						}
					}

					success = true;
					if( full_load )
					{
						Debug.Log( "Loading - slot " + index + ": success" );
					}
				}catch(Exception e)
				{
					// Any read, parse or repair exception is logged and leaves success false, but
					// the callback still runs.
					Debug.LogError( "Savefile " + filepath + " couldn't be opened or deserialized. See exception below." );
					Debug.LogException( e );
				}
			}
			else
			{
				if( full_load )
				{
					Debug.LogWarning( "Savefile " + filepath + " doesn't exists. It will be created on next save." );
				}
			}

			if( callback != null )
			{
				callback.Invoke( success, slot );
			}
		}

		public static void Save( SaveSlot slot, Action<bool> callback)
		{
			if( slot.slot_index == -1 )
			{
				Debug.LogError( "Cannot save a slot with a -1 index. Init slot first!");
				if( callback != null )
				{
					callback.Invoke( false );
				}
				return;
			}

			if( slot.slot_index == 99 ||  // don't save TEMP slot
				slot.slot_index == 142 )
			{
				if( callback != null )
				{
					callback.Invoke( true );
				}
				return;
			}

			var filepath = GetFilepath( slot.slot_index );  
			Debug.Log( "Saving - slot " + slot.slot_index + " " + filepath );

			bool success = false;
			// Stamped before serialising so the written file carries this save's time.
			slot.last_used_date = DateTime.Now;

			try
			{
				var jsonString = JsonUtility.ToJson( slot );
				File.WriteAllText( filepath, jsonString );
				Debug.Log( "Saving - slot " + slot.slot_index + ": success" );
				success = true;
			}catch(Exception e)
			{
				Debug.LogError( "Savefile " + filepath + " couldn't be saved or serialized. See exception below." );
				Debug.LogException( e );
			}            

			if( callback != null )
			{
				callback.Invoke( success );
			}
		}

		public static void Delete( SaveSlot slot, Action<bool> callback)
		{
			if( slot.slot_index == -1 )
			{
				Debug.LogError( "Cannot remove a slot with a -1 index.");
				if( callback != null )
				{
					callback.Invoke( false );
				}
				return;
			}
			Delete( slot.slot_index, callback );
		}

		public static void Delete( int slot_index, Action<bool> callback)
		{
			if( slot_index == -1 )
			{
				Debug.LogError( "Cannot remove a slot with a -1 index.");
				if( callback != null )
				{
					callback.Invoke( false );
				}
				return;
			}

			var filepath = GetFilepath( slot_index );  
			Debug.Log( "Deleting - slot " + slot_index + " " + filepath );

			bool success = false;

			try
			{                
				// File.Delete does not throw for a file that doesn't exist, so deleting an empty
				// slot still reports success.
				File.Delete( filepath );
				Debug.Log( "Deleting - slot " + slot_index + ": success" );
				success = true;
			}catch(Exception e)
			{
				Debug.LogError( "Savefile " + filepath + " couldn't be deleted. See exception below." );
				Debug.LogException( e );
				success = false;
			}            

			if( callback != null )
			{
				callback.Invoke( success );
			}
		}

		public static string GetFilepath( int index )
		{
			// Index 99 maps to autosave.nc and any other to nightcall_{index}.sav, e.g. 3 gives
			// nightcall_3.sav.
			string filename = index == 99 ? "autosave.nc" : string.Format("nightcall_{0}.sav", index);
			string filepath = Path.Combine(Application.persistentDataPath, filename);

			return filepath;
		}
	}


	/// <summary>
	/// In free roam, InitSlot also marks the intro watched and starts the free-roam investigation
	/// at Normal difficulty; RefreshFreeRoam resets money and gas to the constants and randomises
	/// the night.
	/// </summary>
	[System.Serializable]
	public class SaveSlotFreeRoam : SaveSlot
	{
		const float MONEY = 500;
		const float GAS = 50;
		public SaveSlotFreeRoam(){}

		public override void InitSlot( int index )
		{
			base.InitSlot( index );
			this._intro_watched = true;
			this.InitInvestigation( Configurator.instance.game_props.investigation.freeroam_investigation, NC.Game.EDifficulty.Normal );
        }

		public void RefreshFreeRoam()
		{
			this.SetFreeRoamingRandomState();
		}

        private void SetFreeRoamingRandomState()
		{
			// base.InitSlot already opened night 1, so this only creates a night when none exists;
			// an existing night keeps its encounters and only gets a new id and block count.
			if( this._current_night == null )
			{
				this._current_night = new NightSave( MONEY, GAS );
			}
			this._money_in_bank = MONEY;
			this._gas_in_tank = GAS;

			// The int Random.Range excludes 7, so ids run from 1 to 6.
			this._current_night.night_id = UnityEngine.Random.Range(1, 7); // The available driving options will be random

			float taxi_percent_taken = UnityEngine.Random.Range(0.0f, 1.0f);
			// Scales the configured taxi_max_blocks by a random fraction from 0 to 1.
			this._current_night.taxi_block_count = taxi_percent_taken * Configurator.instance.game_props.taxi_max_blocks;
			this._car_saved_position = Vector2.zero;
			Debug.Log( "FREE ROAM - night=["+this._current_night.night_id+"] taxi_block_count=["+
				this._current_night.taxi_block_count+"]" );
        }

		public static NightPaceConfig GetPaceConfig()
		{
			// Turns on only radio and passengers; gas_stations, newspaper and pois are off.
			var config = new NightPaceConfig();
			config.gas_stations = false;
			config.newspaper = false;
			config.radio = true;
			config.pois = false;
			config.passengers = true;

			return config;
		}
	}
}
