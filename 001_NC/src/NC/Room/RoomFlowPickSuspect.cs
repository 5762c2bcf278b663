/*
 * Board state for accusing a suspect. Focusing a suspect shows its details and a confirm prompt. A
 * first validate selects it, locks the cursor and opens the accuse popup. A second validate on the
 * same suspect writes the accusation to the save and the dialog variables, then plays the reveal
 * phone dialog. After the dialog ends, a last-chance rule may reset everything for one retry;
 * otherwise the state plays a zoom-out sound and hands over to RoomFlowGoToBed. Cancel undoes a
 * selection at any time before the confirmation.
 */
namespace NC.Room
{
    public class RoomFlowPickSuspect : NC.Room.RoomFlowInvestigationSpot {

        /// <summary>
        /// _focus is the suspect under the cursor and _current_suspect the one selected; a
        /// confirmation needs both to be the same.
        /// </summary>
        private BoardItemSuspect _focus;
        private BoardItemSuspect _current_suspect;
        private NC.Investigation.InvestigationSuspect _accused_suspect;

        private bool _waiting_for_dialog;
        /// <summary>
        /// _game_over is set when the accusation is confirmed and makes both focus handlers return
        /// early until a retry clears it.
        /// </summary>
        private bool _dialog_over, _game_over;
        /// <summary>
        /// Set on a retry and never cleared in this class, so each instance allows at most one
        /// last-chance retry.
        /// </summary>
        private bool _second_chance;

        NC.Room.RoomInvestigationBoard _board;

        public RoomFlowPickSuspect(NC.Dialogs.Display.DialogDisplay dialog_display,
            System.Collections.Generic.List<NC.Room.RoomSpotData> spots, 
            NC.Room.RoomProperties room_properties,
            Cinemachine.CinemachineBrain camera_brain) :
            base(dialog_display, spots, room_properties, camera_brain)
        {
            // Locks the board's own warper again after the base constructor unlocked it.
            this._my_spot.warper.LockWarper();
        }

        public override NC.Game.Flow.EGameFlowState GetStateType()
        {
            return NC.Game.Flow.EGameFlowState.room_picksuspect;
        }

        public override NC.Room.ERoomSpot spot_type { get { return NC.Room.ERoomSpot.board; } }

        public override void Enter() {
            base.Enter();
            this._waiting_for_dialog = false;
            this._dialog_over = false;

            // The board spot's investigation logic must be a RoomInvestigationBoard; any other
            // type makes this cast throw InvalidCastException.
            this._board = (NC.Room.RoomInvestigationBoard)this._my_spot.investigation_logic;

            this._board.OnSuspectFocus += this.OnSuspectFocus;
            this._board.OnSuspectLostFocus += this.OnSuspectLostFocus;
            
            NC.Music.MusicManager.instance.PlayOneShot("board_zoom");
        }

        public override void Exit()
        {
            base.Exit();
            this._board.OnSuspectFocus -= this.OnSuspectFocus;
            this._board.OnSuspectLostFocus -= this.OnSuspectLostFocus;
        }

        #region Spots and camera

        protected override void DisplayActions(bool show_transition)
        {
            RoomFlow.instance.actions_panel.Hide();
        }
        #endregion

        #region Logic of Suspect Board

        private void OnSuspectSelected(BoardItemSuspect suspect)
        {
            this._current_suspect = suspect;
        }

        private void OnSuspectFocus(BoardItemSuspect suspect)
        {
            // Focus is ignored during the camera blend, after the accusation, and for suspects in
            // the DismissedByCop state.
            if (this._waiting_for_cam) { return; }
            if (this._game_over) { return; }
            if (suspect.state == NC.Investigation.EBoardItemState.DismissedByCop) { return; }

            // Details appear only while nothing is selected, but the confirm prompt and _focus are
            // updated in either case.
            if (this._current_suspect == null) {
                this._board.popup_details_suspect.SetContent(suspect);
                this._board.popup_details_suspect.Show();
            }

            RoomFlow.instance.actions_panel.Show(
                    InControl.InputControlType.Action1,
                    "UI.ROOM.TOOLTIP.ACCUSE.SUSPECT.CONFIRM"
                );

            this._focus = suspect;
        }


        private void OnSuspectLostFocus(BoardItemSuspect suspect)
        {
            if (this._game_over) { return; }

            // Moving off a suspect while a selection exists cancels that selection, so confirming
            // always needs the cursor to stay on the selected suspect.
            if (this._current_suspect == null) {
                this._board.popup_accuse_suspect.Hide();
                this._board.popup_details_suspect.Hide();
            } else {
                this.CancelSelection();
            }
            RoomFlow.instance.actions_panel.Hide();
            this._focus = null;
        }

        #endregion

