/*
 * Zooms an orthographic camera each frame by accumulating input into a 0–1 ratio and mapping it
 * between the max and min sizes.
 */
using NC.Inputs;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class MapMeshCameraController : MonoBehaviour
{
    // Components
    private Camera _camera;

    // Settings
    [SerializeField] private int _cam_max_size;
    [SerializeField] private int _cam_min_size;
    [SerializeField] private AnimationCurve _zoom_curve;

    // State
    private float _zoom_ratio = 0;




    private void Awake()
    {
        _camera = GetComponent<Camera>();
    }

    private void Update()
    {
        if (InputManager.instance != null)
        {
            InputActionSet inputAction = InputManager.instance.Actions;

            // The curve sets the step at the current ratio. For example, ratio 0.5, input 1 and
            // curve 0.5 give 0.52.
            _zoom_ratio = Mathf.Clamp(_zoom_ratio + inputAction.GetZoomValue() * _zoom_curve.Evaluate(_zoom_ratio) * 0.04f, 0, 1);

            // Ratio 0 gives `_cam_max_size` and ratio 1 gives `_cam_min_size`.
            _camera.orthographicSize = Mathf.Lerp(_cam_max_size, _cam_min_size, _zoom_ratio);
        }
    }
}
