/*
 * Plays the phone call that some nights end with, then hands off to the next room state. On Enter
 * it frees the cursor and input and compares the save's night id with two trigger nights from the
 * room properties. That choice picks the localized dialog, its completion callback and the cop
 * music track. After the pick-one dialog a flag sends Update to the suspect-picking state. After
 * the suspect dialog a coroutine runs on RoomFlow: it turns the camera to the board, marks a
 * non-killer suspect as dismissed, then sets a flag that sends Update to bed with forced sleep.
 * Exit stops the cop music at once.
 */
using System.Collections;
using System.Collections.Generic;
using NC.Dialogs;
using NC.Dialogs.Display;
using NC.Game.Flow;
using NC.Save;
using UnityEngine;
using NC.Investigation;
using NC.Inputs;
using NC.UI;
using NC.Music;
using NC.I18N;

namespace NC.Room
{
    public class RoomFlowCopCall : IGameFlowState
    {
        private DialogDisplay _dialog_display;
        private RoomProperties _room_properties;
        private List<RoomSpotData> _spots;
        private Cinemachine.CinemachineBrain _camera_brain;

        /// <summary>
        /// Completion flags, set by a dialog callback or by the coroutine. Update turns them into
        /// the next state.
        /// </summary>
        private bool _state_over_pickone;
        private bool _state_over_phone_suspect;

        public RoomFlowCopCall(DialogDisplay dialog_display, List<RoomSpotData> spots, RoomProperties room_properties, Cinemachine.CinemachineBrain camera_brain)
        {
            _dialog_display = dialog_display;
            _room_properties = room_properties;
            _spots = spots;
            _camera_brain = camera_brain;
        }

        public void DrawGizmos()
        {
        }

        public void Enter()
        {
            CursorBehaviour.instance.ShowCursor();
            InputManager.instance.EnableInput();
            CursorBehaviour.instance.UnlockCursor();

            _state_over_phone_suspect = false;
            _state_over_pickone = false;

            int night_count = SaveManager.instance.current_save.current_night.night_id;

            DialogTextI18N dialog = null;
            System.Action callback = null;
 
            // The pick-one night is tested first, so it wins if both properties name the same
            // night. A night that matches neither leaves dialog null and only logs an error. No
            // flag is set then, and Update keeps returning null.
            if (night_count == _room_properties.night_count_calltrigger_pickone)
            {
                dialog = DialogTextI18N.GetLocalizedDialogContent(_room_properties.call_pick_one, LocalizationManager.instance.current_language);
                callback = OnDialogPickOneOver;

                // Room music stops and the cop track is registered under one key. Exit stops that
                // key, so both branches must use the same name.
                MusicManager.instance.StopSound("music_room");
                MusicManager.instance.AddSound("music_room_cop", Configurator.instance.game_props.sound_props.room_cop_music_day6);
                MusicManager.instance.PlaySound("music_room_cop");
            }
            else if (night_count == _room_properties.night_count_calltrigger_suspect)
            {
                dialog = DialogTextI18N.GetLocalizedDialogContent(_room_properties.call_phone_suspect, LocalizationManager.instance.current_language);
                callback = OnDialogPhoneSuspectOver;

                MusicManager.instance.StopSound("music_room");
                MusicManager.instance.AddSound("music_room_cop", Configurator.instance.game_props.sound_props.room_cop_music_day3);
                MusicManager.instance.PlaySound("music_room_cop");
            }

            if (dialog != null)
                _dialog_display.StartDialogExternal(dialog.dialog_file, string.Empty, callback);
            else
                Debug.LogError("Cop Dialog couldn't be found.");
        }

        private void OnDialogPhoneSuspectOver()
        {
            // The coroutine runs on RoomFlow's MonoBehaviour because this state is a plain class
            // and cannot start one itself.
            RoomFlow.instance.RunCoroutine(SuspectRemovedAnimation());
        }

        private IEnumerator SuspectRemovedAnimation()
        {
            // Only the board camera gets the maximum priority, so Cinemachine blends to it. The
            // suspect changes 2.5 s later.
            foreach (RoomSpotData data in _spots)
                data.camera.Priority = (data.spot == ERoomSpot.board ? RoomFlow.CAM_MAX_PRIORITY : RoomFlow.CAM_MIN_PRIORITY);

            yield return new WaitForSeconds(2.5f);

            // The board is looked up in the scene. Without one, the suspect's state is still
            // changed and only the on-board refresh is skipped.
            RoomInvestigationBoard board = GameObject.FindObjectOfType<RoomInvestigationBoard>();
            string suspect_id = InvestigationManager.instance.GetSuspectNonKiller().id;
            InvestigationSuspectData suspect = InvestigationManager.instance.SetSuspectState(suspect_id, EBoardItemState.DismissedByCop);
            if (board != null)
                board.RefreshSuspect(suspect);

            // After 2 more seconds the flag lets Update go to bed with force_sleep true.
            // RoomFlowGoToBed then skips its cop-call checks and plays the sleep dialog.
            yield return new WaitForSeconds(2f);

            _state_over_phone_suspect = true;
        }

        private void OnDialogPickOneOver()
        {
            _state_over_pickone = true;
        }

        public void Exit()
        {
            // IMMEDIATE stops the track without a fade-out.
            MusicManager.instance.StopSound("music_room_cop", FMOD.Studio.STOP_MODE.IMMEDIATE);
        }

        public IGameFlowState Update()
        {
            // Enter picks only one callback, so at most one of these flags is set on each entry.
            if (_state_over_phone_suspect)
                return new RoomFlowGoToBed(_dialog_display, _spots, _room_properties, _camera_brain, true);

            if (_state_over_pickone)
                return new RoomFlowPickSuspect(_dialog_display, _spots, _room_properties, _camera_brain);

            return null;
        }

        public EGameFlowState GetStateType()
        {
            return EGameFlowState.room_copcall;
        }

        public void OnStopAsked()
        {
        }
    }
}
