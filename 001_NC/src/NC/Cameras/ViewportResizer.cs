/*
 * Splits the screen between a map camera and a car camera. ShowMap and ShowCar build the target
 * viewport rectangles and car lens settings. StartTransition then plays a cutscene for some
 * transition types, and DoTransition applies the layout at once and calls the callback. A mode
 * field makes a repeated call for the layout already shown do nothing.
 */
using NC.Cutscenes;
using DG.Tweening;
using Cinemachine;
using UnityEngine;

namespace NC.Cameras
{
    public class ViewportResizer : MonoBehaviour
    {
        /// <summary>
        /// The first instance to wake is kept, and any later one destroys only its own component.
        /// </summary>
        public static ViewportResizer instance { get; private set; }
        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            else if (instance != this)
            {
                Destroy(this);
            }
        }
        public enum TransitionType
        {
            None,
            BeginNight,
            DialogStart,
            DialogEnd,
            PassengerForced,
            RadioIn,
            RadioOut,
            NewsPaperIn,
            NewsPaperOut,
        }

        [SerializeField]
        private Camera cam_map;
        [SerializeField]
        private Camera cam_car;
        [SerializeField] 
        private CinemachineVirtualCamera virtual_cam_car;


        [System.Serializable]
        public class CameraConfig
        {
            public CameraConfig(Rect rect, float fov, float y_pos)
            {
                this.rect = rect;
                this.fov = fov;
                this.y_pos = y_pos;
            }

            public Rect rect { get; private set; }
            public float fov { get; private set; }
            public float y_pos { get; private set; }
        }

        // Start is called before the first frame update
        void Start()
        {

        }

        private const int MAP_MODE = 1;
        private const int CAR_MODE = 2;

        /// <summary>
        /// Starts at neither mode, so the first call to ShowMap or ShowCar always applies its
        /// layout.
        /// </summary>
        private int _mode = 0;

        public void ShowMap(TransitionType transition, bool instant = false, System.Action callback = null)
        {
            if(_mode != MAP_MODE)
            {
                _mode = MAP_MODE;
                // These are copies of the current rects, so x and width are kept and only height
                // and y change.
                Rect map_rect = this.cam_map.rect;
                Rect car_rect = this.cam_car.rect;

                // The map fills the whole viewport and the car view gets zero height, which makes
                // DoTransition disable the car camera.
                map_rect.height = 1f;
                map_rect.y = 0f;
                car_rect.height = 0f;
                car_rect.y = 0f;

                StartTransition(transition, new CameraConfig(map_rect, 0f, 0f), new CameraConfig(car_rect, 0f, 0f), instant ? 0 : 1, callback);
            }
        }

        public void ShowCar(TransitionType transition, bool instant = false, System.Action callback = null)
        {
            if(_mode != CAR_MODE)
            {
                _mode = CAR_MODE;
                Rect map_rect = this.cam_map.rect;
                Rect car_rect = this.cam_car.rect;

                // Viewport y counts from the bottom, so the map takes the top third and the car
                // view takes the lower two thirds, with a 12 degree field of view.
                map_rect.height = 0.333333f;
                map_rect.y = 0.666666f;
                car_rect.height = 0.666666f;
                car_rect.y = 0f;

                StartTransition(transition, new CameraConfig(map_rect, 0f, 0f), new CameraConfig(car_rect, 12f, -0.0053f), instant ? 0 : 1, callback);
            }
        }

        private void StartTransition(TransitionType transition, CameraConfig map_config, CameraConfig car_config, float transition_duration, System.Action callback)
        {
            string cutscene = string.Empty;
            // Only DialogEnd, RadioIn and NewsPaperIn name a cutscene. Every other type plays none
            // and goes straight to the layout change.
            switch (transition)
            {
                case TransitionType.DialogEnd: cutscene = "TaximeterOFF"; break;
                case TransitionType.RadioIn: cutscene = "RadioOn"; break;
                case TransitionType.RadioOut: break;
                case TransitionType.NewsPaperIn: cutscene = "ReadingNewspaper_Loop"; break;
                case TransitionType.NewsPaperOut: break;
            }

            if (!string.IsNullOrEmpty(cutscene))
            {
                CutscenePlayer.instance.PlayCutscene(cutscene, null, false, null);
            }

            DoTransition(map_config, car_config, transition_duration, callback);
        }

        private void DoTransition(CameraConfig map_config, CameraConfig car_config, float transition_duration, System.Action callback)
        {
            cam_car.rect = car_config.rect;
            virtual_cam_car.m_Lens.FieldOfView = car_config.fov;
            cam_car.fieldOfView = car_config.fov;
            cam_map.rect = map_config.rect;

            // Each camera renders only while its viewport has some height, and a camera with zero
            // height is disabled.
            cam_map.enabled = cam_map.rect.height > 0f;
            cam_car.enabled = cam_car.rect.height > 0f;

            cam_car.transform.DOLocalMoveY(car_config.y_pos, 0.01f);


            // The callback runs right after the layout is set, before the 0.01 second height tween
            // above has finished.
            if (callback != null) callback();
        }
    }
}
