/*
 * Drives an orthographic map camera each LateUpdate: it applies zoom changes while keeping the
 * point under the cursor fixed, reads zoom and pan input, clamps the camera inside the distance
 * field boundaries and, when a map object is tracked, follows it. Input moves the camera away from
 * the tracked object and starts or restarts a delayed call that tweens back to it, and while that
 * call is pending the camera stays where the player left it. Zoom and position tweens run as one
 * DOTween sequence, and input is ignored while it is active. The zoom ratio runs from 0
 * (cam_max_size) to 1 (cam_min_size).
 */
using UnityEngine;
using DG.Tweening;

using NC.Map;
using NC.Car;
using NC.Inputs;
using NC.UI;

using UnityEngine.Assertions;

namespace NC.Map.Visualizer {
    [RequireComponent(typeof(Camera))]
    public class MapCameraController : MonoBehaviour {

        #region member properties

        [SerializeField] MapCameraProperties _camera_props;
        /// <summary>
        /// Target zoom in [0, 1]. Input and tweens write it, and SetZoomRatio turns each change
        /// into orthographicSize on the next LateUpdate.
        /// </summary>
        [SerializeField, Range(0f, 1f)] float _zoom_ratio;
        /// <summary>
        /// Ratio last applied to the camera; comparing it with _zoom_ratio tells whether zoom
        /// changed this frame.
        /// </summary>
        float _last_zoom_ratio;

        [SerializeField] OutsideCameraOutputMerger _outside_cam_merger;
        [SerializeField] DistanceFieldGenerator _distance_field_gen;

        Sequence _tween_zoom;
        /// <summary>
        /// Pending delayed call back to tracking. Null means none is pending, which lets LateUpdate
        /// snap the camera onto the tracked object.
        /// </summary>
        Tween _tween_back_to_object_track_delay;
        bool _controls_locked  = false;

        bool _cursor_is_locked = false;

        /// <summary>
        /// True from a map_move press over the map until its release, which may happen anywhere.
        /// </summary>
        bool _is_mouse_moving_map  = false;

        #endregion

        #region properties

        public Camera           camera          {  get; private set; }
        public IMapObject       tracked_object  {  get; private set; }
        public float            zoom_ratio      => _zoom_ratio;
        
        public MapCameraProperties camera_props => _camera_props;
        /// <summary>
        /// True while a zoom sequence runs; LateUpdate skips all input and SetZoomRatio skips the
        /// cursor correction during it.
        /// </summary>
        public bool locked_by_tween             => _tween_zoom != null && _tween_zoom.IsActive() == true;

        #endregion

        #region Unity Methods

        void Awake() {
            camera = GetComponent<Camera>();
        }

        void Start () {

            var rect                = camera.rect;
            rect.size               = new Vector2(rect.size.x, _camera_props.car_mode_settings.viewport_rect_height);
            rect.y                  = _camera_props.car_mode_settings.viewport_rect_ypos;

            var rect_map_mode       = camera.rect;
            rect_map_mode.size      = new Vector2(rect_map_mode.size.x, _camera_props.map_mode_settings.viewport_rect_height);
            rect_map_mode.y         = _camera_props.map_mode_settings.viewport_rect_ypos;
        }
        
        void OnDestroy() {
            _tween_zoom?.Kill();
            _tween_zoom = null;
        }

