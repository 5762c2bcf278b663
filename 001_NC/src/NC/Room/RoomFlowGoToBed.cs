/*
 * Moves the room camera to the bed and decides how the night ends. The constructor finds the bed
 * spot in the shared spot list. Enter hides the cursor and action hints, raises only the bed
 * camera and sets the ambiance and music levels. From the night id, the difficulty and the
 * force_sleep argument, it then chooses between a cop call and the sleep dialog. Update waits
 * until the camera blend finishes. It then returns the cop-call state, first switching to the temp
 * save with a full gas tank on the pick-one night, or ends the room once the sleep dialog is over.
 */
using System.Collections.Generic;
using NC.Dialogs;
using NC.Dialogs.Display;
using NC.Game.Flow;
using NC.Investigation;
using NC.Save;
using NC.I18N;
using UnityEngine;

namespace NC.Room
{
    public class RoomFlowGoToBed : IGameFlowState
    {
        private bool _is_calling;
        private bool _call_complete;

        private DialogDisplay _dialog_display;
        private List<RoomSpotData> _spots;
        private RoomProperties _room_properties;
        private Cinemachine.CinemachineBrain _camera_brain;

        private RoomSpotData _my_spot;
        private bool _waiting_for_cam;

        private bool _goto_copcall;
        private bool _the_last_night;
        private bool _sleep_dialog_over;
        /// <summary>
        /// When true, the cop-call checks are skipped and the sleep dialog always plays.
        /// RoomFlowCopCall passes true, so a call never leads straight into another call.
        /// </summary>
        private bool _force_sleep;

        public RoomFlowGoToBed(DialogDisplay dialog_display, List<RoomSpotData> spots, RoomProperties room_properties, Cinemachine.CinemachineBrain camera_brain, bool force_sleep = false)
        {
            _dialog_display = dialog_display;
            _spots = spots;
            _room_properties = room_properties;
            _camera_brain = camera_brain;
            _force_sleep = force_sleep;

            foreach (RoomSpotData data in _spots)
            {
                // Keeps the first spot marked bed. If no spot is a bed, _my_spot stays null and
                // every camera gets the minimum priority in Enter.
                if (data.spot == ERoomSpot.bed)
                {
                    _my_spot = data;
                    break;
                }

                data.parallax.enabled = false;
            }
        }

        public void DrawGizmos()
        {

        }

        public void Enter()
        {
            UI.CursorBehaviour.instance.LockCursor();
            UI.CursorBehaviour.instance.HideCursor();
            RoomFlow.instance.actions_panel.Hide();

            // Raising only the bed camera starts a Cinemachine blend. _waiting_for_cam holds
            // Update back until IsBlending turns false.
            foreach (RoomSpotData data in _spots)
                data.camera.Priority = (data == _my_spot ? RoomFlow.CAM_MAX_PRIORITY : RoomFlow.CAM_MIN_PRIORITY);

            _waiting_for_cam = true;
            _sleep_dialog_over = false;

            int night_count = SaveManager.instance.current_save.current_night.night_id;

            _goto_copcall = false;
            RoomFlow.instance.HidePostItDown();
            RoomFlow.instance.HidePostItUp();

            if (_force_sleep == false)
            {
                // The suspect-night call also needs the difficulty's cop_help_night3 flag, but the
                // pick-one night always calls. Example: on that night, _the_last_night and
                // _goto_copcall both become true whatever the difficulty. With force_sleep, both
                // keep their false values.
                _goto_copcall |= (SaveManager.instance.current_save.difficulty.cop_help_night3 && night_count == _room_properties.night_count_calltrigger_suspect);
                _the_last_night = (night_count == _room_properties.night_count_calltrigger_pickone);
                _goto_copcall |= _the_last_night;
            }

            // The sleep dialog starts only when no call follows. Its callback is what later lets
            // Update end the room.
            if (_goto_copcall == false)
            {
                DialogTextI18N dialog = DialogTextI18N.GetLocalizedDialogContent(_room_properties.goto_sleep, LocalizationManager.instance.current_language);
                _dialog_display.StartDialogExternal(dialog.dialog_file, string.Empty, OnSleepDialogOver);
            }

            Music.MusicManager.instance.SetTrigger("room_ambiance", "Amb_Chambre_NoiseControl", 1f);

            // On night 6 the music layer controls keep their values. On every other night both
            // drop to 0.
            if (night_count != 6)
            {
                Music.MusicManager.instance.SetTrigger("room_music", "Music_Chambre_Variation_LayerControl", 0f);
                Music.MusicManager.instance.SetTrigger("room_music", "Music_Chambre_LayerControl", 0f);
            }
        }

        private void OnSleepDialogOver()
        {
            _sleep_dialog_over = true;
        }

        public void Exit()
        {

        }

        public IGameFlowState Update()
        {
            // Latches to false once the blend ends, and becomes true again only on the next Enter.
            if (_camera_brain.IsBlending == false && _waiting_for_cam == true)
                _waiting_for_cam = false;

            if (_waiting_for_cam == false)
            {
                if(_goto_copcall)
                {
                    if (_the_last_night)
                    {
                        // The switch happens before the refill, so the maximum gas is written to
                        // whatever current_save is after the switch.
                        SaveManager.instance.SwitchToTempSave();
                        SaveManager.instance.current_save.gas = SaveManager.instance.current_save.GetGasTankMax();
                    }

                    return new RoomFlowCopCall(_dialog_display, _spots, _room_properties, _camera_brain);
                }

                // Ending the night is left to RoomFlow.Terminate. This path returns null, so no
                // next game-flow state is chosen here.
                if (_sleep_dialog_over)
                    RoomFlow.instance.Terminate();
            }

            return null;
        }

        public EGameFlowState GetStateType()
        {
            return EGameFlowState.room_gotobed;
        }

        public void OnStopAsked()
        {
            
        }
        
    }
}
