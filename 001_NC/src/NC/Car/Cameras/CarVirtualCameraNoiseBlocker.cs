/*
 * Turns camera shake on the active Cinemachine virtual camera on and off with the car's travel
 * state. Start records the frequency gain of the camera's existing Perlin noise component, then
 * installs a Perlin component with the active profile at zero gain. Update compares the previous
 * frame's travel flag with CarManager's and, only on a change, installs a fresh component: with
 * the recorded gain when travel starts, or with zero gain when it stops. If there is no Perlin
 * component at Start, the recorded gain stays 0.
 */
using Cinemachine;
using UnityEngine;

namespace NC.Car.Cameras {
    public class CarVirtualCameraNoiseBlocker : MonoBehaviour {
        [SerializeField]
        private CinemachineBrain _brain = null;
        private CinemachineBasicMultiChannelPerlin _perlin = null;

        private float _frequency;

        [SerializeField]
        private NoiseSettings _noise_active = null;
        [SerializeField]
        private NoiseSettings _noise_cancel = null;

        /// <summary>
        /// Travel state from the previous frame, so that Update acts only on transitions.
        /// </summary>
        private bool _is_traveling = false;

        private void Start() {
            if (_brain != null) {
                _perlin = ((CinemachineVirtualCamera)_brain.ActiveVirtualCamera).GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();

                if (_perlin != null) {
                    _frequency = _perlin.m_FrequencyGain;
                    _perlin = ((CinemachineVirtualCamera)_brain.ActiveVirtualCamera).AddCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
                    _perlin.m_NoiseProfile = _noise_active;
                    _perlin.m_FrequencyGain = 0;
                }
            }
        }

        private void Update() {
            if (_brain != null) {
                if (_is_traveling && !CarManager.instance.is_traveling) {
                    _perlin = ((CinemachineVirtualCamera)_brain.ActiveVirtualCamera).AddCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
                    _perlin.m_NoiseProfile = _noise_active;
                    _perlin.m_FrequencyGain = 0;
                } else if (!_is_traveling && CarManager.instance.is_traveling) {
                    _perlin = ((CinemachineVirtualCamera)_brain.ActiveVirtualCamera).AddCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
                    _perlin.m_NoiseProfile = _noise_active;
                    _perlin.m_FrequencyGain = _frequency;
                }

                _is_traveling = CarManager.instance.is_traveling;
            }
        }
    }
}
