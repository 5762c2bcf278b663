/*
 * Asset holding the map camera's zoom limits, zoom curve, viewport layouts and the delay before
 * the camera returns to a tracked object.
 */
using UnityEngine;

namespace NC.Map.Visualizer {
    [CreateAssetMenu(fileName = "MapCameraProperties", menuName = "Night Call/Map/Map Camera Properties")]
    public class MapCameraProperties : ScriptableObject {

        /// <summary>
        /// Orthographic size at zoom ratio 0; cam_min_size is the size at ratio 1.
        /// </summary>
        public int              cam_max_size;
        public int              cam_min_size;
        public float            zoom_duration;
        [Range(0f, 1f)]
        public float            default_zoom_ratio;
        /// <summary>
        /// Sampled at the current zoom ratio to scale zoom input speed.
        /// </summary>
        public AnimationCurve   zoom_curve;


        //  HORIZONTAL - MAP MODE

        [System.Serializable]
        public class CameraMapModeSetting {
            public float viewport_rect_height;
            public float viewport_rect_ypos;
        }

        public CameraMapModeSetting map_mode_settings;
        public CameraMapModeSetting car_mode_settings;

        //  DELAYED BACK TO TRACKING FUNCTION

        public float delay_before_back_track; 
        public float zoom_speed_factor;
    }
}
