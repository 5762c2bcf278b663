/*
 * Opens the room phase of a night as the first room flow state. Enter frees the cursor and input,
 * marks the night as spent in the room and saves. It then registers the room music and ambiance,
 * with a different music clip on night 6. On night 1, input stays off while a cutscene plays and
 * the intro mask fades. The movie's end callback restores input and starts the intro dialog. On
 * other nights the dialog starts at once and the mask is destroyed. When the dialog ends, Update
 * goes to the board if the desk has no documents, and to the desk otherwise. Exit shows the
 * timeline and raises music layers by night.
 */
using System.Collections.Generic;
using NC.Dialogs;
using NC.Dialogs.Display;
using NC.Game.Flow;
using NC.Save;
using UnityEngine;
using NC.Inputs;
using NC.UI;
using NC.Cutscenes;
using NC.Timeline;
using DG.Tweening;
using UnityEngine.UI;
using NC.Music;
using NC.I18N;

namespace NC.Room
{
    public class RoomFlowIntro : IGameFlowState
    {
        private DialogDisplay _dialog_display;
        private RoomProperties _room_properties;
        private List<RoomSpotData> _spots;
        private bool _dialog_over;
        private Cinemachine.CinemachineBrain _camera_brain;
        private SoundProperties _sound_props;

        /// <summary>
        /// Overlay image faded out and destroyed once the intro ends. DestroyIntroMask does nothing
        /// when the field is null.
        /// </summary>
        private Image _intro_mask;

        private RoomFlowBoard _board_state;

        public RoomFlowIntro(DialogDisplay dialog_display, List<RoomSpotData> spots, RoomProperties room_properties, Cinemachine.CinemachineBrain camera_brain, Image intro_mask)
        {
            _dialog_display = dialog_display;
            _spots = spots;
            _room_properties = room_properties;
            _camera_brain = camera_brain;
            _sound_props = Configurator.instance.game_props.sound_props;
            _intro_mask = intro_mask;
        }

        public void Enter()
        {
            CursorBehaviour.instance.ShowCursor();
            InputManager.instance.EnableInput();

            _dialog_over = false;

            // The in-room mark is saved on entry, before any cutscene or dialog can run.
            SaveManager.instance.current_save.current_night.SetInRoom();
            SaveManager.instance.Save();

            int night_count = SaveManager.instance.current_save.current_night.night_id;
            // Night 6 registers a different clip under the same room_music key, so every later
            // call on that key works on either clip.
            if (night_count != 6)
                MusicManager.instance.AddSound("room_music", Configurator.instance.game_props.sound_props.room_music);
            else
                MusicManager.instance.AddSound("room_music", Configurator.instance.game_props.sound_props.room_music_lastnight);

            MusicManager.instance.AddSound("room_ambiance", Configurator.instance.game_props.sound_props.room_ambiance);
            MusicManager.instance.PlaySound("room_ambiance");
            MusicManager.instance.SetTrigger("room_ambiance", "Amb_Chambre_NoiseControl", 1f);

            // Night 1: the cursor and input stay off while the IntroRoom cutscene plays, and the
            // mask starts a 1 s fade after 2.5 s. OnIntroMovieOver restores input and starts the
            // dialog.
            if (night_count == 1)
            {
                CursorBehaviour.instance.HideCursor();
                InputManager.instance.DisableInput();
                CutscenePlayer.instance.PlayCutscene("IntroRoom", OnIntroMovieOver);
                _intro_mask.DOFade(0f, 1f).SetDelay(2.5f);
            }
            else
            {
                MusicManager.instance.PlaySound("room_music");
                DestroyIntroMask();
                StartIntroDialog();

                if (night_count != 6)
                {
                    MusicManager.instance.SetTrigger("room_music", "Music_Chambre_LayerControl", 0f);
                    MusicManager.instance.SetTrigger("room_music", "Music_Chambre_Variation_LayerControl", 0f);
                }
            }
        }

        private void DestroyIntroMask()
        {
            if (_intro_mask != null)
                GameObject.Destroy(_intro_mask.gameObject);
        }

        private void OnIntroMovieOver(GameObject source)
        {
            // Alpha is forced back to 1 first, so this fade always starts from opaque whatever the
            // delayed fade from Enter has already done. The mask is destroyed when the fade
            // completes.
            _intro_mask.color = new Color(_intro_mask.color.r, _intro_mask.color.g, _intro_mask.color.b, 1f);
            _intro_mask.DOFade(0f, 1f).OnComplete(() => { DestroyIntroMask(); });
            CursorBehaviour.instance.ShowCursor();
            InputManager.instance.EnableInput();
            MusicManager.instance.PlaySound("room_music");

            StartIntroDialog();
            // No night-6 check is needed here, because this callback is only passed to the
            // cutscene on night 1.
            MusicManager.instance.SetTrigger("room_music", "Music_Chambre_LayerControl", 0f);
            MusicManager.instance.SetTrigger("room_music", "Music_Chambre_Variation_LayerControl", 0f);
        }

        private void StartIntroDialog()
        {
            DialogTextI18N dialog = DialogTextI18N.GetLocalizedDialogContent(_room_properties.investigation_board, LocalizationManager.instance.current_language);
            // OnDialogOver only sets a flag, and Update makes the transition on a later frame.
            _dialog_display.StartDialogExternal(dialog.dialog_file, string.Empty, OnDialogOver);
        }

        public void Exit()
        {
            TimelineManager.instance.Show();

            MusicManager.instance.PlayEventRef(_sound_props.room_zoom_in);
            int night_count = SaveManager.instance.current_save.current_night.night_id;
            // Nights 3 to 5 inclusive raise the variation layer, and every night except 6 raises
            // the main layer. Example: night 2 raises only the main layer, and night 4 raises
            // both.
            if (night_count >= 3 && night_count <= 5)
                MusicManager.instance.SetTrigger("room_music", "Music_Chambre_Variation_LayerControl", 1f);

            if (night_count != 6)
                MusicManager.instance.SetTrigger("room_music", "Music_Chambre_LayerControl", 1f);

            // Ambiance noise drops to 0 as the player zooms in, the reverse of the 1 set in Enter.
            MusicManager.instance.SetTrigger("room_ambiance", "Amb_Chambre_NoiseControl", 0f);
        }

        private void OnDialogOver()
        {
            _dialog_over = true;
        }

        public IGameFlowState Update()
        {
            if (_dialog_over)
            {
                // The dialog is hidden before the state changes, so the next state starts with no
                // dialog on screen.
                _dialog_display.HideDialog();

                // Only the first desk spot decides. Zero documents sends the player to the board,
                // and any other count goes to the desk. With no desk spot at all, the desk state
                // is returned after the loop.
                for (int i = 0; i < _spots.Count; ++i)
                {
                    if (_spots[i].spot == ERoomSpot.desk)
                    {
                        if ((_spots[i].investigation_logic as RoomInvestigationDesk).desk_document_count == 0)
                        {
                            return new RoomFlowBoard(_dialog_display, _spots, _room_properties, _camera_brain);
                        }
                        else
                        {
                            return new RoomFlowDesk(_dialog_display, _spots, _room_properties, _camera_brain);
                        }
                    }
                }

                return new RoomFlowDesk(_dialog_display, _spots, _room_properties, _camera_brain);
            }

            return null;
        }

        public EGameFlowState GetStateType()
        {
            return EGameFlowState.room_intro;
        }

        public void DrawGizmos()
        {

        }

        public void OnStopAsked()
        {
            
        }
    }
}
