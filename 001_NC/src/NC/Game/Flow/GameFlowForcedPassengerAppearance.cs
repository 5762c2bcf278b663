/*
 * Handles a passenger who appears without being chosen. It records the meeting at the car's
 * position, builds a DialogEncounter and hands it to GameFlowDialog as a forced ride. When the
 * passenger is on the map or the save is free-roaming, Enter requests a route to the encounter's
 * dropoff, or to a zone centred on the world origin with radius 6000 when none is set. OnPathFound
 * then builds the encounter with that path. Otherwise the encounter is built at once without a
 * path. Update polls for the encounter and passes on the passenger's game-over flag.
 */
using NC.Map;
using NC.UI;
using UnityEngine;
using NC.Car;
using NC.Dialogs;
using NC.Dialogs.Display;
using NC.Cutscenes;
using NC.Passengers;
using NC.Map.Navigation;
using NC.Map.Visualizer;
using NC.Save;
using NC.Timeline;
using NC.Inputs;
using NC.Extensions;
using NC.Cameras;

namespace NC.Game.Flow {
    public class GameFlowForcedPassengerAppearance : IGameFlowState {
        AppearanceForcedPassenger _forced_passenger;
        NavigationPath _path;
        DialogEncounter _dialog_encounter;
        Configurator _configurator;
        PassengerLocationData _dropoff_data;
        /// <summary>
        /// Starts at 1 and is shifted by a random amount in -0.5..0.5 when a route is requested,
        /// ending between 0.5 and 1.5.
        /// </summary>
        float _timeline_to_use = 1f;

        public GameFlowForcedPassengerAppearance (AppearanceForcedPassenger forced_passenger) {
            _forced_passenger = forced_passenger;
            _configurator = Configurator.instance;
            if (_configurator == null || _configurator.game_props == null) {
                Debug.LogError("Configurator is not valid.");
            }
        }

        public EGameFlowState GetStateType () {
            return EGameFlowState.passenger_selection;
        }

        public void Enter () {
            // The car view transition runs on every entry, before the passenger and encounter are
            // checked.
            ViewportResizer.instance.ShowCar(ViewportResizer.TransitionType.PassengerForced);
            if (_forced_passenger.passenger != null && _forced_passenger.encounter != null) {
                // SAVE POSITION TO KEEP ON GOING:
                Vector2 pos_pickup = CarManager.instance.GetPosition();
                // The pickup point is the car's position at the moment of entry, saved with the
                // met encounter.
                SaveManager.instance.current_save.current_night.SaveMetEncounter(_forced_passenger.passenger, pos_pickup);

                MapVisualizer.instance.ReleaseCamControl();


                if (_forced_passenger.is_on_map || SaveManager.instance.current_save.is_freeroaming) {
                    Vector2 pos_dropoff = Vector2.zero;
                    var settings = MapSettings.instance.settings;
                    if (_forced_passenger.encounter.dropoff_location.is_set) {
                        _dropoff_data = _forced_passenger.encounter.dropoff_location;
                    } else {
                        _dropoff_data = new PassengerLocationData(PassengerEncounter.eLocationType.dropoff);
                        _dropoff_data.position_world = Vector2.zero;
                        _dropoff_data.radius_world = 6000f;
                    }
                    pos_dropoff = _dropoff_data.GetPosition();
                    _timeline_to_use += UnityEngine.Random.Range(-0.5f, 0.5f);

                    // A zero vector on either end counts as no position, and the request then
                    // targets a random navigation node from the car.
                    if (pos_pickup != Vector2.zero && pos_dropoff != Vector2.zero) {
                        MapNavigator.instance.FindPath(pos_pickup, pos_dropoff, OnPathFound);
                    } else {
                        MapNavigator.instance.FindPath(CarManager.instance.GetPosition(), MapNavigator.instance.GetRandomNode().game_position, OnPathFound);
                    }
                } else {
                    // first_met is true when the save has no record of this passenger. The
                    // encounter built here carries no path, so GameFlowDialog later receives a
                    // null _path.
                    bool first_met = SaveManager.instance.current_save.HasMetPassenger(_forced_passenger.passenger.id) ? false : true;
                    _dialog_encounter = new DialogEncounter(_forced_passenger.passenger, _forced_passenger.encounter, first_met);
                }
            }
        }

        /// <summary>
        /// A null result leaves _dialog_encounter unset, and no new request is made.
        /// </summary>
        void OnPathFound (Pathfinding.Path p) {
            if (p != null) {
                _path = p.ToNavigationPath();
                bool first_met = SaveManager.instance.current_save.HasMetPassenger(_forced_passenger.passenger.id) ? false : true;
                _dialog_encounter = new DialogEncounter(_forced_passenger.passenger, _forced_passenger.encounter, first_met, _path, _dropoff_data);
            }
        }

        public void Exit () {
        }

        public IGameFlowState Update () {
            // A null passenger leads straight back to roaming. Otherwise the state stays until an
            // encounter exists, then starts a forced GameFlowDialog with the path, which may be
            // null.
            if (_forced_passenger.passenger == null) {
                return new GameFlowRoaming();
            }

            if (_dialog_encounter != null) {
                return new GameFlowDialog(_dialog_encounter, _path, true, _forced_passenger.is_game_over);
            }
            return null;
        }

        public void DrawGizmos () {
        }

        public void OnStopAsked () {
        }
    }
}