        public override NC.Game.Flow.IGameFlowState Update()
        {
            NC.Game.Flow.IGameFlowState base_result = base.Update();
            if (base_result != null) { return base_result; }

            if (!this._camera_brain.IsBlending && this._waiting_for_cam) {
                NC.UI.CursorBehaviour.instance.ShowCursor();
                NC.Inputs.InputManager.instance.EnableInput();
                NC.UI.CursorBehaviour.instance.UnlockCursor();
                this._waiting_for_cam = false;
            } else {
                // Input is read only before the accusation. Afterwards the other branch just waits
                // for OnDialogOver.
                if (!this._waiting_for_dialog) {

                    if (NC.Inputs.InputManager.instance.Actions.validate.WasPressed)
                    {
                        // First validate selects the focused suspect and swaps the details popup
                        // for the accuse popup. A second validate confirms, but only while the
                        // focus is still on that same suspect.
                        if (this._current_suspect == null && this._focus != null)
                        {
                            this._current_suspect = this._focus;
                            this._current_suspect.ShowSelectionBackground();
                            RoomFlow.instance.actions_panel.Hide();
                            NC.UI.CursorBehaviour.instance.LockCursor();
                            this._board.popup_details_suspect.Hide();
                            this._board.popup_accuse_suspect.SetContent(this._current_suspect);
                            this._board.popup_accuse_suspect.Show();
                            this._board.LockItems(false, true, true);
                        }
                        else if (this._current_suspect != null && this._focus == this._current_suspect)
                        {
                            this._accused_suspect = this._current_suspect.suspect;
                            // Only a suspect whose is_set is true can be accused; any other logs
                            // an error and drops the selection.
                            if (this._accused_suspect.is_set)
                            {
                                this._waiting_for_dialog = true;
                                this._dialog_over = false;
                                this._board.popup_accuse_suspect.Confirm();

                                UnityEngine.Debug.Log("Adding accused suspect to save: " + this._accused_suspect);

                                // The save keeps the accused passenger's id, and both dialog
                                // variables become 1 for the killer and 0 for anyone else.
                                NC.Save.SaveManager.instance.current_save
                                    .investigation.accused_suspect_id = this._accused_suspect.passenger.id;
                                
                                NC.Save.SaveManager.instance.current_save.SetDialogVariableValue(
                                    "_Killer.Found",
                                    this._accused_suspect.is_killer ? 1 : 0
                                );
                                NC.Save.SaveManager.instance.current_save.SetDialogVariableValue(
                                    "_Suspect.Selected.Correct",
                                    this._accused_suspect.is_killer ? 1 : 0
                                );

                                // Set before the dialog starts, so focus events during the reveal
                                // are ignored.
                                this._game_over = true;
                                // The reveal dialog is picked for the current language from the
                                // room properties; its end callback sets the flag that the else
                                // branch polls.
                                var dialog_reveal = NC.Dialogs.DialogTextI18N.GetLocalizedDialogContent(
                                    this._room_properties.call_phone_reveal,
                                    NC.I18N.LocalizationManager.instance.current_language
                                );
                                this._dialog_display.StartDialogExternal(dialog_reveal.dialog_file, string.Empty, this.OnDialogOver);
                            }
                            else
                            {
                                UnityEngine.Debug.LogError("Accused suspect is not valid!");
                                this.CancelSelection();
                            }
                        }
                    }
                    // Checked after validate on the same frame, so pressing cancel together with a
                    // selecting validate undoes that selection at once.
                    if (NC.Inputs.InputManager.instance.Actions.cancel.WasPressed && this._current_suspect != null)
                    {
                        this.CancelSelection();
                    }
                } else {
                    if (this._dialog_over) {
                        bool is_last_chance = NC.Save.SaveManager.instance.current_save.difficulty.last_chance;
                        // A retry needs the difficulty's last_chance, no earlier retry, and
                        // _Driver.LastChance equal to 1 after the dialog. It clears the accused id
                        // to 0 and resets the flags and the selection so that a new suspect can be
                        // picked.
                        if (is_last_chance &&
                            !this._second_chance &&
                            NC.Save.SaveManager.instance.current_save.GetDialogVariableValue("_Driver.LastChance") == 1) {
                            NC.Save.SaveManager.instance.current_save.investigation.accused_suspect_id = 0;

                            // Retry
                            this._game_over = false;
                            this._second_chance = true;
                            this._waiting_for_dialog = false;
                            this._dialog_over = false;
                            this.CancelSelection();
                        } else {
                            NC.Music.MusicManager.instance.PlayEventRef(Configurator.instance.game_props.sound_props.room_zoom_out);
                            // Without a retry, the state plays the zoom-out sound and hands over
                            // to RoomFlowGoToBed.
                            return new RoomFlowGoToBed(this._dialog_display, this._spots, this._room_properties, this._camera_brain, true);
                        }
                    }
                }
            }

            return null;
        }

        private void CancelSelection()
        {
            // Every caller reaches this with a selected suspect, either after checking it or
            // because the accusation left it set, so _current_suspect is not null here.
            this._current_suspect.HideSelectionBackground();
            this._current_suspect = null;
            this._board.LockItems(false, false, false);
            this._board.popup_accuse_suspect.Cancel();
            NC.UI.CursorBehaviour.instance.UnlockCursor();
        }

        private void OnDialogOver() {
            this._dialog_over = true;
        }
    }
}
