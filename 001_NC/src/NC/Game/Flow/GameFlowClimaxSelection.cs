/*
 * Previews the climax ride for the accused passenger: it takes that passenger's climax encounter,
 * requests a route from the car to the encounter's dropoff, frames the route on the map and opens
 * the selection window. Enter starts an asynchronous path request. Its callback, OnPathFound,
 * builds the preview mesh and the DialogEncounter. Update polls that encounter and hands the same
 * path to GameFlowGameOutro once it is accepted. Null path results retry through FindPath. After
 * ten failures Update falls back to GameFlowClimaxRoaming. Exit removes the input-type handler
 * added in Enter and clears the preview mesh.
 */
using NC.Car;
using NC.UI;
using UnityEngine;
using NC.Passengers;
using NC.Dialogs;
using NC.Dialogs.Display;
using NC.Map;
using NC.Map.Navigation;
using NC.Map.Visualizer;
using NC.I18N;
using NC.Extensions;
using NC.Inputs;
using NC.Save;
using Pathfinding;
using Prompter.Runtime;
using InControl;

namespace NC.Game.Flow {
    public class GameFlowClimaxSelection : IGameFlowState {
        PassengerObject _potential_passenger;
        PassengerEncounter _encounter;
        Vector2 _pickup_point;
        Vector2 _dropoff_point;
        PassengerLocationData _dropoff_data;
        NavigationPath _path;
        NavigationPathMeshGenerator _path_meshgen;
        DialogEncounter _dialog_encounter;
        Configurator _configurator;
        PassengerEncounter _potential_encounter;
        /// <summary>
        /// Counts null path results since Enter. Reaching 10 stops the retries in OnPathFound and
        /// makes Update leave the state.
        /// </summary>
        int _failed_path;

        /// <summary>
        /// Uses the first encounter flagged is_climax. On a null passenger or no climax encounter
        /// it logs and returns early, so Enter does nothing and Update leaves for
        /// GameFlowClimaxRoaming.
        /// </summary>
        public GameFlowClimaxSelection (PassengerObject selected_passenger) {
            _potential_passenger = selected_passenger;
            if (_potential_passenger == null) {
                Debug.LogError("GameFlow Climax Passenger Selection can't find a valid accused suspect.");
                return;
            }
            _potential_encounter = null;
            for (int i = 0; i < _potential_passenger.encounters.Count; i++) {
                if (_potential_passenger.encounters[i].is_climax) {
                    _potential_encounter = _potential_passenger.encounters[i];
                    break;
                }
            }
            if (_potential_encounter == null) {
                Debug.LogError("Accused suspect (" + _potential_passenger.name + ") has no climax scene.");
                return;
            }
            _configurator = Configurator.instance;
            if (_configurator == null || _configurator.game_props == null) {
                Debug.LogError("Configurator is not valid.");
            }
        }

        public EGameFlowState GetStateType () {
            return EGameFlowState.passenger_selection_climax;
        }

        public void Enter () {
            // Mirrors the constructor's early returns. Without a passenger and a climax encounter,
            // nothing is requested or subscribed, and the event removal in Exit is still valid C#.
            if (_potential_passenger != null && _potential_encounter != null) {
                MapVisualizer.instance.ReleaseCamControl();
                _failed_path = 0;
                FindPath();
                InputManager.instance.Actions.OnLastInputTypeChanged += OnLastInputTypeChanged;
                // Calls the handler once with BindingSourceType.None so the cursor matches the
                // current input device before any change event fires.
                OnLastInputTypeChanged(BindingSourceType.None);
            }
        }

        private void OnLastInputTypeChanged (BindingSourceType t) {
            // The argument is ignored. The device is read from InputManager: mouse and keyboard
            // show the cursor, and any other device hides it.
            if (!InputManager.instance.Actions.IsMouseKeyboard()) {
                CursorBehaviour.instance.HideCursor();
            }
            else {
                CursorBehaviour.instance.ShowCursor();
            }
        }