        void LateUpdate()
        {
            if(PausePanel.is_active)
                return;

            // Runs before input, so _last_zoom_ratio equals _zoom_ratio here, and any zoom input
            // below makes them differ for the rest of this frame.
            SetZoomRatio();

            if (!locked_by_tween && InputManager.instance != null) {
                var actions         = InputManager.instance.Actions;
                var normalized_pos  = (Vector2) camera.ScreenToViewportPoint(actions.GetPosition());
                // Viewport coordinates fall in [0, 1] only when the pointer is inside this
                // camera's viewport rect.
                bool is_over_map    = normalized_pos.x >= 0f && normalized_pos.x <= 1f && normalized_pos.y >= 0f && normalized_pos.y <= 1f;

                // Any pointer movement counts as activity that postpones the return to tracking,
                // unless the car is traveling.
                bool back_to_tracking = actions.GetDeltaPos() != Vector2.zero;

                if (!_controls_locked)
                {
                    //ZOOM CONTROLL

                    if (actions.IsController() || is_over_map ){
                        // The step is scaled by the zoom curve at the current ratio and by frame
                        // time. For example, ratio 0.5, curve value 2, input 1 and deltaTime 0.02
                        // give 0.54.
                        _zoom_ratio = Mathf.Clamp(
                                    _zoom_ratio + actions.GetZoomValue()*_camera_props.zoom_curve.Evaluate(_zoom_ratio)*Time.deltaTime,
                                        0f, 1f
                                        );
                    }


                    bool use_map_move = false;
                    

                    // Panning is read only in frames where zoom did not change.
                    if( this._last_zoom_ratio == this._zoom_ratio ) {

                		if (actions.IsMouseKeyboard()) {
                            if (actions.map_move.WasPressed && is_over_map) {
                            _is_mouse_moving_map = true;
                            } else if (actions.map_move.WasReleased) {
                                _is_mouse_moving_map = false;
                            }
                		} 

                        var conditionOk = (actions.IsMouseKeyboard() && (_is_mouse_moving_map ) ) ||  (
                                actions.IsController() && actions.Camera_move.Value != Vector2.zero )  ;

                        if (conditionOk) {
                            Vector2 delta_pos = actions.IsMouseKeyboard() ? actions.GetDeltaPos():actions.GetMapDeltaPos();

                            Vector2 pos = actions.GetPosition();
                            Vector2 prev_pos = pos-delta_pos;

                            // Unprojecting the current and previous screen points gives the pan
                            // distance in world units, so a drag matches the cursor at any zoom.
                            var from = camera.ScreenToWorldPoint(pos).SwapYZ();
                            var to   = camera.ScreenToWorldPoint(prev_pos).SwapYZ();

                            Vector2 deltaPos = (from-to);
                             
                            if(deltaPos != Vector2.zero) {
                                _cursor_is_locked = true;

                                if (actions.IsMouseKeyboard()) {

                                    Vector3 oldCamPos = this.transform.position;
                                    // Mouse drags move opposite to the delta so the grabbed point
                                    // stays under the cursor; controller input moves with the
                                    // stick instead.
                                    this.transform.Translate(-deltaPos);

                                } else if (actions.IsController()) {
                                    this.transform.Translate(deltaPos);
                                }

                                use_map_move = true;
                            }
                        }
                    } else if (_cursor_is_locked) {
                        // Reached only in frames where zoom changed, and releases the cursor if a
                        // pan had marked it locked.
                        _cursor_is_locked = false;
                        CursorBehaviour.instance.UnlockCursor();
                    }

                    // BACK TO MAP TRACKING

                    if( _last_zoom_ratio != _zoom_ratio
                    || use_map_move
                    || back_to_tracking && !CarManager.instance.is_traveling){

                        // Zoom, pan or pointer activity restarts the countdown, so tracking
                        // resumes only after delay_before_back_track seconds without activity. The
                        // delay ignores time scale.
                        if(_tween_back_to_object_track_delay != null){
                            _tween_back_to_object_track_delay.Restart(true, -1f);
                        } else {
                            _tween_back_to_object_track_delay = DOVirtual.DelayedCall(
                                _camera_props.delay_before_back_track,
                                RestartObjectTracking,
                                ignoreTimeScale: true);
                        }
                    }
                    else if(_tween_back_to_object_track_delay == null && tracked_object != null) {
                        // With no countdown pending, the camera is placed on the tracked object
                        // every frame, before the clamp below.
                        WarpGame(tracked_object.GetPosition());
                    }

                    var boundaries = _distance_field_gen.boundaries;
                    var cam_pos = camera.transform.position;

                    // The z range is 70% of the half-height at ratio 0 and the full half-height at
                    // ratio 1. For example, center 0, size 1000 and ratio 0.5 give 425 and -425.
                    // zMin is the upper limit here and zMax the lower.
                    float zMin = boundaries.center.z + (boundaries.size.z / 2) * Mathf.Lerp(0.7f, 1, zoom_ratio);
                    float zMax = boundaries.center.z - (boundaries.size.z / 2) * Mathf.Lerp(0.7f, 1, zoom_ratio);

                    if (cam_pos.z >= zMin) {
                        cam_pos.z = zMin;
                    } else if (cam_pos.z <= zMax) {
                        cam_pos.z = zMax;
                    }

                    if (cam_pos.x >= boundaries.center.x + (boundaries.size.x / 2)) {
                        cam_pos.x = boundaries.center.x + (boundaries.size.x / 2);
                    } else if (cam_pos.x <= boundaries.center.x - (boundaries.size.x / 2)) {
                        cam_pos.x = boundaries.center.x - (boundaries.size.x / 2);
                    }

                    // Moving a deltaTime·20 fraction of the way toward the clamped position eases
                    // the camera back inside instead of snapping it. camera.transform is this
                    // object's own transform.
                    camera.transform.position 
                        = Vector3.Lerp(
                            camera.transform.position,
                            cam_pos,
                            Time.deltaTime*20f
                        );
                    
                } else if(_tween_back_to_object_track_delay == null && tracked_object != null) {
                    
                    // With controls locked, the camera only follows the tracked object.
                    WarpGame(tracked_object.GetPosition());
                }
            }
        }

        #endregion

        #region Public Methods

        public void LockControls(bool v)
        {
            _controls_locked = v;
        }

        #endregion

        #region Private Methods

        /* on call of the Delayed animation 

            if there's a tracked_car, it will reZoom to Default value on its position.
            on choosed duration, else this function doesn't affect anything else.
        */

