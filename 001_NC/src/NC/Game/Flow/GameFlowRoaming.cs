/*
 * Runs the free driving phase of a night. Enter picks which passengers appear and places gas
 * station, investigation and passenger icons on the map. It also subscribes to point-of-interest
 * focus and selection events and to the car's path-found event, and Exit removes those same
 * handlers. Focusing an icon asks the car for a path and draws it as a preview, and selecting the
 * icon turns that last found path into the car's route. Once the icon intro has finished, Update
 * uses up timeline blocks and gas while driving. It returns the next flow state on arrival, on a
 * forced passenger, on a panel action, when time runs out or when the tank is empty; returning
 * null keeps this state.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using NC.Car;
using NC.Dialogs;
using NC.GasStation;
using NC.Map;
using NC.Map.UI;
using NC.Map.Navigation;
using NC.Map.Visualizer;
using NC.Roaming;
using NC.Roaming.UI;
using NC.Passengers;
using NC.Save;
using NC.Timeline;
using NC.UI;
using NC.Cameras;
using NC.Inputs;
using NC.Investigation;
using NC.Dialogs.Display;

namespace NC.Game.Flow
{
	public class GameFlowRoaming : IGameFlowState
	{
		/// <summary>
		/// Icons created by DisplayMapIcons; _stations is also handed to GameFlowOutOfGas so that
		/// state can use the same stations.
		/// </summary>
		List<InvestigationIcon> _clues = new List<InvestigationIcon>();
		List<GasStationIcon> _stations = new List<GasStationIcon>();
		List<MapPassengerIcon> _passenger_icons = new List<MapPassengerIcon>();
		List<AppearancePassenger> _displayed_passengers = new List<AppearancePassenger>();

		/// <summary>
		/// Icon under the cursor, and the Time.time of its last path request; OnPoILostFocus sets
		/// the time to -1, which stops Update from asking for new paths.
		/// </summary>
		PointOfInterestIcon focused_icon = null;
		float focused_icon_time = 0;
		
		/// <summary>
		/// Target of the current drive: set only after the clicked node matched the end of
		/// _last_path_found, and cleared in Update on arrival before the next state is chosen.
		/// </summary>
		Node				_selected_node = null;
		EPoIType			_selected_poi = EPoIType.MAX;
		PassengerObject		_selected_passenger = null;
		PassengerEncounter	_selected_encounter = null;
		GasStationObject	_selected_station;
		InvestigationPoI	_selected_clue = null;
		float _spawn_next_time = 0;

		/// <summary>
		/// _last_path_found is the latest path reported by the car while an icon is focused;
		/// _current_path is that path once a selection turns it into the route being driven.
		/// </summary>
		NavigationPath _current_path = null;
		NavigationPath _last_path_found = null;
		/// <summary>
		/// Driven route mesh and hover preview mesh; ClearPath clears each one and sets it to null.
		/// </summary>
		NavigationPathMeshGenerator _path_meshgenerator = null;
		NavigationPathMeshGenerator _preview_path_meshgenerator = null;

		/// <summary>
		/// Seconds left before the next timeline and gas tick; Update counts it down, scaled by
		/// whether the car is moving.
		/// </summary>
		float _next_timeline_tick = 0;
		/// <summary>
		/// _forced_passenger appears on a game-time trigger when no destination is selected;
		/// _potential_forced_passenger only interrupts a long drive that is already under way.
		/// </summary>
		AppearanceForcedPassenger _forced_passenger = null;
		AppearanceForcedPassenger _potential_forced_passenger = null;

		/// <summary>
		/// Set in the ShowIcons callback from Enter; until then Update returns null and does
		/// nothing else.
		/// </summary>
		bool _intro_over = false;
		TextAsset _random_narrative = null;
		/// <summary>
		/// Guards the room hint in Update so that it is added at most once per visit of this state.
		/// </summary>
		bool _room_available = false;
		bool _game_climax_ready = false;
		bool _time_over = false;

		int _path_tester_id = 0;
		int _path_tester_count = 0;
		bool _path_tester_active = false;
		bool _path_tester_ready_for_next = false;
		int _clean_path_count = 0;

		public EGameFlowState GetStateType() => EGameFlowState.roaming;

		/// <summary>
		/// Fills _forced_passenger, _potential_forced_passenger and _displayed_passengers in
		/// priority order: the last-night accusation case, then configured narrative passengers,
		/// then generic encounters from the flow matrix. Generic encounters are fetched only when
		/// no narrative entry matched.
		/// </summary>
		void GetNextPassengers()
		{
			//Clear datas
			_forced_passenger = null;
			_potential_forced_passenger = null;
			_displayed_passengers.Clear();

			var save = SaveManager.instance.current_save.current_night;
			var forced_narratives = Configurator.instance.game_props.forced_narrative_passengers;

			if (SaveManager.instance.current_save.is_freeroaming)
			{
				// In free roaming an empty list replaces the narrative passengers, so only the
				// accusation case or generic encounters remain.
				forced_narratives = new List<ForcedNarrativePassengerBehaviourScript>();
			}

			var acc_id = SaveManager.instance.current_save.investigation.accused_suspect_id;
			var killer = InvestigationManager.instance.GetKiller();
			var killer_id = killer.passenger.id;

			// On the last night, if a suspect was accused (id not 0) and that suspect is not the
			// killer, a passenger built from cop_object with its encounter at index 5 is forced.
			// All other selection is then skipped.
			if (save.is_the_last_night && acc_id != 0 && acc_id != killer_id)
			{
				var cop_data = Configurator.instance.game_props.cop_object;
				var encounter_to_play = cop_data.encounters[5];
				var dead_guy = new PassengerObject(cop_data);

				_forced_passenger = new AppearanceForcedPassenger(dead_guy, encounter_to_play, false, 0f, true);
			}
			else
			{
				// Check narrative forced passengers
				for (int j = 0; j < forced_narratives.Count && _forced_passenger == null; j++)
				{
					ForcedNarrativePassengerBehaviourScript narrative = forced_narratives[j];

					for (int i = 0; i < narrative.appearance_config.Count; i++)
					{
						// A config matches only on its night and at its exact met count; for
						// example, night_count 2 with passenger_count 3 fires on night 2 after
						// three encounters.
						if (narrative.appearance_config[i].night_count == save.night_id && save.encounter_met_count == narrative.appearance_config[i].passenger_count)
						{
							// On-map entries become selectable icons; the others become the forced
							// passenger that appears without being picked.
							if (narrative.appearance_config[i].is_on_map)
							{
								_displayed_passengers.Add(new AppearancePassenger(
									new PassengerObject(narrative.passenger),
									narrative.passenger.encounters[narrative.appearance_config[i].encounter_id]));
							}
							else
							{
								if (narrative.appearance_config[i].encounter_id < 0 || narrative.appearance_config[i].encounter_id >= narrative.passenger.encounters.Count)
								{
									Debug.LogError("Asked forced encounter ID is not valid. Can't continue with forced passenger ID: " + narrative.passenger.id + " with no encounter ID: " + narrative.appearance_config[i].encounter_id);
								}

								_forced_passenger = new AppearanceForcedPassenger(
									new PassengerObject(narrative.passenger),
									narrative.passenger.encounters[narrative.appearance_config[i].encounter_id],
									false, 0f, false);
							}

							// Only the first matching config of each narrative is used.
							break;
						}
					}
				}

				if (_forced_passenger == null && _displayed_passengers.Count == 0)
				{
					//Generic encounters
					bool is_backup = false;
					var encounters = PassengersFlowMatrix.FetchNext(12, false, is_backup);
					// A refetch happens when nothing came back, when all results are forced, or
					// when three or fewer are non-forced. For example, 5 results with 2 non-forced
					// trigger it. The second call passes true, and its results are appended to the
					// first list.
					bool refetch_new_passengers = encounters == null
						|| encounters.Count == 0
						|| encounters.All(p => p.passenger.is_forced_passenger)
						|| encounters.Count(p => !p.passenger.is_forced_passenger) <= 3;

					if (encounters == null)
					{
						encounters = new List<PassengersFlowMatrix.FetchResult>();
					}

					if (refetch_new_passengers)
					{
						Debug.LogWarning("Flow Matrix: not enough new passengers was found OR no non-forced passengers left. Fecthing new ones.");

						var new_encounters = PassengersFlowMatrix.FetchNext(12, true, is_backup);
						if (new_encounters != null)
						{
							encounters.AddRange(new_encounters);
						}

						if (encounters.Count == 0)
						{
							Debug.LogError("Flow Matrix: no passengers was found, at all. :(");
							// Leaves all three selections empty, so Enter goes on with no
							// passenger icons.
							return;
						}
					}

					// Random.Range(0,100) gives 0..99, so the roll passes for 75..99 (25%), or for
					// 25..99 (75%) after a refetch. A pass makes the first forced result the
					// potential forced passenger.
					if (Random.Range(0, 100) >= 75 - (refetch_new_passengers ? 50 : 0))
					{
						for (int i = 0; i < encounters.Count; i++)
						{
							if (encounters[i].passenger.is_forced_passenger)
							{
								_potential_forced_passenger = new AppearanceForcedPassenger(encounters[i]);
								break;
							}
						}
					}

					// The int overload excludes 12, so count is 7..11. Forced and null results
					// inside the first count entries are skipped, so fewer may be shown: for
					// example, count 9 with 6 results stops after 6.
					var count = Random.Range(7, 12);
					for (int i = 0; i < count; i++)
					{
						if (i < encounters.Count)
						{
							var enc = encounters[i];

							if (enc != null && enc.passenger != null && !enc.passenger.is_forced_passenger)
							{
								_displayed_passengers.Add(new AppearancePassenger(enc.passenger, enc.passenger.encounters[enc.encounter_index]));
							}
						}
						else
						{
							break;
						}
					}
				}
			}

			if (_forced_passenger != null)
			{
				Debug.Log("Forced Passenger: " + _forced_passenger.passenger.display_name);
			}
			else if (_displayed_passengers.Count > 0)
			{
				var text = "Displaying " + _displayed_passengers.Count + " passengers: \n";

				foreach (AppearancePassenger passenger in _displayed_passengers)
				{
					text += "- " + passenger.passenger.display_name + " (" + passenger.encounter.id + ")\n";
				}

				Debug.Log(text);

				if (_potential_forced_passenger != null)
				{
					Debug.Log("Potential Forced Passenger: " + _potential_forced_passenger.passenger.display_name);
				}
				else
				{
					Debug.Log("No Potential Forced Passenger");
				}
			}
			else
			{
				Debug.LogError("No passenger to display :(");
			}
		}

		/// <summary>
		/// The climax check comes first. It flags the climax and returns before anything is shown
		/// or subscribed, so the first Update moves on to GameFlowClimaxRoaming.
		/// </summary>
		public void Enter()
		{
			var cur_save = SaveManager.instance.current_save;
			if (cur_save.investigation.accused_suspect_id > 0 && cur_save.current_night.encounter_met_count == Configurator.instance.game_props.encounter_count_before_gameclimax)
			{
				_game_climax_ready = true;
				return;
			}

			if (cur_save.is_freeroaming && SaveManager.instance.current_save is SaveSlotFreeRoam)
			{
				(SaveManager.instance.current_save as SaveSlotFreeRoam).RefreshFreeRoam();
			}

			ViewportResizer.instance.ShowMap(ViewportResizer.TransitionType.BeginNight, false);

			_room_available = false;
			// Must run before DisplayMapIcons, which builds passenger icons from
			// _displayed_passengers.
			GetNextPassengers();

			CameraHolder.instance.FocusDefault();
			DisplayMapIcons();
			CarManager.instance.SetMaxSpeed(Configurator.instance.game_props.car_props.roaming_speed);

			PointsOfInterestManager.instance.OnPoISelected += OnPoISelected;
			PointsOfInterestManager.instance.OnPoIFocused += OnPoIFocused;
			PointsOfInterestManager.instance.OnPoILostFocus += OnPoILostFocus;
			MapVisualizer.instance.cam_controller.StartObjectTracking(CarManager.instance, MapVisualizer.instance.cam_controller.camera_props.default_zoom_ratio);

			_next_timeline_tick = Configurator.instance.game_props.roaming_tick_delay;
			CarManager.instance.OnPathFound += OnPathFound;

			// Checked before the intro, so if the block limit was already reached, the first
			// Update after the intro returns GameFlowDayOutro.
			CheckTimeOver();

			if (!_game_climax_ready)
			{
				GameFlow.instance.ShowTimelines(0.15f);
				_intro_over = false;
				// The callback runs once the icons have been shown: it enables camera control, the
				// panel, input and the cursor, and only then lets Update proceed.
				PointsOfInterestManager.instance.ShowIcons(true, delegate
				{
					MapVisualizer.instance.ActivateCamControl();

					RoamingPanel.instance.CheckUnlocks();
					RoamingPanel.instance.Show();

					InputManager.instance.EnableInput();
					CursorBehaviour.instance.UnlockCursor();
					CursorBehaviour.instance.ShowCursor();

					_intro_over = true;
				});
			}
		}

		/// <summary>
		/// Stores the car position in the save, removes both path meshes, hides icons according to
		/// the climax flag, and removes the same four handlers Enter added.
		/// </summary>
		public void Exit()
		{
			SaveManager.instance.current_save.SaveCarPosition(CarManager.instance.GetWorldPosition());

			ClearPath(ref _preview_path_meshgenerator);
			ClearPath(ref _path_meshgenerator);

			PointsOfInterestManager.instance.HideIcons(!_game_climax_ready);
			RoamingPanel.instance.Hide();

			PointsOfInterestManager.instance.OnPoISelected -= OnPoISelected;
			PointsOfInterestManager.instance.OnPoIFocused -= OnPoIFocused;
			PointsOfInterestManager.instance.OnPoILostFocus -= OnPoILostFocus;

			CarManager.instance.OnPathFound -= OnPathFound;
		}

		/// <summary>
		/// Clears the previous passenger, encounter, node, clue and path, then dispatches on the
		/// icon's concrete type. Plain icons such as the room pass only their PoI type.
		/// </summary>
		void OnPoISelected(PointOfInterestIcon icon)
		{
			if (icon == null)
			{
				Debug.LogError("Null Icon selected");
				return;
			}

			if (!icon.is_selectable)
			{
				return;
			}

			_current_path = null;
			_selected_passenger = null;
			_selected_encounter = null;
			_selected_node = null;
			_selected_clue = null;

			if (icon is MapPassengerIcon)
			{
				var p_icon = icon as MapPassengerIcon;
				Debug.Log("Passenger selected: " + p_icon.passenger.display_name);
				OnMapPassengerSelected(p_icon.passenger, p_icon.encounter, p_icon.node);
			}
			else if (icon is GasStationIcon)
			{
				var gs_icon = icon as GasStationIcon;
				Debug.Log("Gas Station selected");
				OnGasStationSelected(gs_icon.gas_station, icon.node);
			}
			else if (icon is InvestigationIcon)
			{
				var poi_icon = icon as InvestigationIcon;
				Debug.Log("Investigation Location selected: " + poi_icon.investigation_data.key);
				OnInvestigationSelected(poi_icon.investigation_data, icon.node);
			}
			else
			{
				Debug.Log("Node selected: " + icon.PoI_Type);
				OnPoISelected(icon.PoI_Type, icon.node);
			}
		}

		void OnMapPassengerSelected(PassengerObject passenger, PassengerEncounter encounter, Node node)
		{
			_selected_passenger = passenger;
			_selected_encounter = encounter;
			OnPoISelected(EPoIType.Passenger, node);
		}

		void OnGasStationSelected(GasStationObject station, Node node)
		{
			_selected_station = station;
			OnPoISelected(EPoIType.GasStation, node);
		}

		void OnInvestigationSelected(InvestigationPoI clue, Node node)
		{
			_selected_clue = clue;
			OnPoISelected(EPoIType.Investigation, node);
		}

		/// <summary>
		/// Acts only on the hover preview path. It does nothing until a path exists, and it ignores
		/// a node that is neither the path's last node nor within 10 units of it. If the car
		/// already sits on the node, only the selection is stored and the next Update treats it as
		/// an arrival.
		/// </summary>
		void OnPoISelected(EPoIType poi_type, Node node)
		{
			if (_last_path_found == null)
			{
				return;
			}

			if (_last_path_found.node_path[_last_path_found.node_path.Length - 1] != node
			&& Vector2.Distance(_last_path_found.node_path[_last_path_found.node_path.Length - 1].position, node.position) > 10)
			{
				return;
			}

			_selected_node = node;
			_selected_poi = poi_type;

			if (!IsCloseToSelectedNode())
			{
				CursorBehaviour.instance.InstantiatePulseCursor();

				// Turns the preview into the driven route: the preview mesh is removed and the
				// same path is redrawn with the solid material.
				_current_path = _last_path_found;
				ClearPath(ref _preview_path_meshgenerator);
				DisplayPath(_current_path, ref _path_meshgenerator);
				CarManager.instance.PlanTravel(_current_path, true);

				if (_current_path != null)
				{
					_random_narrative = null;
					// Random.value lies in [0,1], so this is about a 25% chance to queue a
					// narrative that Update plays partway along a long drive.
					if (Random.value >= 0.75f)
					{
						_random_narrative = Configurator.instance.game_props.narrative_texts.GetRandomRoamingNarrative();
					}

					CarManager.instance.SetPathMeshGenerator(_path_meshgenerator);
					CarManager.instance.StartCar();
					MapVisualizer.instance.cam_controller.StartObjectTracking(CarManager.instance, MapVisualizer.instance.cam_controller.camera_props.default_zoom_ratio);
					_path_meshgenerator.Flash(0.25f);
				}
			}
		}

		/// <summary>
		/// Removes the preview and friction whichever icon lost focus; the -1 time stops the
		/// periodic path requests in Update.
		/// </summary>
		void OnPoILostFocus(PointOfInterestIcon icon)
		{
			if (focused_icon == icon)
			{
				focused_icon = null;
				focused_icon_time = -1;
			}

			CursorBehaviour.instance.ChangeCursorType(ECursorType.regular);
			ClearPath(ref _preview_path_meshgenerator);

			InputManager.instance.Actions.SetFriction(false);
		}

		/// <summary>
		/// Unselectable icons get no cursor change and no path request; the path arrives later
		/// through OnPathFound.
		/// </summary>
		void OnPoIFocused(PointOfInterestIcon icon)
		{
			if (icon.is_selectable)
			{
				focused_icon = icon;
				focused_icon_time = Time.time;

				CursorBehaviour.instance.ChangeCursorType(ECursorType.focused);
				CarManager.instance.FindPathToPoint(icon.node.game_position);

				InputManager.instance.Actions.SetFriction(true);
			}
		}

		void OnPathFound(NavigationPath path)
		{
			// Paths reported while no icon is focused are dropped, so a late result cannot redraw
			// a preview after the cursor has left.
			if (focused_icon != null)
			{
				_last_path_found = path;
				DisplayPath(path, ref _preview_path_meshgenerator, true);
			}
		}

		/// <summary>
		/// The checks run in a fixed priority order, and the first state returned wins: climax,
		/// intro wait, time use, time over, empty tank, arrival or forced deviation, timed forced
		/// passenger, panel actions, random narrative, and periodic path requests.
		/// </summary>
		public IGameFlowState Update()
		{
			if (_game_climax_ready)
			{
				return new GameFlowClimaxRoaming();
			}

			if (!_intro_over)
			{
				return null;
			}

			float travel_time_modifier = SaveManager.instance.current_save.is_freeroaming ? 0f : 1f;

			if (!SaveManager.instance.current_save.is_freeroaming)
			{
				//Check the car is currently traveling, if yes do not consume slide without travel
				if (!CarManager.instance.is_traveling)
				{
					// A parked car still uses time, but at 1% speed: a tick delay of 2 seconds
					// takes 200 seconds while standing still.
					travel_time_modifier = 0.01f;
				}

				//If we have reached a certain ratio, then we become more optimistic (free room hint)
				if (!_room_available && TimelineManager.instance.GetFreeBlocksPercent(ENightScene.Taxi) <= Configurator.instance.game_props.timeline_ratio_room_trigger)
				{
					PointsOfInterestManager.instance.AddRoom(false, true);
					_room_available = true;
				}

				//Consume time
				_next_timeline_tick -= ELLEDEX.Utils.TimeManager.instance.delta_time * travel_time_modifier;
				// Each tick takes roaming_tick_value from the Taxi timeline and the same value
				// from gas, refreshes the gauge, restarts the countdown and re-checks the block
				// limit.
				if (_next_timeline_tick <= 0)
				{
					var v = Configurator.instance.game_props.roaming_tick_value;
					TimelineManager.instance.Consume(Configurator.instance.game_props.roaming_tick_value, ENightScene.Taxi);
					SaveManager.instance.current_save.ConsumeGasFromBlocks(v);
					GasTankPanel.instance.UpdateDisplay();
					_next_timeline_tick = Configurator.instance.game_props.roaming_tick_delay;

					CheckTimeOver();
				}
			}

			if (_time_over)
			{
				return new GameFlowDayOutro();
			}

			if (!SaveManager.instance.current_save.is_freeroaming && SaveManager.instance.current_save.gas <= 0)
			{
				Debug.Log("OUT OF GAS");
				return new GameFlowOutOfGas(RoamingPanel.instance.dialog_display, _stations);
			}

			if (_selected_node != null)
			{
				//is near target
				if (!CarManager.instance.is_traveling && IsCloseToSelectedNode())
				{
					ClearPath(ref _preview_path_meshgenerator);
					ClearPath(ref _path_meshgenerator);

					_selected_node = null;

					Debug.Log("Just arrived to " + _selected_poi);

					if (_selected_passenger != null)
					{
						if (_selected_passenger.is_forced_passenger || SaveManager.instance.current_save.is_freeroaming)
						{
							return new GameFlowForcedPassengerAppearance(new AppearanceForcedPassenger(_selected_passenger, _selected_encounter, true));
						}

						return new GameFlowPassengerSelection(_selected_passenger, _selected_encounter);
					}

					switch (_selected_poi)
					{
						case EPoIType.Room:return new GameFlowDayOutro();

						case EPoIType.GasStation: return new GameFlowGasStation(_selected_station);

						case EPoIType.Investigation: return new GameFlowInvestigationlocation(_selected_clue);

						default:
							Debug.LogError("Nothing to do when arriving to " + _selected_poi);
							return null;
					}
				}
				else //has to deviate
					if (_potential_forced_passenger != null && CarManager.instance.is_traveling)
				{
					NavigationPath path = CarManager.instance.current_path;

					// A potential forced passenger interrupts only drives of at least 500 units
					// and only after a quarter of them: on an 800-unit path, from 200 units on.
					if (path.distance >= 500 && CarManager.instance.traveled_ratio >= 0.25f)
					{
						return new GameFlowForcedPassengerAppearance(_potential_forced_passenger);
					}
				}
			}
			else if (_forced_passenger != null)
			{
				// The timed forced passenger is checked only while no destination is selected.
				if (ELLEDEX.Utils.TimeManager.instance.game_time >= _forced_passenger.time_trigger)
				{
					return new GameFlowForcedPassengerAppearance(_forced_passenger);
				}
			}

			//Check radio, newspaper and cigaret actions
			if (RoamingPanel.instance != null && RoamingPanel.instance.is_visible)
			{
				// Any action hides the panel, but only the radio and newspaper actions return a
				// new state here.
				if (RoamingPanel.instance.action != ERoamingAction.none)
				{
					RoamingPanel.instance.Hide();
				}

				switch (RoamingPanel.instance.action)
				{
					case ERoamingAction.listen_to_radio:return new GameFlowRoamingRadioListening(RoamingPanel.instance.dialog_display);
					case ERoamingAction.read_newspaper:return new GameFlowRoamingNewspaper(RoamingPanel.instance.dialog_display);
				}
			}

			//Check radio, newspaper and cigaret random
			if (_random_narrative != null && CarManager.instance.is_traveling && CarManager.instance.traveled_ratio > 0.3f)
			{
				if (CarManager.instance.current_path != null && CarManager.instance.current_path.distance >= 400)
				{
					RoamingPanel.instance.dialog_display.StartDialogExternal(_random_narrative, 5f);
					_random_narrative = null;
				}
			}

			//Path recalculation
			if (focused_icon != null && focused_icon_time != -1 && Time.time - focused_icon_time >= 1 && focused_icon.node != _selected_node)
			{
				CarManager.instance.FindPathToPoint(focused_icon.node.game_position);
				focused_icon_time = Time.time;
			}

			return null;
		}

		void VisitSelectedNode() //not used anywhere so far
		{
		}

		void DisplayMapIcons()
		{
			// The generator is seeded with the slot index, so each slot gets the same sequence of
			// gas station prices every time the map is shown.
			var prng = new System.Random(SaveManager.instance.current_save.slot_index);
			var save = SaveManager.instance.current_save.current_night;
			NightPaceConfig pace = null;

			if (!SaveManager.instance.current_save.is_freeroaming)
			{
				pace = PointsOfInterestManager.instance.GetPaceConfig(save.night_id, save.encounter_played_count);
			}
			else
			{
				// Free roaming uses a fixed pace that shows only the radio and passengers.
				pace = new NightPaceConfig
				{
					gas_stations = false,
					newspaper = false,
					radio = true,
					pois = false,
					passengers = true
				};
			}

			// When no pace config is found, nothing is created and the icon lists keep their old
			// contents.
			if (pace != null)
			{
				//Gas stations
				_stations.Clear();
				if (pace.gas_stations)
				{
					foreach (var loc in Configurator.instance.game_props.gas_station_props.stations)
					{
						var st_array = new EGasStationPrices[] { EGasStationPrices.Regular, EGasStationPrices.Low, EGasStationPrices.High };
						var st = st_array[prng.Next(st_array.Length)];
						var icon = PointsOfInterestManager.instance.CreateGasStation(new GasStationObject(st, MapSettings.instance.settings.WorldToGamePosition(loc.world_position)));
						_stations.Add(icon);
					}
				}

				//Clues
				_clues.Clear();
				if (pace.pois)
				{
					var clues = InvestigationManager.instance.GetInvestigationPoIs();
					foreach (var cl in clues)
					{
						var icon = PointsOfInterestManager.instance.CreateInvestigation(cl, InvestigationManager.instance.IsPoIVisited(cl.key));
						_clues.Add(icon);
					}
				}

				//Passengers
				_passenger_icons.Clear();
				if (pace.passengers)
				{
					int index = 0;
					foreach (AppearancePassenger apassenger in _displayed_passengers)
					{
						var current_world_pos = CarManager.instance.GetPosition();
						// index counts the shown passengers in order and is passed to the icon
						// manager with each one.
						var icon = PointsOfInterestManager.instance.AddPassengerForEncounter(apassenger.passenger, apassenger.encounter, index);
						_passenger_icons.Add(icon);
						index++;
					}
				}
			}
		}

		public void DrawGizmos()
		{

		}

		/// <summary>
		/// Takes the field by ref so the caller's field becomes null, letting later checks see that
		/// no mesh is drawn.
		/// </summary>
		void ClearPath(ref NavigationPathMeshGenerator gen)
		{
			if (gen != null)
			{
				gen.Clear();
				gen = null;
			}
		}

		void DisplayPath(NavigationPath path, ref NavigationPathMeshGenerator gen, bool preview = false)
		{
			// The old mesh is removed before a new one is built, so only one mesh exists per
			// field.
			ClearPath(ref gen);

			var mat = preview ? Configurator.instance.game_props.map_agent_props.path_material_preview : Configurator.instance.game_props.map_agent_props.path_material;
			gen = new NavigationPathMeshGenerator(_last_path_found, CarManager.instance.transform.parent, mat);
		}

		public void OnStopAsked()
		{

		}

		bool IsCloseToSelectedNode()
		{
			// The car counts as arrived only when it is within 0.01 units of the node's game
			// position.
			return _selected_node != null && Vector2.Distance(CarManager.instance.GetPosition(), _selected_node.game_position) < 0.01f;
		}

		/// <summary>
		/// Sets _time_over once the night's taxi blocks reach the configured maximum; it never does
		/// so in free roaming, and the flag is never cleared for this instance.
		/// </summary>
		void CheckTimeOver()
		{
			if (SaveManager.instance.current_save.is_freeroaming)
			{
				return;
			}

			var save = SaveManager.instance.current_save.current_night;
			if (save.taxi_block_count >= Configurator.instance.game_props.taxi_max_blocks)
			{
				_time_over = true;
			}
		}
	}
}
