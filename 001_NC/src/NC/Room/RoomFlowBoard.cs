/*
 * Handles the room's investigation-board spot as a flow state on top of the shared
 * investigation-spot logic. On Enter it plays a zoom sound, takes the spot's logic as a board, and
 * subscribes to its suspect focus events. Those events open or close the suspect details popup. A
 * focus that arrives while the camera is still moving is remembered and replayed when the camera
 * transition ends. Update lets the base class decide first. It then switches to the desk once a
 * spot transition has finished loading, or goes to bed with a zoom-out sound. Exit removes the
 * event handlers added in Enter.
 */
using System.Collections.Generic;
using DG.Tweening;
using NC.Dialogs.Display;
using NC.Investigation;
using UnityEngine;

namespace NC.Room
{
    public class RoomFlowBoard : RoomFlowInvestigationSpot
    {
        /// <summary>
        /// Cast from the spot's investigation logic in Enter, so that logic must be a
        /// RoomInvestigationBoard or the cast throws.
        /// </summary>
        private RoomInvestigationBoard _board;

        /// <summary>
        /// Set by OnSpotTransitionLoadingComplete and read by the next Update, which returns the
        /// desk state.
        /// </summary>
        private bool _goto_desk;


        public RoomFlowBoard(DialogDisplay dialog_display, List<RoomSpotData> spots, RoomProperties room_properties, Cinemachine.CinemachineBrain camera_brain) : base(dialog_display, spots, room_properties, camera_brain)
        {
        }

        public override ERoomSpot spot_type
        {
            get
            {
                return ERoomSpot.board;
            }
        }

        public override void Enter()
        {
            base.Enter();

            _goto_desk = false;

            Music.MusicManager.instance.PlayOneShot("board_zoom");

            _board = (RoomInvestigationBoard)_my_spot.investigation_logic;
            // These handlers are removed in Exit. The two must stay paired, or the board keeps
            // calling a state that is no longer current.
            _board.OnSuspectFocus += OnSuspectFocus;
            _board.OnSuspectLostFocus += OnSuspectLostFocus;
        }

        public override void Exit()
        {
            base.Exit();

            _board.OnSuspectFocus -= OnSuspectFocus;
            _board.OnSuspectLostFocus -= OnSuspectLostFocus;
        }

        public override Game.Flow.IGameFlowState Update()
        {
            // The base class is checked first, so its transition wins over the desk and bed checks
            // below.
            Game.Flow.IGameFlowState new_state = base.Update();
            if (new_state != null)
                return new_state;

            // Desk is tested before bed, so if both flags are set in the same frame the desk wins.
            if (_goto_desk)
                return new RoomFlowDesk(_dialog_display, _spots, _room_properties, _camera_brain);

            if (_goto_bed)
            {
                Music.MusicManager.instance.PlayEventRef(Configurator.instance.game_props.sound_props.room_zoom_out);
                return new RoomFlowGoToBed(_dialog_display, _spots, _room_properties, _camera_brain, false);
            }

            return null;
        }

        private void OnSuspectSelected(BoardItemSuspect suspect)
        {

        }

        private void OnSuspectFocus(BoardItemSuspect suspect)
        {
            // While the camera is still blending, the popup is not shown. The suspect is stored
            // and shown later from CameraTransitionOver. A newer focus overwrites it, and a lost
            // focus clears it.
            if (_waiting_for_cam == true)
            {
                _item_to_select = suspect;
                return;
            }

            _item_to_select = null;
            _board.popup_details_suspect.SetContent(suspect);
            _board.popup_details_suspect.Show();
        }

        private void OnSuspectLostFocus(BoardItemSuspect suspect)
        {
            _item_to_select = null;
            _board.popup_details_suspect.Hide();
        }

        /// <summary>
        /// The suspect still waiting to be shown once the camera settles, or null when there is
        /// none.
        /// </summary>
        private BoardItemSuspect _item_to_select;

        protected override void DisplayActions(bool show_transition)
        {
            if (show_transition == false)
            {
                RoomFlow.instance.actions_panel.Show(InControl.InputControlType.Action2, "UI.CAR.ROAM.ENDNIGHT");
            }
            else
            {
                // spot_type always returns board here, so the transition label resolves to
                // UI.ROOM.TRANSITION.DESK.
                RoomFlow.instance.actions_panel.Show(InControl.InputControlType.Action1,
                                                     "UI.ROOM.TRANSITION." + (spot_type == ERoomSpot.desk ? "BOARD" : "DESK"),
                                                     InControl.InputControlType.Action2,
                                                     "UI.CAR.ROAM.ENDNIGHT");
            }
        }

        protected override void CameraTransitionOver()
        {
            base.CameraTransitionOver();

            // Replays a focus that arrived during the blend, after the base transition handling
            // has run.
            if (_item_to_select != null)
                OnSuspectFocus(_item_to_select);

            RoomFlow.instance.ShowPostItDown();
        }

        protected override void OnSpotTransitionLoadingComplete()
        {
            base.OnSpotTransitionLoadingComplete();

            // Only raises the flag. The state swap happens in the next Update, so GameFlow runs
            // Exit and Enter in order.
            _goto_desk = true;
            RoomFlow.instance.HidePostItDown();
        }

        public override Game.Flow.EGameFlowState GetStateType()
        {
            return Game.Flow.EGameFlowState.room_board;
        }
    }
}