        void RestartObjectTracking(){ 
            
            // Cleared first so that, once the zoom tween ends, LateUpdate follows the object each
            // frame again.
            _tween_back_to_object_track_delay = null;

            if(tracked_object != null){
                    ZoomToGame(_camera_props.default_zoom_ratio, tracked_object.GetPosition());
            }
        }

        /// <summary>
        /// Applies a changed _zoom_ratio to orthographicSize, lerping from cam_max_size at 0 to
        /// cam_min_size at 1; sizes 500 and 100 at ratio 0.25 give 400. Outside tweens and locked
        /// controls, it shifts the camera by the change in the cursor's world point, so that point
        /// stays under the cursor.
        /// </summary>
        void SetZoomRatio(){

			if( _last_zoom_ratio != _zoom_ratio ) { 

				var screenMousePos 	= InputManager.instance.Actions.GetPosition();
            	var worldPosBefore 	= camera.ScreenToWorldPoint(screenMousePos);

                camera.orthographicSize 
                    = Mathf.Lerp(
                        (float)_camera_props.cam_max_size,
                        (float)_camera_props.cam_min_size,
                        _zoom_ratio
                    );

                if( !locked_by_tween && !this._controls_locked) {
                  	var worldPosAfter = camera.ScreenToWorldPoint(screenMousePos);
                    WarpWorld(camera.transform.position  + (worldPosBefore-worldPosAfter));
                }

            	_last_zoom_ratio = _zoom_ratio;
            }                
        }

        public void WarpWorld(Vector3 world_position){
            // Height is pinned at 800 whatever the caller passes; position tweens also go through
            // here.
            world_position.y = 800f;
            this.transform.position = world_position;
        }

        public void WarpGame(Vector3 game_position){

            var settings                    = MapSettings.instance.settings;
            // The game position is converted to world space, made relative to the superloop world
            // center, moved from the XY plane into XZ, then lifted to the camera height.
            this.transform.position = (settings.GameToWorldPosition(game_position)
                -settings.superloop_data.world_center).ToVector3SwapYZ()+Vector3.up*800f;
        }

        /* Tween sequences -- Zoom, Warp... */

        public void ZoomToWorld(float zoom_target, Vector3 world_position, float duration = 1f){
            // A call made while a sequence runs is dropped, not queued.
            if(!locked_by_tween){

                _tween_zoom 
                    = DOTween.Sequence();

                    // Both tweens are joined, so zoom and position run in parallel with the same
                    // easing. The position setter is WarpWorld, which keeps the height at 800.
                    _tween_zoom
                        .Join(
                            DOTween.To(
                                () => _zoom_ratio,
                                x => _zoom_ratio = x,
                                zoom_target,
                                duration
                            )
                            .SetEase(Ease.InOutSine)
                        );

                    _tween_zoom
                        .Join(
                            DOTween.To(
                                () => transform.position,
                                WarpWorld,
                                world_position,
                                duration
                            )
                            .SetEase(Ease.InOutSine)
                        );
            }
        }

        public void ZoomToGame(float zoom_target, Vector2 game_position, float duration = 1f){
            if(!locked_by_tween){

                var settings            = MapSettings.instance.settings;
                // Same conversion as WarpGame but without the height, which WarpWorld adds during
                // the tween.
                Vector3 world_position  = (settings.GameToWorldPosition(game_position)
                                            -settings.superloop_data.world_center).ToVector3SwapYZ();
       
                ZoomToWorld(zoom_target, world_position, duration);
            }
        }

        public void ZoomTo(Bounds bounds, float speed = 1f){

            // Tracking stops so the camera stays on the bounds after the tween.
            StopObjectTracking();
            // The padding adds 1000 to the z size, and half of the padded size becomes the target
            // orthographic size.
            bounds.size += new Vector3(0, 20, 1000);

            float z;

            float aspect    = camera.aspect;
            z     = bounds.size.z / 2;

            // InverseLerp maps that size back to a ratio clamped to [0, 1]. For example, max 500,
            // min 100 and padded size 600 give z 300 and ratio 0.5. Only the z extent is used.
            float zoom_target = Mathf.InverseLerp(
                (float)_camera_props.cam_max_size, 
                (float)_camera_props.cam_min_size, 
                z
            );

            ZoomToWorld(zoom_target, bounds.center, speed);
        }


        
        #endregion

        #region   Object tracking


        /// <summary>
        /// Sets the target before a 2-second zoom to it; once the tween ends, LateUpdate keeps the
        /// camera on the object.
        /// </summary>
        public void StartObjectTracking(IMapObject tracked, float zoom_ratio = 1f){
            
            tracked_object = tracked;
            ZoomToGame(zoom_ratio, tracked.GetPosition(), 2f);
        }

        public void StopObjectTracking(){
            tracked_object = null;
        }
        #endregion
    }
}
