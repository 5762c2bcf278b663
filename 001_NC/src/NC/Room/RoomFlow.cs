/*
 * Runs the room scene as a state machine. On the first Update it creates the intro state. After
 * that, each frame it asks the current state for a successor and swaps states with Exit followed
 * by Enter. While an investigation spot is idle, holding cancel for 1.5 seconds fills the action
 * panel and the cursor, then calls OnStopAsked on the current state. Terminate ends the night: it
 * clears today's found counters, hooks NextNight to the loading transition and loads the car
 * scene. NextNight advances the save, and IsReadyForLoading turns true only after that save
 * completes. Start also picks the mess and bed objects for the current night.
 */
using DG.Tweening;

namespace NC.Room
{
    /// <summary>
    /// Groups one spot's camera, investigation logic, warper and parallax behaviour; investigation
    /// states find their own entry by comparing spot with their spot_type.
    /// </summary>
    [System.Serializable]
    public class RoomSpotData
    {

        public Cinemachine.CinemachineVirtualCamera camera;
        public NC.Room.RoomSpot investigation_logic;
        public NC.Investigation.RoomSpotWarper warper;
        public NC.Investigation.RoomCameraBehaviour parallax;
        public NC.Room.ERoomSpot spot;
    }

    public class RoomFlow : UnityEngine.MonoBehaviour, NC.Utils.ILoadingLocker
    {
        private NC.Game.Flow.IGameFlowState _current_state;
        /// <summary>
        /// Last entered state that is an investigation spot. It is not cleared when a later state
        /// is of another kind, and the cancel-hold check reads its waiting_for_cam.
        /// </summary>
        private NC.Room.RoomFlowInvestigationSpot _investigation_spot;

        [UnityEngine.Header("Room")]
        [UnityEngine.SerializeField]
        private NC.Dialogs.Display.DialogDisplay _dialog_display;
        [UnityEngine.SerializeField]
        private NC.Room.RoomProperties _room_properties;
        [UnityEngine.SerializeField]
        private Cinemachine.CinemachineBrain _cinemachine_brain;
        [UnityEngine.SerializeField]
        protected NC.UI.ActionDisplayPanel _actions_display;
        private NC.UI.CursorBehaviour _cursor;
        [UnityEngine.SerializeField]
        private System.Collections.Generic.List<RoomSpotData> _spots;

        [UnityEngine.Header("Post-its")]
        [UnityEngine.SerializeField]
        protected UnityEngine.GameObject _postit_down;
        [UnityEngine.SerializeField]
        protected UnityEngine.GameObject _postit_up;

        [UnityEngine.Header("Resources")]
        [UnityEngine.SerializeField]
        public UnityEngine.Sprite[] hidden_icons;

        /// <summary>
        /// _end_is_called is true while cancel is being held. _end_call_complete is set once the
        /// 1.5 s hold finishes, and after that a new hold cannot start.
        /// </summary>
        private bool _end_is_called;
        private bool _end_call_complete;


        [UnityEngine.Header("Mess management")]
        [UnityEngine.SerializeField]
        private System.Collections.Generic.List<UnityEngine.GameObject> _mess_variations;
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject _bed_open;
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject _bed_closed;

        [UnityEngine.Header("Intro Cutscene")]
        [UnityEngine.SerializeField]
        private UnityEngine.UI.Image _intro_mask;

        /// <summary>
        /// Set only in NextNight's save callback; IsReadyForLoading returns it.
        /// </summary>
        private bool is_ready_for_new_night;
        private bool _loading_exit;

        /// <summary>
        /// The active spot's camera gets priority 100 and the others get 10, so Cinemachine goes
        /// live on, and blends to, the active spot's camera.
        /// </summary>
        public static short CAM_MAX_PRIORITY = 100;
        public static short CAM_MIN_PRIORITY = 10;
        public static float COOLDOWN_BETWEEN_SPOTS = 2.0f;

    	public NC.UI.ActionDisplayPanel actions_panel { get { return this._actions_display; } }
        public NC.Game.Flow.IGameFlowState current_state { get { return this._current_state; } }
        public bool is_on_board {
            get {
                // True for both the board state and the pick-suspect state, since both show the
                // board camera.
                return this.current_state != null && (
                    this.current_state.GetStateType() == NC.Game.Flow.EGameFlowState.room_board ||
                    this.current_state.GetStateType() == NC.Game.Flow.EGameFlowState.room_picksuspect
                );
            }
        }
        public bool is_on_desk
        {
            get
            {
                return
                    this.current_state != null &&
                    this.current_state.GetStateType() == NC.Game.Flow.EGameFlowState.room_desk;
            }
        }

