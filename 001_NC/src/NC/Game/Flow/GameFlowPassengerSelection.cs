/*
 * Shows a ride offer for a potential passenger on the map and waits for the player's choice. Enter
 * starts a path search from the car to the encounter's dropoff. OnPathFound draws a preview route,
 * frames the camera on it, builds the DialogEncounter and shows the selection window with a cost
 * preview, or searches again after a failure. Update polls the encounter state: acceptance, or
 * free roaming, charges time and gas and goes to GameFlowDialog. Refusal, ten failed searches or a
 * missing passenger return to GameFlowRoaming.
 */
using NC.Car;
using NC.Dialogs;
using NC.Dialogs.Display;
using NC.Extensions;
using NC.I18N;
using NC.Inputs;
using NC.Map;
using NC.Map.Navigation;
using NC.Map.UI;
using NC.Map.Visualizer;
using NC.Music;
using NC.Passengers;
using NC.Save;
using NC.Timeline;
using NC.UI;
using NC.Utils;
using Pathfinding;
using UnityEngine;
using static NC.Passengers.PassengerEncounter;

namespace NC.Game.Flow {
    public class GameFlowPassengerSelection : IGameFlowState {

        PassengerObject _potential_passenger = null;
        PassengerEncounter _encounter = null;
        Vector2 _pickup_point = Vector2.zero;
        Vector2 _dropoff_point = Vector2.zero;
        PassengerLocationData _dropoff_data;
        NavigationPath _path = null;
        NavigationPathMeshGenerator _path_meshgen = null;
        DialogEncounter _dialog_encounter = null;
        Configurator _configurator = null;
        PassengerEncounter _potential_encounter = null;
        /// <summary>
        /// Failed searches so far; at 10 the retries stop and Update returns to roaming.
        /// </summary>
        int _failed_path = 0;
        // Timeline cost, randomized between 0.5 and 1.5
        float _timeline_to_use = 1f;

        public GameFlowPassengerSelection(PassengerObject potential_passenger, PassengerEncounter potential_encounter) {
            _potential_passenger = potential_passenger;
            _potential_encounter = potential_encounter;

            _configurator = Configurator.instance;
            if(_configurator == null || _configurator.game_props == null) {
                Debug.LogError($"Configurator is not valid.");
            }
        }

        public EGameFlowState GetStateType() {
            return EGameFlowState.passenger_selection;
        }

        public void Enter() {
			// Without both a passenger and an encounter nothing is set up; a missing passenger
			// makes Update return to roaming at once.
			if (_potential_passenger != null && _potential_encounter != null) {
				MapVisualizer.instance.ReleaseCamControl();
				_failed_path = 0;
				FindPath();
				InputManager.instance.Actions.OnLastInputTypeChanged += OnLastInputTypeChanged;
				// Applies the cursor state for the current device right away; the handler ignores
				// its argument.
				OnLastInputTypeChanged(InControl.BindingSourceType.None);
                // FindPath has just set _pickup_point, so the met encounter is stored at the car's
                // position.
                SaveManager.instance.current_save.current_night.SaveMetEncounter(_potential_passenger, _pickup_point);
			}
        }

        private void OnLastInputTypeChanged(InControl.BindingSourceType t) {
            if (!InputManager.instance.Actions.IsMouseKeyboard()) {
                CursorBehaviour.instance.HideCursor();
            }
            else {
                CursorBehaviour.instance.ShowCursor();
            }
        }

        private void FindPath() {

            // Pickup point is current car position in the map
            _pickup_point = CarManager.instance.GetPosition();

            // Drop off point is needs to be fetched from current _encounter destination
            _dropoff_point = Vector2.zero;
            var map_settings = MapSettings.instance.settings;
            // Dropoff area, in order: the configured airport location with a small radius, then
            // the encounter's own dropoff location if set, else a 6000 radius around the world
            // origin.
            if (_potential_encounter.is_going_airport) {
                _dropoff_data = new PassengerLocationData(PassengerEncounter.eLocationType.dropoff);
                _dropoff_data.position_world = _configurator.game_props.airport_location_props.location.world_position;
                // Airport's circle around node is big enough around the node
                _dropoff_data.radius_world = map_settings.GameToWorldSize(0.004f);
            }
            else if (_potential_encounter.dropoff_location.is_set) {
                _dropoff_data = _potential_encounter.dropoff_location;
            }
            else {
                // There's no dropoff_location, meaning we can go to any POI. We default to a radius around the center of the map
                _dropoff_data = new PassengerLocationData(PassengerEncounter.eLocationType.dropoff);
                _dropoff_data.position_world = Vector2.zero;
                _dropoff_data.radius_world = 6000f;
            }

            _dropoff_point = _dropoff_data.GetPosition();

            // Check if pickup and dropoff point have been successfully find in the current set location
            if (_pickup_point != Vector2.zero && _dropoff_point != Vector2.zero) {
                MapNavigator.instance.FindPath(_pickup_point, _dropoff_point, OnPathFound);
            }
            else {
                // Create a path based on a random node
                MapNavigator.instance.FindPath(CarManager.instance.GetPosition(), MapNavigator.instance.GetRandomNode().game_position, OnPathFound);
            }
        }

