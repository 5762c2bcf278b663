/*
 * Ends a shift. It stops the car, plays end-of-shift music and ambiance, and shows the end-shift
 * panel through a fade. When the panel reports it is done, a balance of zero or less starts the
 * ruined ending dialog, after which Update moves to GameFlowGameOver(true). A positive balance
 * writes the save, and once that completes the state exits itself and loads the room scene. The
 * panel handler is added in Enter and removed the first time it fires.
 */
using UnityEngine;
using NC.UI;
using NC.Save;
using NC.Dialogs.Display;
using NC.Car;
using NC.Dialogs;
using NC.Utils;
using NC.Inputs;
using NC.Music;
using NC.Map;
using NC.Map.Visualizer;

namespace NC.Game.Flow {
    public class GameFlowDayOutro : IGameFlowState {
        EndShiftPanel _endshift_panel;
        bool _waiting_for_money_dialog = false;
        bool _money_game_over = false;
        DialogDisplay _dialog_display;

        public GameFlowDayOutro () {

        }

        public EGameFlowState GetStateType () {
            return EGameFlowState.day_outro;
        }

        public void Enter () {
            CarManager.instance.ClearTravel(true);
            CarManager.instance.StopCarStateMachine();
            // Both are looked up by type in the loaded scene each time the state is entered.
            _dialog_display = Object.FindObjectOfType<DialogDisplay>();
            _endshift_panel = Object.FindObjectOfType<EndShiftPanel>();
            CursorBehaviour.instance.HideCursor();
            StartSounds();

            _money_game_over = false;

            // The reveal is added only when the night reached the taxi block limit without playing
            // any encounter.
            if (SaveManager.instance.current_save.current_night.taxi_block_count >= Configurator.instance.game_props.taxi_max_blocks && SaveManager.instance.current_save.current_night.encounter_played_count == 0) {
                CommonDataManager.passidex_save.AddSystemReveal(13);
            }

            _endshift_panel.OnEndShiftDisplayOver += OnEndShiftDisplayOver;
            // Show is deferred to the callback passed to FadeInOut.
            GameFlow.instance.FadeInOut(() => {
                _endshift_panel.Show();
            });

        }

        void OnEndShiftDisplayOver () {
            _endshift_panel.OnEndShiftDisplayOver -= OnEndShiftDisplayOver;
            SaveSlot current_save = SaveManager.instance.current_save;
            // Zero counts as ruined, as does any negative balance. Input and the cursor are
            // re-enabled so the player can go through the ending dialog, and OnDialogOverGameOver
            // sets the flag Update checks.
            if (current_save.money <= 0f) {
                TextAsset dialog = Configurator.instance.game_props.narrative_ending.GetRuinedNarrative();
                _dialog_display.StartDialogExternal(dialog, string.Empty, OnDialogOverGameOver);
                _endshift_panel.Hide();
                InputManager.instance.EnableInput();
                CursorBehaviour.instance.UnlockCursor();
                CursorBehaviour.instance.ShowCursor();
            }
            else {


                // Exit runs inside the save callback, stopping the sounds and hiding the panel
                // before the scene load starts. Without a LoadingTransition only a warning is
                // logged.
                SaveManager.instance.Save(() => {
                    Exit();
                    if (LoadingTransition.instance != null) {
                        LoadingTransition.instance.LoadScene(Configurator.instance.game_props.scene_room);
                    }
                    else {
                        Debug.LogWarning("Loading transition not available.");
                    }
                });
            }

        }

        void OnDialogOverGameOver () {
            _money_game_over = true;
        }

        void StartSounds () {
            // The sounds are registered under the same names StopSounds uses, and only when the
            // Configurator is ready.
            if (MusicManager.instance != null && Configurator.is_ready) {
                MusicManager.instance.AddSound("endshift_music", Configurator.instance.game_props.sound_props.end_shift_music);
                MusicManager.instance.PlaySound("endshift_music");
                MusicManager.instance.AddSound("endshift_ambiance", Configurator.instance.game_props.sound_props.end_shift_ambiance);
                MusicManager.instance.PlaySound("endshift_ambiance");
            }
        }

        void StopSounds () {
            if (MusicManager.instance != null) {
                // ALLOWFADEOUT lets FMOD fade these two sounds out instead of cutting them.
                MusicManager.instance.StopSound("endshift_music", FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                MusicManager.instance.StopSound("endshift_ambiance", FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
        }

        public void Exit () {
            StopSounds();
            _endshift_panel.Hide();
        }

        public IGameFlowState Update () {
            if (_money_game_over) {
                return new GameFlowGameOver(true);
            }

            return null;
        }

        public void DrawGizmos () {
        }

        public void OnStopAsked () {
        }
    }
}