        public static NC.Room.RoomFlow instance { get; private set; }
        public NC.Room.RoomProperties room_properties { get { return this._room_properties; } }

        private void Awake()
        {
            // Assigned in Awake so that states and spots can reach RoomFlow.instance before the
            // first Update builds any state.
            RoomFlow.instance = this;
            this._intro_mask.gameObject.SetActive(true);
        }

        private void Start()
        {
            this._loading_exit = false;
            this._end_is_called = false;
            this.is_ready_for_new_night = false;

            if (this._mess_variations != null)
            {
                // Scans for the night's mess variation and keeps the last match, so a later
                // duplicate entry for the same night wins. Without a match, current_mess stays -1
                // and every mess object is hidden. Example: night 3 with entries (2→0) and (3→1)
                // gives current_mess 1, so only _mess_variations[1] is active.
                int current_night = NC.Save.SaveManager.instance.current_save.current_night.night_id;
                int current_mess = -1;
                if (this._room_properties.mess_variation != null)
                {
                    int mess_variation_id = this._room_properties.mess_variation.Count;
                    for (int i = 0; i < mess_variation_id; i++)
                    {
                        if (this._room_properties.mess_variation[i].night_id == current_night)
                        {
                            current_mess = this._room_properties.mess_variation[i].mess_variation_id;
                        }
                    }
                }

                for (int i = 0; i < this._mess_variations.Count; i++)
                {
                    this._mess_variations[i].SetActive(i == current_mess);
                }

                // Closed bed for nights below 4 and open bed from night 4 on; night 3 shows
                // closed, night 4 shows open. Both are set only when _mess_variations is assigned.
                this._bed_closed.SetActive(current_night < 4);
                this._bed_open.SetActive(current_night >= 4);
            }

            this._postit_up.SetActive(false);
            this._postit_down.SetActive(false);
        }

        private void Update()
        {
            // Once Terminate has started loading, the states are no longer touched.
            if (this._loading_exit) { return; }

            // The intro state is built on the first frame rather than in Start, so every Start in
            // the scene has already run.
            if (this._current_state == null) {
                this._current_state = new NC.Room.RoomFlowIntro(
                    this._dialog_display,
                    this._spots,
                    this._room_properties,
                    this._cinemachine_brain,
                    this._intro_mask
                );
                this._current_state.Enter();
            }

            // While paused, state updates and the cancel-hold check are skipped; the intro state
            // still gets created first.
            if (NC.UI.PausePanel.is_active) { return; }

            NC.Game.Flow.IGameFlowState new_state = this._current_state.Update();
            if (new_state != null) {
                // Exit runs before the new state's Enter, so the old spot removes its warper
                // handlers before the next state uses the same spots.
                this._current_state.Exit();
                this._current_state = new_state;
                this._current_state.Enter();

                if (this._current_state is NC.Room.RoomFlowInvestigationSpot) {
                    this._investigation_spot = (NC.Room.RoomFlowInvestigationSpot)this._current_state;
                }
            }

            // Hold-to-end works only after the spot's camera blend has finished, and only while
            // neither validate nor special is held. Pressing cancel starts a 1.5 s fill on the
            // panel and the cursor. Releasing it before the fill ends empties both and clears the
            // flag, so a later press can start over.
            if (this._investigation_spot != null && !this._investigation_spot.waiting_for_cam) {
                NC.Inputs.InputActionSet actions = NC.Inputs.InputManager.instance.Actions;
                if (!actions.validate.IsPressed && !actions.special.IsPressed) {
                    if (actions.cancel.IsPressed && !this._end_is_called && !this._end_call_complete) {
                        this._end_is_called = true;
                        this._end_call_complete = false;
                        this._actions_display.FillBackground(this._actions_display.actions_count, 1.5f);
                        NC.UI.CursorBehaviour.instance.StartFillLoading(1.5f, this.OnCursorHoldingComplete);
                    } else if (!actions.cancel.IsPressed && this._end_is_called) {
                        this._actions_display.EmptyBackground(this._actions_display.actions_count);
                        NC.UI.CursorBehaviour.instance.ClearLoading();
                        this._end_is_called = false;
                    }
                }
            }
        }

