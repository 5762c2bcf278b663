/*
 * Holds the three virtual cameras and switches between them by priority. Each Focus method raises
 * one camera to the high priority and lowers the other two, so Cinemachine makes the raised camera
 * live.
 */
using Cinemachine;
using UnityEngine;

namespace NC.Cameras
{
    public class CameraHolder : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to wake. A later instance removes only its own component and
        /// leaves its game object in place.
        /// </summary>
        public static CameraHolder instance { get; private set; }
        private void Awake()
        {
            if (instance != null)
            {
                Destroy(this);
            }
            else
            {
                instance = this;
            }
        }

        public CinemachineVirtualCamera camera_default;
        public CinemachineVirtualCamera camera_driver;
        public CinemachineVirtualCamera camera_passenger;
        public CinemachineBlenderSettings blend;

        public void FocusDefault()
        {
            camera_default.Priority = GameProperties.CAM_HIG_PRIO;
            camera_driver.Priority = GameProperties.CAM_LOW_PRIO;
            camera_passenger.Priority = GameProperties.CAM_LOW_PRIO;
        }

        public void FocusDriver()
        {
            camera_default.Priority = GameProperties.CAM_LOW_PRIO;
            camera_driver.Priority = GameProperties.CAM_HIG_PRIO;
            camera_passenger.Priority = GameProperties.CAM_LOW_PRIO;
        }

        public void FocusPassenger()
        {
            camera_default.Priority = GameProperties.CAM_LOW_PRIO;
            camera_driver.Priority = GameProperties.CAM_LOW_PRIO;
            camera_passenger.Priority = GameProperties.CAM_HIG_PRIO;
        }
    }
}
