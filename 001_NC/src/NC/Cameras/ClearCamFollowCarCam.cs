/*
 * Copies the world position and rotation of the assigned car camera onto this object every frame.
 */
using UnityEngine;

namespace NC.Cameras
{
    public class ClearCamFollowCarCam : MonoBehaviour
    {
        [SerializeField]
        private Transform _car_camera;

        private void Update()
        {
            transform.position = _car_camera.transform.position;
            transform.rotation = _car_camera.transform.rotation;
        }
    }
}
