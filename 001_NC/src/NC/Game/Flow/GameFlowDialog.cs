/*
 * Runs the in-taxi conversation for a DialogEncounter. The constructor builds the route mesh, and
 * Enter starts the passenger dialog and plans the car's travel along the encounter's path. Each
 * Update compares dialog and travel ratios, teleporting the car forward when the dialog leads and
 * pausing it when travel leads. At story end the encounter is recorded. Regular rides then wait
 * for the end-dialog receipt, which pays fare and tip, before saving and returning to
 * GameFlowRoaming. Forced rides save and leave at once. Exit undoes the subscription, mesh,
 * cutscene, music and travel set up here.
 */
using NC.Car;
using System.Collections.Generic;
using NC.UI;
using UnityEngine;
using NC.Passengers;
using NC.Dialogs;
using NC.Dialogs.Display;
using NC.Cutscenes;
using NC.Map;
using NC.Timeline;
using NC.Map.Visualizer;
using NC.I18N;
using NC.Music;
using NC.Save;
using NC.Utils;
using NC.Inputs;
using NC.Cameras;
using NC.Map.Navigation;
using Prompter.Runtime;

namespace NC.Game.Flow {
    public class GameFlowDialog : IGameFlowState {
        DialogEncounter _dialog_encounter;
        bool _story_over;
        bool _game_over;
        NavigationPathMeshGenerator _path_mesh_generator;
        Configurator _configurator;
        bool is_stopping_taxi;
        /// <summary>
        /// Seconds before a stopped car may be reconsidered for restarting. It counts down with
        /// TimeManager delta time while the receipt is not awaited.
        /// </summary>
        float _taxi_stop_cooldown;
        /// <summary>
        /// Target travel ratio of a pending teleport, or -1 when none is pending. While set, no new
        /// fast-travel teleport is triggered.
        /// </summary>
        float _teleporting = -1;
        bool _forced_passenger;
        bool _is_game_over;
        bool _wait_for_receipt;
        bool _has_receipt;
        /// <summary>
        /// Up to five recent player line lengths, one per distinct dialog depth, averaged to
        /// compare with the passenger's line.
        /// </summary>
        List<DialogLength> _dialog_lengths;
        /// <summary>
        /// Keeps the final jump to the end of the route to a single occurrence.
        /// </summary>
        bool _final_tp_done;

        public GameFlowDialog (DialogEncounter dialog_encounter, NavigationPath path_to_dest, bool forced_passenger = false, bool is_game_over = false) {
            _dialog_lengths = new List<DialogLength>();
            _dialog_encounter = dialog_encounter;
            _configurator = Configurator.instance;
            _forced_passenger = forced_passenger;
            _is_game_over = is_game_over;
            _teleporting = -1;
            if (_configurator == null || _configurator.game_props == null) {
                Debug.LogError("Configurator not valid.");
            }

            // The mesh is parented under the car's parent transform and handed to CarManager. Exit
            // clears it.
            _path_mesh_generator = new NavigationPathMeshGenerator(path_to_dest, CarManager.instance.transform.parent, Configurator.instance.game_props.map_agent_props.path_material);

            // used_destinations starts as an empty list for this ride.
            _dialog_encounter.encounter.used_destinations = new List<PassengerLocationData>();
            CarManager.instance.SetPathMeshGenerator(_path_mesh_generator);
        }

        public EGameFlowState GetStateType () {
            return EGameFlowState.dialog;
        }

        public void Enter () {
            TimelineManager.instance.Hide();
            GasTankPanel.instance.Hide();

            if (_dialog_encounter != null) {
                Debug.Log("PASSENGER encounter: " + _dialog_encounter.passenger.display_name + " (" + _dialog_encounter.passenger.id + ") " + _dialog_encounter.dialog.name);

                _wait_for_receipt = false;
                _has_receipt = false;

                CarManager.instance.SetMaxSpeed(Configurator.instance.game_props.car_props.dialog_speed);
                // The car view is shown only when Play returns a non-null result. OnStoryOver sets
                // the flag Update uses to end the ride.
                if (CarPassenger.instance.Play(_dialog_encounter, LocalizationManager.instance.current_language, OnStoryOver) != null) {
                    ViewportResizer.instance.ShowCar(ViewportResizer.TransitionType.DialogStart);
                }
                CarManager.instance.PlanTravel(_dialog_encounter.path, false);
                // Forced rides start the car and the driver animation immediately instead of
                // waiting for Update's pacing.
                if (_forced_passenger) {
                    CarManager.instance.StartCar();
                    CarManager.instance.driver_anim_manager.Drive();
                    // On the first busset ride, any NotificationToast in the scene is switched to
                    // silent.
                    if (_dialog_encounter.is_first_from_busset) {
                        NotificationToast toast = Object.FindObjectOfType<NotificationToast>();
                        if (toast != null) {
                            toast.SetSilent(true);
                        }
                    }
                }
                // The map camera follows the car with a factor of 0.85.
                MapVisualizer.instance.cam_controller.StartObjectTracking(CarManager.instance, 0.85f);
                InputManager.instance.OnInputHandlerChanged += ToggleCursor;
                if (InputManager.instance.Actions.IsController()) {
                    CursorBehaviour.instance.HideCursor();
                }
                CarManager.instance.CompleteStop();
            }
        }

