/*
 * Plays the intro shown at the start of a night and then removes itself. Start prepares
 * transparent night and count texts, plus a clock text only when the save has a car position.
 * StartIntroSequence shows the map, has the camera track the car at a close zoom, and builds one
 * DOTween sequence. That sequence fades the texts in, plays an optional sound, starts the car
 * state machine, zooms back out and fades everything away. On completion the caller's callback
 * runs and the panel's GameObject is destroyed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using NC.Save;
using TMPro;
using NC.Map.Visualizer;
using NC.Car;
using NC.Cameras;
using NC.Music;
using NC.Timeline;

namespace NC.UI
{
    public class IntroDayPanel : MonoBehaviour
    {
        public static IntroDayPanel instance { get; private set; }

        [SerializeField]
        private TextMeshProUGUI _night_text = null;
        [SerializeField]
        private TextMeshProUGUI _count_text = null;
        [SerializeField]
        private TextMeshProUGUI _clock_text = null;
        [SerializeField]
        private Image _background_img = null;

        private Sequence _sequence = null;

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            else if (instance != this)
            {
                // A second instance destroys only its own component, not its GameObject.
                Destroy(this);
            }
        }

        private void Start()
        {
            int night_id = SaveManager.instance.current_save.current_night.night_id;
            _count_text.text = night_id.ToString();

            _night_text.color = new Color(_night_text.color.r, _night_text.color.g, _night_text.color.b, 0f);
            _count_text.color = new Color(_count_text.color.r, _count_text.color.g, _count_text.color.b, 0f);

            if (SaveManager.instance.current_save.car_has_position)
            {
                _clock_text.gameObject.SetActive(true);
                // Left empty when no TimelineManager exists.
                _clock_text.text = TimelineManager.instance != null ? TimelineManager.instance.GetClock(0) : string.Empty;
                _clock_text.color = new Color(_clock_text.color.r, _clock_text.color.g, _clock_text.color.b, 0f);
            }
            else
            {
                _clock_text.gameObject.SetActive(false);
            }
        }

        private void Update()
        {
        }

        public void StartIntroSequence(System.Action callback)
        {
            // ZoomToHome.
            ViewportResizer.instance.ShowMap(ViewportResizer.TransitionType.BeginNight);

            MapCameraController cam_controller = MapVisualizer.instance.cam_controller;
            // The camera starts tracking the car and is zoomed to 0.05 around its current
            // position.
            cam_controller.StartObjectTracking(CarManager.instance, 0.05f);
            cam_controller.ZoomToWorld(0.05f, cam_controller.camera.transform.position, 0f);

            _sequence = DOTween.Sequence();

            _sequence.Append(_night_text.DOFade(1f, 0.1f));
            _sequence.Join(_count_text.DOFade(1f, 0.1f));

            // Sound.
            SoundProperties sound_props = Configurator.instance.game_props.sound_props;
            if (!string.IsNullOrEmpty(sound_props.car_new_night))
            {
                _sequence.AppendCallback(() =>
                {
                    MusicManager.instance.PlayEventRef(sound_props.car_new_night);
                });
            }


            // Put it at the start of the night.
            _sequence.AppendCallback(() =>
            {
                CarManager.instance.StartCarStateMachine();
            });

            // Relies on Start having set the clock's active state. With the clock, the steps are a
            // 0.1 s fade-in, 1 s, a 0.1 s clock fade and 1 s, so the zoom-out starts at 2.2 s;
            // without it, the zoom-out starts at 2.1 s.
            if (_clock_text.gameObject.activeInHierarchy)
            {
                _sequence.AppendInterval(1f);
                _sequence.Append(_clock_text.DOFade(1f, 0.1f));
                _sequence.AppendInterval(1f);
            }
            else
            {
                _sequence.AppendInterval(2f);
            }


            _sequence.AppendCallback(() =>
            {
                cam_controller.ZoomToWorld(cam_controller.camera_props.default_zoom_ratio, cam_controller.camera.transform.position, 1f);
            });

            // Joined to the zoom callback, so the background fade starts together with the zoom
            // call. The text fade-out appended next begins after it, e.g. from 3.2 s to 4.2 s when
            // the clock is shown.
            _sequence.Join(_background_img.DOFade(0f, 1f));

            _sequence.Append(_night_text.DOFade(0f, 1f));
            _sequence.Join(_count_text.DOFade(0f, 1f));
            if (_clock_text.gameObject.activeInHierarchy)
            {
                _sequence.Join(_clock_text.DOFade(0f, 1f));
            }


            _sequence.OnComplete(() =>
            {
                OnSequenceOver(callback);
            });
        }

        /// <summary>
        /// Runs the caller's callback before destroying the GameObject.
        /// </summary>
        private void OnSequenceOver(System.Action callback)
        {
            if (callback != null)
            {
                callback();
            }

            Destroy(this.gameObject);
        }

        public void Clear()
        {
            // Destroys the panel without running the sequence's callback.
            Destroy(this.gameObject);
        }
    }
}
