/*
 * Handles the room's desk spot, where documents are analysed, as a flow state built on the shared
 * investigation-spot logic. The constructor links the desk logic's loading events to the cursor's
 * fill indicator. When the fill finishes, the desk logic is told to complete its selection. Update
 * lets the base class decide first. It then switches to the board state if a transition is
 * pending, copies the desk's board request into that pending flag, and otherwise goes to bed with
 * a zoom-out sound. The action hints shown depend on whether mouse and keyboard are in use.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using NC.Inputs;
using NC.Game.Flow;

namespace NC.Room
{
    public class RoomFlowDesk : RoomFlowInvestigationSpot
    {
        /// <summary>
        /// Set by a finished spot transition or copied from the desk's board_requested. It is acted
        /// on at the start of the next Update.
        /// </summary>
        private bool _goto_board;

        public RoomFlowDesk(Dialogs.Display.DialogDisplay dialog_display, List<RoomSpotData> spots, RoomProperties room_properties, Cinemachine.CinemachineBrain camera_brain) : base(dialog_display, spots, room_properties, camera_brain)
        {
            // A loading start shows a cursor fill for the given duration, and a clear cancels that
            // fill. These handlers are attached at construction, not in Enter.
            _my_spot.investigation_logic.OnStartLoading += OnAnalysisStarted;
            _my_spot.investigation_logic.OnClearLoading += OnAnalysisCanceled;
        }

        public override ERoomSpot spot_type
        {
            get
            {
                return ERoomSpot.desk;
            }
        }

        private void OnAnalysisStarted(float duration)
        {
            // The analysis completes only when the cursor fill ends, because OnAnalysisComplete
            // runs as the fill's callback.
            UI.CursorBehaviour.instance.StartFillLoading(duration, OnAnalysisComplete);
        }

        private void OnAnalysisCanceled()
        {
            UI.CursorBehaviour.instance.ClearLoading();
        }

        public override void Enter()
        {
            base.Enter();

            _goto_board = false;

            Music.MusicManager.instance.PlayOneShot("table_zoom");
        }

        protected override void CameraTransitionOver()
        {
            base.CameraTransitionOver();

            RoomFlow.instance.ShowPostItUp();
        }

        public override void Exit()
        {
            base.Exit();

            _my_spot.investigation_logic.OnStartLoading -= OnAnalysisStarted;
        }

        public override IGameFlowState Update()
        {
            IGameFlowState new_state = base.Update();
            if (new_state != null)
                return new_state;

            // Tested before board_requested is read, so a request seen this frame switches one
            // frame later. If bed is also requested in that frame, the bed check below wins first.
            if (_goto_board)
                return new RoomFlowBoard(_dialog_display, _spots, _room_properties, _camera_brain);

            // The cast throws if the spot's logic is not a RoomInvestigationDesk.
            _goto_board = ((RoomInvestigationDesk)_my_spot.investigation_logic).board_requested;

            if (_goto_bed)
            {
                Music.MusicManager.instance.PlayEventRef(Configurator.instance.game_props.sound_props.room_zoom_out);
                return new RoomFlowGoToBed(_dialog_display, _spots, _room_properties, _camera_brain, false);
            }

            return null;
        }

        protected override void OnSpotTransitionLoadingComplete()
        {
            base.OnSpotTransitionLoadingComplete();

            // Only raises the flag, so the switch to the board goes through the next Update.
            _goto_board = true;
            RoomFlow.instance.HidePostItUp();
        }

        protected override void DisplayActions(bool show_transition)
        {
            // Mouse and keyboard users also get a scroll hint on LeftStickX. Gamepad users see
            // only the transition and end-night actions.
            bool is_mouse_keyboard = InputManager.instance.Actions.IsMouseKeyboard();

            if (show_transition == false)
            {
                if (is_mouse_keyboard)
                    RoomFlow.instance.actions_panel.Show(InControl.InputControlType.LeftStickX, "UI.ROOM.DOCUMENTS.SCROLL", InControl.InputControlType.Action2, "UI.CAR.ROAM.ENDNIGHT");
                else
                    RoomFlow.instance.actions_panel.Show(InControl.InputControlType.Action2, "UI.CAR.ROAM.ENDNIGHT");
            }
            else
            {
                if (is_mouse_keyboard)
                {
                    // spot_type always returns desk here, so both transition labels resolve to
                    // UI.ROOM.TRANSITION.BOARD.
                    RoomFlow.instance.actions_panel.Show(InControl.InputControlType.LeftStickX, "UI.ROOM.DOCUMENTS.SCROLL",
                                                     InControl.InputControlType.Action1,
                                                     "UI.ROOM.TRANSITION." + (spot_type == ERoomSpot.desk ? "BOARD" : "DESK"),
                                                     InControl.InputControlType.Action2,
                                                     "UI.CAR.ROAM.ENDNIGHT"
                                                    );
                }
                else
                {
                    RoomFlow.instance.actions_panel.Show(InControl.InputControlType.Action1,
                                                    "UI.ROOM.TRANSITION." + (spot_type == ERoomSpot.desk ? "BOARD" : "DESK"),
                                                    InControl.InputControlType.Action2,
                                                    "UI.CAR.ROAM.ENDNIGHT"
                                                   );
                }
            }
        }

        /// <summary>
        /// Called when the cursor fill finishes. It is the only place shown where the desk logic is
        /// told its selection is complete.
        /// </summary>
        private void OnAnalysisComplete()
        {
            _my_spot.investigation_logic.OnSelectionComplete();
        }

        public override EGameFlowState GetStateType()
        {
            return EGameFlowState.room_desk;
        }
    }

}