        /// <summary>
        /// Completion callback of the cursor fill. The guard ignores it if cancel was released
        /// before the fill ended (flag cleared) or if the hold already completed.
        /// </summary>
        private void OnCursorHoldingComplete() {
            if (this._end_is_called && !this._end_call_complete) {
                this._actions_display.Hide();
                this._end_call_complete = true;
                this._current_state.OnStopAsked();
            }
        }

        public void Terminate()
        {
            // Exit is called on the current state before it is dropped, so it can unsubscribe and
            // lock its warper.
            if (this._current_state != null) { this._current_state.Exit(); }
            this._current_state = null;
            NC.UI.CursorBehaviour.instance.HideCursor();
            if (NC.Utils.LoadingTransition.instance != null) {
                NC.Music.MusicManager.instance.StopSound("room_music");
                NC.Music.MusicManager.instance.StopSound("room_ambiance");

                // Today's document and clue counters go back to 0 before the next night begins.
                NC.Save.SaveManager.instance.current_save.SetDialogVariableValue("_Found.Document.Today", 0);
                NC.Save.SaveManager.instance.current_save.SetDialogVariableValue("_Found.Clue.Today", 0);

                this.is_ready_for_new_night = false;
                // NextNight is subscribed before LoadScene, so it runs once the loading starts.
                // _loading_exit stops Update from touching states in the meantime.
                NC.Utils.LoadingTransition.instance.OnLoadingStarted += this.NextNight;
                NC.Utils.LoadingTransition.instance.LoadScene(Configurator.instance.game_props.scene_car);
                this._loading_exit = true;
            } else {
                UnityEngine.Debug.LogWarning("Loading transition not available.");
            }
        }

        private void NextNight() {
            // Removes itself first, so a later loading does not advance the night again.
            NC.Utils.LoadingTransition.instance.OnLoadingStarted -= this.NextNight;
            NC.Save.SaveManager.instance.current_save.InitNextNight();
            // Readiness is set only in Save's completion callback, so the loader cannot proceed
            // until the advanced night has been written.
            NC.Save.SaveManager.instance.Save(
                delegate() {
                    this.is_ready_for_new_night = true;
                }
            );
        }

        public bool IsReadyForLoading() {
            return this.is_ready_for_new_night;
        }

        /// <summary>
        /// Lets the flow states, which are not MonoBehaviours, start coroutines on this component.
        /// </summary>
        internal void RunCoroutine(System.Collections.IEnumerator coroutine)
        {
            this.StartCoroutine(coroutine);
        }

        #region Papers
        public void ShowPostItUp()
        {
            // Showing one post-it switches the other off at once, with no slide-out.
            this.ShowPostIt(this._postit_up, 1);
            this._postit_down.SetActive(false);
        }
        public void ShowPostItDown()
        {
            this.ShowPostIt(this._postit_down, -1);
            this._postit_up.SetActive(false);
        }
        public void HidePostItUp()
        {
            this.HidePostIt(this._postit_up, 1);
        }
        public void HidePostItDown()
        {
            this.HidePostIt(this._postit_down, -1);
        }

        /// <summary>
        /// A direction of 1 starts the note 0.75 above its resting y of 0 and -1 starts it 0.75
        /// below; it then eases to 0 over 0.5 s. Example: ShowPostItUp moves from y 0.75 to 0.
        /// </summary>
        private void ShowPostIt(UnityEngine.GameObject postit, float direction)
        {
            postit.gameObject.SetActive(true);

            postit.transform.localPosition = new UnityEngine.Vector3(0, 0.75f * direction, 0);
            postit.transform.DOLocalMoveY(0.0f, 0.5f).SetEase(DG.Tweening.Ease.OutQuart);
        }

        private void HidePostIt(UnityEngine.GameObject postit, float direction)
        {
            // Reverses the slide, and deactivates the note only when the tween completes, so it
            // stays visible while moving out.
            postit.transform.DOLocalMoveY(0.75f * direction, 0.5f).SetEase(DG.Tweening.Ease.OutQuart)
                .OnComplete(delegate() { postit.SetActive(false); });
        }
        #endregion

    }
}