        /// <summary>
        /// Path search callback; a null path counts a failure and starts a new search, so at most
        /// 10 searches are made before Update gives up.
        /// </summary>
        private void OnPathFound(Path p) {
            if (p != null) {
                _path = p.ToNavigationPath();
                _path_meshgen = new NavigationPathMeshGenerator(_path, null, Configurator.instance.game_props.map_agent_props.path_material_preview);
                var cam = MapVisualizer.instance.cam_controller;
                if (cam != null) {
                    cam.StopObjectTracking();
                    cam.ZoomTo(_path_meshgen.mesh_bounds);
                }
                // The icon is placed relative to the map's world center, and the 2D offset becomes
                // 3D by swapping Y and Z.
                MapVisualizer.instance.ShowDestinationIcon(((_path.destination.world_position - MapSettings.instance.settings.superloop_data.world_center)).ToVector3SwapYZ());
                bool is_first_meeting = !SaveManager.instance.current_save.HasMetPassenger(_potential_passenger.id);
                _dialog_encounter = new DialogEncounter(_potential_passenger, _potential_encounter, is_first_meeting, _path, _dropoff_data);
                DialogModalWindows.instance.passenger_selection.ShowSelectionProperties(_dialog_encounter, false);
                // This same value is previewed here and, if the ride is accepted, consumed from
                // both timeline and gas in Update; an offset of 0.2 gives 1.2 blocks.
                _timeline_to_use = _timeline_to_use + UnityEngine.Random.Range(-0.5f, 0.5f);
                TimelineManager.instance.PreviewConsume(_timeline_to_use, ENightScene.Taxi);
            }
            else {
                _failed_path++;
                if (_failed_path < 10) {
                    FindPath();
                }
            }
        }

        public void Exit() {
            InputManager.instance.Actions.OnLastInputTypeChanged -= OnLastInputTypeChanged;
            if (_path_meshgen != null) {
                _path_meshgen.Clear();
            }
        }

        public IGameFlowState Update() {
            
			// Something's wrong we couldn't find a suitable path
			if (_potential_passenger == null || _failed_path >= 10) {
                if (_failed_path >= 10) {
                    // We couldn't find any valid path mygod this is terrible
                    Debug.Log($"Unable to find suitable path for passenger. Going back to roaming.");
                }
                return new GameFlowRoaming();
            }

            if (_dialog_encounter != null) {
                // Free roaming skips the choice and counts as an acceptance; every decision first
                // cancels the cost preview.
                if (_dialog_encounter.state != eEncounterState.undecided || SaveManager.instance.current_save.is_freeroaming) {
                    TimelineManager.instance.CancelPreview();
                    if (_dialog_encounter.state == eEncounterState.accepted || SaveManager.instance.current_save.is_freeroaming) {
                        // UI SFX
                        MusicManager.instance.PlayEventRef(Configurator.instance.game_props.sound_props.ui_validate_sfx);
                        PointsOfInterestManager.instance.DestroyIcon(_potential_passenger);
                        TimelineManager.instance.Consume(_timeline_to_use, ENightScene.Taxi);
                        SaveManager.instance.current_save.ConsumeGasFromBlocks(_timeline_to_use);
                        GasTankPanel.instance.UpdateDisplay();
                        // The found path is handed on to the dialog state; Exit clears only the
                        // preview mesh.
                        return new GameFlowDialog(_dialog_encounter, _path, false, false);
                    }
                    else if (_dialog_encounter.state == eEncounterState.refused) {
                        // UI SFX
                        MusicManager.instance.PlayEventRef(Configurator.instance.game_props.sound_props.ui_validate_sfx);
                        MapVisualizer.instance.HideDestinationIcon();
                        return new GameFlowRoaming();
                    }
                }
            }
            return null;
        }

        public void DrawGizmos() {}
        public void OnStopAsked() {}
    }
} 
