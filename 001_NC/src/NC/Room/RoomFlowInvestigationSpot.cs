/*
 * Base for room states tied to one camera spot. The constructor finds the spot entry matching
 * spot_type, starts its logic, unlocks its warper and subscribes to its focus and transition
 * events. It locks every other warper and disables all parallax. Enter turns off input and the
 * cursor and gives this spot's camera top priority. Update waits until the Cinemachine blend ends,
 * then restores input, cursor and parallax, shows the actions and calls CameraTransitionOver. Exit
 * and a completed warp both detach the handlers. Subclasses supply spot_type, the state type and
 * DisplayActions.
 */
namespace NC.Room
{
    public abstract class RoomFlowInvestigationSpot : NC.Game.Flow.IGameFlowState
    {

        protected NC.Dialogs.Display.DialogDisplay _dialog_display;
        protected RoomProperties _room_properties;
        protected System.Collections.Generic.List<NC.Room.RoomSpotData> _spots;
        protected NC.Room.RoomSpotData _my_spot;
        protected Cinemachine.CinemachineBrain _camera_brain;

        protected bool _waiting_for_cam;
        
        protected bool _goto_bed;

        /// <summary>
        /// Read inside the base constructor, before any subclass constructor body runs, so an
        /// override must not depend on fields that the subclass constructor sets.
        /// </summary>
        public abstract NC.Room.ERoomSpot spot_type { get; }

        public RoomFlowInvestigationSpot(
            NC.Dialogs.Display.DialogDisplay dialog_display,
            System.Collections.Generic.List<NC.Room.RoomSpotData> spots,
            NC.Room.RoomProperties room_properties,
            Cinemachine.CinemachineBrain camera_brain)
        {
            this._dialog_display = dialog_display;
            this._spots = spots;
            this._room_properties = room_properties;
            this._camera_brain = camera_brain;

            // Starts true so that Update runs its arrival step on the first frame once the blend
            // has ended.
            this._waiting_for_cam = true;

            // Init investigation spots
            foreach (NC.Room.RoomSpotData spot_data in this._spots)
            {
                // The spots list must hold an entry for spot_type; otherwise _my_spot stays null
                // and every later use of it fails.
                if (spot_data.spot == this.spot_type)
                {
                    this._my_spot = spot_data;
                    this._my_spot.investigation_logic.OnStart();
                    this._my_spot.warper.UnlockWarper();

                    this._my_spot.warper.OnSpotTransitionFocus += this.OnSpotFocus;
                    this._my_spot.warper.OnSpotTransitionLostFocus += this.OnSpotLostFocus;
                    this._my_spot.warper.OnSpotTransitionCompleted += this.OnSpotTransitionLoadingComplete;
                }
                else if (spot_data.warper != null)
                {
                    spot_data.warper.LockWarper();
                }
                // Parallax is disabled for every spot, this one included; Update turns this spot's
                // parallax back on only after the camera blend.
                if (spot_data.parallax != null) { spot_data.parallax.enabled = false; }
            }
        }

        public bool waiting_for_cam { get { return this._waiting_for_cam; } }

        public virtual void Enter()
        {

            this._goto_bed = false;

            // The cursor is hidden and input disabled for the length of the camera blend; Update
            // restores them.
            NC.UI.CursorBehaviour.instance.LockCursor();
            NC.UI.CursorBehaviour.instance.HideCursor();
            NC.Inputs.InputManager.instance.DisableInput();

            NC.Music.MusicManager.instance.SetTrigger("room_music", "Music_Chambre_LayerControl", 1f);
            NC.Music.MusicManager.instance.SetTrigger("room_ambiance", "Amb_Chambre_NoiseControl", 1f);

            foreach (NC.Room.RoomSpotData spot_data in this._spots)
            {
                spot_data.camera.Priority = (int)(spot_data == this._my_spot ? NC.Room.RoomFlow.CAM_MAX_PRIORITY : NC.Room.RoomFlow.CAM_MIN_PRIORITY);
                spot_data.investigation_logic.SetFocused(spot_data == this._my_spot);
            }
        }

        public virtual void Exit()
        {
            this._my_spot.investigation_logic.OnLeave();

            // These handlers may already have been removed by OnSpotTransitionLoadingComplete;
            // removing a C# event handler that is not subscribed has no effect, so calling both is
            // harmless.
            this._my_spot.warper.OnSpotTransitionCompleted -= this.OnSpotTransitionLoadingComplete;
            this._my_spot.warper.OnSpotTransitionFocus -= this.OnSpotFocus;
            this._my_spot.warper.OnSpotTransitionLostFocus -= this.OnSpotLostFocus;
            this._my_spot.warper.LockWarper();
        }

        public virtual NC.Game.Flow.IGameFlowState Update()
        {
            // A finished blend combined with the waiting flag marks arrival. Clearing the flag
            // makes this block run once per state.
            if (!this._camera_brain.IsBlending && this._waiting_for_cam)
            {
                NC.UI.CursorBehaviour.instance.UnlockCursor();
                NC.UI.CursorBehaviour.instance.ShowCursor();
                NC.Inputs.InputManager.instance.EnableInput();
                this._waiting_for_cam = false;
                this.DisplayActions(false);
                
                if (this._my_spot.parallax != null) { this._my_spot.parallax.enabled = true; }

                this.CameraTransitionOver();
            }
            // Shows the cursor again on any frame where something else has hidden it.
            if (!NC.UI.CursorBehaviour.instance.is_visible)
            {
                NC.UI.CursorBehaviour.instance.ShowCursor();
            }

            // The base never returns a successor; subclasses decide transitions.
            return null;
        }

        protected virtual void OnSpotTransitionLoadingComplete()
        {
            // Once the warper finishes a transition away, this spot clears its highlights, hides
            // the panel and detaches its handlers, so it stops reacting while the next state takes
            // over.
            RoomFlow.instance.actions_panel.Highlight(RoomFlow.instance.actions_panel.actions_count, false);
            RoomFlow.instance.actions_panel.Hide();

            this._my_spot.warper.OnSpotTransitionCompleted -= this.OnSpotTransitionLoadingComplete;
            this._my_spot.warper.OnSpotTransitionFocus -= this.OnSpotFocus;
            this._my_spot.warper.OnSpotTransitionLostFocus -= this.OnSpotLostFocus;
        }

        protected virtual void OnSpotFocus(NC.Room.ERoomSpot spot)
        {
            this.DisplayActions(true);
        }

        protected virtual void OnSpotLostFocus(NC.Room.ERoomSpot spot)
        {
            this.DisplayActions(false);
        }

        protected abstract void DisplayActions(bool show_transition);
        protected virtual void CameraTransitionOver() { }

        public void DrawGizmos() { }

        public void OnStopAsked()
        {
            // Only records the stop request for subclasses to act on; Enter clears it again.
            this._goto_bed = true;
        }

        public abstract NC.Game.Flow.EGameFlowState GetStateType();
    }
}