        void ToggleCursor (InputActionSet input) {
            if (input.IsController()) {
                CursorBehaviour.instance.HideCursor();
            }
            else {
                CursorBehaviour.instance.ShowCursor();
            }
        }

        void OnStoryOver () {
            _story_over = true;
        }

        public void Exit () {
            InputManager.instance.OnInputHandlerChanged -= ToggleCursor;
            MapVisualizer.instance.HideDestinationIcon();
            if (_path_mesh_generator != null) {
                _path_mesh_generator.Clear();
                _path_mesh_generator = null;
            }
            CutscenePlayer.instance.StopCutscene(true);
            MusicManager.instance.StopSound("passenger_music", FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            CursorBehaviour.instance.ShowCursor();
            CarManager.instance.ClearTravel(true);
        }

        public IGameFlowState Update () {
            if (_wait_for_receipt) {
                if (_has_receipt) {
                    SaveManager.instance.Save();
                    return new GameFlowRoaming();
                }
            }
            else {
                if (_taxi_stop_cooldown > 0) {
                    _taxi_stop_cooldown -= ELLEDEX.Utils.TimeManager.instance.delta_time;
                }
                DialogLength player_lg = CarPassenger.instance.GetDialogLength(true);
                DialogLength passenger_lg = CarPassenger.instance.GetDialogLength(false);
                // A length is appended only when the player's dialog depth changes, so repeated
                // frames at one depth add nothing. The oldest entry is dropped once there are more
                // than five.
                if (_dialog_lengths.Count == 0 || _dialog_lengths[_dialog_lengths.Count - 1].depth != player_lg.depth) {
                    _dialog_lengths.Add(player_lg);
                }
                if (_dialog_lengths.Count > 5) {
                    _dialog_lengths.RemoveAt(0);
                }
                // Example: a player average of 20 words against a passenger length of 80 gives
                // dialog_ratio = 1 - 20/80 = 0.75. With no passenger words it stays -1 and is
                // clamped to 0.
                float dialog_ratio = -1;
                if (passenger_lg.words > 0) {
                    float resp_avg = 0;
                    for (int i = 0; i < _dialog_lengths.Count; i++) {
                        resp_avg += _dialog_lengths[i].words;
                    }
                    resp_avg /= _dialog_lengths.Count;
                    dialog_ratio = (1f - resp_avg / passenger_lg.words);
                }
                dialog_ratio = Mathf.Clamp(dialog_ratio, 0, 1f);

                float travel_ratio = Mathf.Clamp(CarManager.instance.traveled_ratio, 0, 1f);
                // Pacing only starts once three distinct depths have been recorded. It never runs
                // during the dialog intro.
                if (_dialog_lengths.Count >= 3) {
                    if (CarManager.instance.is_traveling) { // fast travel
                        if (dialog_ratio < 0 || dialog_ratio > 1f) {
                            Debug.LogError("Dialog GetLength error... Dialog % cannot be " + dialog_ratio);
                        } else if (!CarPassenger.instance.is_dialog_intro && _teleporting == -1) {
                            // The car teleports when the dialog leads travel by more than
                            // teleport_ratio_trigger after 10% of the route, or when the dialog is
                            // at 0.85 or more with travel at 0.8 or less. The target is
                            // dialog_ratio + 0.1. Example: with a trigger of 0.2, travel 0.3 and
                            // dialog 0.6, the lead is 0.3, so the car is sent to 0.7.
                            if (travel_ratio > 0.1f && (dialog_ratio - travel_ratio) > _configurator.game_props.car_props.teleport_ratio_trigger || (dialog_ratio >= 0.85f && travel_ratio <= 0.8f)) {
                                Debug.Log("Dialog: teleport car (travel=" + travel_ratio + " dialog=" + dialog_ratio + ")");
                                TeleportCar(dialog_ratio + 0.1f);
                            } else if (!is_stopping_taxi && (travel_ratio - dialog_ratio) > _configurator.game_props.car_props.teleport_ratio_trigger) {
                                Debug.Log("Dialog: stop car travel a bit (travel=" + travel_ratio + " dialog=" + dialog_ratio + ")");
                                is_stopping_taxi = true;
                                CarManager.instance.StopCar();
                                CarManager.instance.driver_anim_manager.Stop();
                                _taxi_stop_cooldown = 5f;
                            }
                        }
                    }
                    else if (is_stopping_taxi || !CarManager.instance.is_traveling) { // full stopped car
                        // Once the dialog reaches 0.8 while the car is not traveling, the car is
                        // sent to the end of the route, and only once.
                        if (dialog_ratio >= 0.80f && !_final_tp_done) {
                            _final_tp_done = true;
                            TeleportCar(1f);
                        }
                        else if (dialog_ratio < 0.8f && _taxi_stop_cooldown <= 0f) {
                            // After each cooldown the lead is checked again. If travel still leads
                            // by more than the trigger, the car waits another five seconds;
                            // otherwise travel resumes.
                            if (travel_ratio - dialog_ratio > _configurator.game_props.car_props.teleport_ratio_trigger) {
                                _taxi_stop_cooldown = 5f;
                            }
                            else {
                                Debug.Log("Dialog: resume car travel");
                                is_stopping_taxi = false;
                                CarManager.instance.StartCar();
                                CarManager.instance.driver_anim_manager.Drive();
                            }
                        }
                    }
                }

                // The end of the story is detected from the OnStoryOver flag or from the
                // encounter's finished state, and the encounter is recorded in both the night save
                // and the common data.
                if (_story_over || _dialog_encounter.state == eEncounterState.finished) {
                    Debug.Log("Dialog over: " + _dialog_encounter.dialog.name);
                    if (_forced_passenger) {
                        CarManager.instance.StopCar();
                    }
                    TimelineManager.instance.Show();
                    GasTankPanel.instance.Show();
                    SaveManager.instance.current_save.current_night.SaveVisitedEncounter(_dialog_encounter);
                    CommonDataManager.SaveEncounter(_dialog_encounter.passenger, _dialog_encounter.encounter);
                    if (!_forced_passenger) {
                        _wait_for_receipt = true;
                        // The receipt callback credits fare and tips under separate money
                        // categories and adds their sum to the wallet. The next Update then saves
                        // and returns to roaming.
                        DialogModalWindows.instance.end_dialog.ShowEndDialog(_dialog_encounter, () => {
                            _has_receipt = true;

                            SaveManager.instance.current_save.EarnMoney(_dialog_encounter.travel_data.fare, EMoneyCategory.Fare);
                            SaveManager.instance.current_save.EarnMoney(_dialog_encounter.travel_data.tip, EMoneyCategory.Tips);

                            WalletPanel.instance.AddToWallet(_dialog_encounter.travel_data.fare + _dialog_encounter.travel_data.tip);
                        });
                        ViewportResizer.instance.ShowMap(ViewportResizer.TransitionType.DialogEnd);
                    }

                    CarManager.instance.ClearTravel(false);

                    // Only forced rides reach this branch, because regular rides set
                    // _wait_for_receipt above. A first busset ride goes to
                    // GameFlowAfterFirstBusset. A game-over ride starts loading the main menu
                    // unless a load is already running, and still returns GameFlowRoaming.
                    if (_forced_passenger || !_wait_for_receipt) {
                        SaveManager.instance.Save();
                        if (_dialog_encounter.is_first_from_busset) {
                            return new GameFlowAfterFirstBusset();
                        }
                        else {
                            if (_is_game_over && !LoadingTransition.instance.is_loading) {
                                LoadingTransition.instance.LoadScene(NCScenes.eScenes.mainmenu);
                            }
                        }
                        return new GameFlowRoaming();
                    }
                }

            }
            return null;
        }

        /// <summary>
        /// With no cutscene playing, a random car-teleport cutscene starts, the car begins warping
        /// and the target is stored for OnTeleportCarVideoOver. If a cutscene is already playing,
        /// the car jumps to the ratio at once, stops warping and the pending target is cleared.
        /// </summary>
        private void TeleportCar (float dialog_ratio) {
            CutscenePlayer player = CutscenePlayer.instance;
            if (!player.is_playing) {
                CutsceneScript cutscene = player.PlayRandomCutscene(CutsceneHolderScript.CutsceneFilter.car_teleport, OnTeleportCarVideoOver, true);
                CarManager.instance.StartWarping();
                _teleporting = dialog_ratio;

                player.StartAutoStop(cutscene);
            } else {
                CarManager.instance.TravelToRatio(dialog_ratio);
                CarManager.instance.StopWarping();
                _teleporting = -1;
            }
        }

        void OnTeleportCarVideoOver (UnityEngine.GameObject source) {
            // Applies the stored target when the cutscene ends, clamped to 0..1, then clears it.
            // Example: a stored 1.05 (0.95 + 0.1) moves the car to ratio 1.
            if (_teleporting != -1) {
                DialogLength a = CarPassenger.instance.GetDialogLength(true);
                DialogLength b = CarPassenger.instance.GetDialogLength(false);
                CarManager.instance.TravelToRatio(Mathf.Clamp(Mathf.Abs(_teleporting), 0f, 1f));
                _teleporting = -1;
            }
        }

        public void DrawGizmos () {
        }

        public void OnStopAsked () {
        }
    }
}
