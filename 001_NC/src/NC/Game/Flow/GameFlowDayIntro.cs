/*
 * Starts a night. It removes the intro panel, hides the HUD, marks the night as in the taxi,
 * optionally plays a wake-up dialog, places the car and runs the day intro before handing over to
 * GameFlowRoaming. Enter resets the flags and starts the wake-up dialog on every night except
 * night 1. Update waits for OnWakeUpOver when that dialog was started. It then locks input and
 * cursor, warps the car and starts IntroDayPanel. It returns GameFlowRoaming only after
 * OnIntroSequenceOver has fired.
 */
using NC.Map;
using NC.UI;
using UnityEngine;
using NC.Car;
using NC.Save;
using NC.Timeline;
using NC.Inputs;
using NC.Cameras;
using NC.I18N;
using NC.Roaming.UI;
using NC.Passengers;
using NC.Music;

namespace NC.Game.Flow {
    public class GameFlowDayIntro : IGameFlowState {
        bool _intro_sequence_started;
        bool _accused_suspect;
        bool _intro_sequence_over;
        bool _waiting_for_wake_up;
        bool _wake_up_over;

        public GameFlowDayIntro () {
        }

        public EGameFlowState GetStateType () {
            return EGameFlowState.day_intro;
        }

        public void Enter () {
            Object.Destroy(IntroGamePanel.instance.gameObject);
            InputManager.instance.EnableInput();
            GasTankPanel.instance.Hide();
            TimelineManager.instance.Hide();
            RoamingPanel.instance.Hide();

            // Resetting every flag here keeps Update's wait logic correct each time the state is
            // entered.
            _intro_sequence_over = _waiting_for_wake_up = _wake_up_over = _intro_sequence_started = false;
            SaveManager.instance.current_save.current_night.SetInTaxi();

            int night_nb = SaveManager.instance.current_save.current_night.night_id;
            Debug.Log("NIGHT " + night_nb);
            TimelineManager.instance.UpdateDisplay(false);
            SoundProperties sound_props = Configurator.instance.game_props.sound_props;

            // Wait for common data to be loaded:
            CommonDataManager.Load(CommonSaveReady);

            // Night 1 skips the wake-up dialog, so _waiting_for_wake_up stays false and Update
            // starts the intro on its first call. On other nights input and a visible, unlocked
            // cursor let the player go through the dialog.
            if (SaveManager.instance.current_save.current_night.night_id != 1) {
                InputManager.instance.EnableInput();
                CursorBehaviour.instance.ShowCursor();
                CursorBehaviour.instance.UnlockCursor();
                RoamingPanel.instance.dialog_display.StartDialogExternal(Configurator.instance.game_props.narrative_wakeup.GetWakupContent(), "", OnWakeUpOver);
                _waiting_for_wake_up = true;
            }

            // Si essence trop basse, remettre à niveau avant de commencer
            if (SaveManager.instance.current_save.gas < SaveManager.instance.current_save.GetGasTankMax() * 0.1f) {
                // Example: with a tank max of 50 and 3 gas left, the threshold is 5, so gas is
                // raised to 5. A level at or above 5 is left as is.
                SaveManager.instance.current_save.gas = SaveManager.instance.current_save.GetGasTankMax() * 0.1f;
            }
        }

        /// <summary>
        /// Only reports a failed load; a successful load needs no further action here.
        /// </summary>
        void CommonSaveReady (bool ready) {
            if (!ready) {
                Debug.LogError("Couldn't load common save. Can't start the night.");
                return;
            }
        }

        void OnIntroSequenceOver () {
            _intro_sequence_over = true;
        }

        public void Exit () {
        }

        public IGameFlowState Update () {
            if (!_intro_sequence_started) {
                // Proceeds when no wake-up dialog was started or it has already finished.
                if (!_waiting_for_wake_up || _wake_up_over) {
                    InputManager.instance.DisableInput();
                    CursorBehaviour.instance.HideCursor();
                    CursorBehaviour.instance.LockCursor();
                    Node n = null;
                    // A saved car position takes priority. Otherwise one configured start location
                    // is picked at random, since the integer Random.Range excludes its upper
                    // bound. Either point is snapped to the closest map-network node.
                    if (SaveManager.IsLoaded && SaveManager.instance.current_save.car_has_position) {
                        n = MapSettings.instance.settings.map_network.GetClosestNodeWorld(SaveManager.instance.current_save.car_saved_position);
                    }
                    else {
                        PoILocation[] locations = Configurator.instance.game_props.start_location_props.locations;
                        Vector2 start_point = locations[Random.Range(0, locations.Length)].world_position;
                        n = MapSettings.instance.settings.map_network.GetClosestNodeWorld(start_point);
                    }
                    // The car is warped only when a node was found, but the intro sequence starts
                    // either way.
                    if (n != null) {
                        CarManager.instance.WarpToNode(n);
                    }

                    IntroDayPanel.instance.StartIntroSequence(OnIntroSequenceOver);
                    _intro_sequence_started = true;
                }
            } else if (_intro_sequence_over) {
                return new GameFlowRoaming();
            }
            return null;
        }

        void OnWakeUpOver () {
            _wake_up_over = true;
        }

        public void DrawGizmos () {
        }

        public void OnStopAsked () {
        }
    }
}