        /// <summary>
        /// Picks the dropoff in priority order. The configured airport location comes first when
        /// the encounter goes to the airport, then the encounter's own dropoff when set, and
        /// otherwise a zone centred on the world origin with radius 6000. The route always starts
        /// at the car's current position.
        /// </summary>
        void FindPath () {
            _pickup_point = CarManager.instance.GetPosition();
            _dropoff_point = Vector2.zero;
            var settings = MapSettings.instance.settings;
            if (_potential_encounter.is_going_airport) {
                _dropoff_data = new PassengerLocationData(PassengerEncounter.eLocationType.dropoff);
                _dropoff_data.position_world = _configurator.game_props.airport_location_props.location.world_position;
                // 0.004 is a game-space size, turned into a world-space radius by GameToWorldSize.
                _dropoff_data.radius_world = settings.GameToWorldSize(0.004f);
            } else if (_potential_encounter.dropoff_location.is_set) {
                _dropoff_data = _potential_encounter.dropoff_location;
            } else {
                _dropoff_data = new PassengerLocationData(PassengerEncounter.eLocationType.dropoff);
                _dropoff_data.position_world = Vector2.zero;
                _dropoff_data.radius_world = 6000f;
            }
            _dropoff_point = _dropoff_data.GetPosition();

            // A zero vector on either end counts as no position. The request then targets a random
            // navigation node from the car, so a route request is still made.
            if (_pickup_point != Vector2.zero && _dropoff_point != Vector2.zero) {
                MapNavigator.instance.FindPath(_pickup_point, _dropoff_point, OnPathFound);
            } else {
                MapNavigator.instance.FindPath(CarManager.instance.GetPosition(), MapNavigator.instance.GetRandomNode().game_position, OnPathFound);
            }
        }
        /// <summary>
        /// Runs when the path request completes. A non-null path is converted and drawn with the
        /// preview material (no parent transform). Camera tracking stops, the camera zooms to the
        /// mesh bounds and a destination icon is placed. The DialogEncounter built here is the
        /// object Update watches.
        /// </summary>
        void OnPathFound (Path p) {
            if (p != null) {
                _path = p.ToNavigationPath();
                _path_meshgen = new NavigationPathMeshGenerator(_path, null, Configurator.instance.game_props.map_agent_props.path_material_preview);
                MapCameraController camctrl = MapVisualizer.instance.cam_controller;
                if (camctrl != null) {
                    camctrl.StopObjectTracking();
                    camctrl.ZoomTo(_path_meshgen.mesh_bounds, 2f);
                }
                // The destination is made relative to the superloop world center before being
                // turned into a 3D map position.
                MapVisualizer.instance.ShowDestinationIcon((_path.destination.world_position - MapSettings.instance.settings.superloop_data.world_center).ToVector3SwapYZ(0f));

                // first_met is true when the save has no record of meeting this passenger yet.
                bool first_met = SaveManager.instance.current_save.HasMetPassenger(_potential_passenger.id) ? false : true;
                _dialog_encounter = new DialogEncounter(_potential_passenger, _potential_encounter, first_met, _path, _dropoff_data);
                DialogModalWindows.instance.passenger_selection.ShowSelectionProperties(_dialog_encounter);
            } else {
                // Each null path counts as a failure and triggers a new request. At most ten
                // requests run in total: the tenth failure reaches 10, starts no retry, and Update
                // then switches to GameFlowClimaxRoaming.
                _failed_path++;
                if (_failed_path < 10) {
                    FindPath();
                }
            }
        }

        public void Exit () {
            InputManager.instance.Actions.OnLastInputTypeChanged -= OnLastInputTypeChanged;
            // The mesh only exists if a path was found, so it may be null here.
            if (_path_meshgen != null) {
                _path_meshgen.Clear();
                _path_meshgen = null;
            }
        }

        public IGameFlowState Update () {
            // Checked first on every call. An invalid setup or ten failed paths leaves for
            // roaming, and the failure log is written only in the path case.
            if (_potential_passenger == null || _potential_encounter == null || _failed_path >= 10) {
                if (_failed_path >= 10) {
                    Debug.LogError("Unable to find path for climax.");
                }
                return new GameFlowClimaxRoaming();
            }
            // _dialog_encounter stays null until OnPathFound succeeds, so acceptance can only be
            // seen after a route exists. On acceptance the validate sound plays and the
            // passenger's point-of-interest icon is removed.
            if (_dialog_encounter != null && _dialog_encounter.state != eEncounterState.undefined && _dialog_encounter.state == eEncounterState.accepted) {
                NC.Music.MusicManager.instance.PlayEventRef(Configurator.instance.game_props.sound_props.ui_validate_sfx);
                PointsOfInterestManager.instance.DestroyIcon(_potential_passenger);
                return new GameFlowGameOutro(_path);
            }
            return null;
        }

        public void DrawGizmos () {
        }

        public void OnStopAsked () {
        }
    }
}
