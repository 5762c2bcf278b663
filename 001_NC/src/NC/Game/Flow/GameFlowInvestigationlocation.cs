/*
 * Handles a stop at an investigation point of interest. The constructor looks up the clue for the
 * point's key. Enter halts the car and its state machine, opens the location panel with the point
 * and clue, records the visit, charges the configured timeline blocks and starts the point's
 * ambient sound and music. When the panel raises its completion event, the next Update returns
 * GameFlowRoaming. Exit stops and removes those sounds, restarts the car state machine and shows
 * the timeline again.
 */
using NC.Car;
using NC.Timeline;
using NC.Save;
using NC.Music;
using NC.UI;
using NC.Investigation;
using NC.GasStation.UI;
using System;
using NC.Inputs;

namespace NC.Game.Flow {
    public class GameFlowInvestigationlocation : IGameFlowState {
        InvestigationClue       _clue           = null;
        InvestigationPoI        _data           = null;
        InvestigationLocationPanel _panel       = null;
        bool _is_leaving = false;


        public GameFlowInvestigationlocation(InvestigationPoI data) {
            _data = data;
            _clue = InvestigationManager.instance.investigation.GetClue(data.key);
        }
        public EGameFlowState GetStateType() {
            return EGameFlowState.investigation_location;
        }

        public void Enter() {
            _is_leaving = false;
            CarManager.instance.StopCar();
            CarManager.instance.StopCarStateMachine();

            // The panel is looked up in the scene on each Enter, and Enter uses it at once, so one
            // must be present.
            _panel = UnityEngine.Object.FindObjectOfType<InvestigationLocationPanel>();
            _panel.OnInvestigationCompleted += OnInvestigationCompleted;
            _panel.Show(_data, _clue);

            InvestigationManager.instance.VisitInvestigationPoI(_data.key);

            TimelineManager.instance.Consume(Configurator.instance.game_props.investigation_location_blocks_cost, ENightScene.Taxi);
            // Tracks left from an earlier point are removed first, so each name refers only to
            // this point's track; a point without a ref gets no track under that name.
            MusicManager.instance.RemoveSound("poi_music");
            MusicManager.instance.RemoveSound("poi_ambiant");

            if(MusicManager.instance != null && !string.IsNullOrEmpty(_data.ambiant_ref)) {
                MusicManager.instance.AddSound("poi_ambiant", _data.ambiant_ref);
            }
            if (MusicManager.instance != null && !string.IsNullOrEmpty(_data.music_ref)) {
                MusicManager.instance.AddSound("poi_music", _data.music_ref);
            }

            MusicManager.instance.PlaySound("poi_ambiant");
            MusicManager.instance.PlaySound("poi_music");

            TimelineManager.instance.Hide();
            GasTankPanel.instance.Hide();
            InputManager.instance.Actions.OnLastInputTypeChanged += InputChanged;

            // manually call input changed callback to show the gamepad cursor
            InputChanged(InputManager.instance.Actions.LastInputType);
        }

        public void Exit() {
            InputManager.instance.Actions.OnLastInputTypeChanged -= InputChanged;
            MusicManager.instance.StopSound("poi_ambiant");
            MusicManager.instance.StopSound("poi_music");
            MusicManager.instance.RemoveSound("poi_music");
            MusicManager.instance.RemoveSound("poi_ambiant");

            CarManager.instance.StartCarStateMachine();
            TimelineManager.instance.Show();
        }

        private void OnInvestigationCompleted() {
            // Unsubscribes at once, so later completion events from the same panel no longer reach
            // this state.
            _panel.OnInvestigationCompleted -= OnInvestigationCompleted;
            _is_leaving = true;
        }

        public IGameFlowState Update() {
            if (_is_leaving) {
                return new GameFlowRoaming();
            }
            return null;
        }

        public void DrawGizmos() {}

        public void OnStopAsked() {}

        /// <summary>
        /// Mouse and keyboard get a visible, unlocked cursor; every other device gets it hidden and
        /// locked.
        /// </summary>
        private void InputChanged(InControl.BindingSourceType obj) {
            if (InputManager.instance.Actions.IsMouseKeyboard()) {
                CursorBehaviour.instance.ShowCursor();
                CursorBehaviour.instance.UnlockCursor();
            }
            else {
                CursorBehaviour.instance.HideCursor();
                CursorBehaviour.instance.LockCursor();
            }
        }
    }
}
