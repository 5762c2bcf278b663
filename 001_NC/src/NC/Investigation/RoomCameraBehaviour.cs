/*
 * Moves the attached virtual camera inside a rectangle centred on its start position, turning the
 * pointer's viewport position into a target point each late update. Start builds the rectangle
 * once from _view_size. OnEnable and the pause panel open a short eased catch-up window, after
 * which the camera snaps to the target.
 */
using UnityEngine;

namespace NC.Investigation
{
    [RequireComponent(typeof(Cinemachine.CinemachineVirtualCamera))]
    public class RoomCameraBehaviour : MonoBehaviour
    {
        [SerializeField]
        CamUpAxis _up_axis;

        [SerializeField]
        Vector2 _view_size;

        /// <summary>
        /// World-space rectangle on XY, or on XZ when the up axis is z, with the z value stored in
        /// its y. It is set only in Start.
        /// </summary>
        Rect _limits;

        public Camera camera
        {
            get { return Camera.main; }
        }

        void Start()
        {
            Vector2 pos = transform.position;
            if (_up_axis == CamUpAxis.z)
            {
                pos.y = transform.position.z;
            }

            Rect rect = new Rect(pos - (_view_size / 2), _view_size);

            _limits = rect;
        }

        float lerp_cooldown;

        void OnEnable()
        {
            lerp_cooldown = 0.5f;
        }

        void LateUpdate()
        {
            if (UI.PausePanel.is_active)
            {
                lerp_cooldown = 0.5f;
                return;
            }

            Vector2 raw = Inputs.InputManager.instance.Actions.GetPosition();

            Vector2 mouse = camera.ScreenToViewportPoint(raw);

            Vector3 pos = transform.position;
            // The horizontal mapping runs from xMax to xMin, so a pointer at the left edge (x 0)
            // puts the camera at xMax.
            pos.x = Mathf.Lerp(_limits.xMax, _limits.xMin, mouse.x);
            if (_up_axis == CamUpAxis.y)
            {
                pos.y = Mathf.Lerp(_limits.yMin, _limits.yMax, mouse.y);
            }
            else
            {
                pos.z = Mathf.Lerp(_limits.yMax, _limits.yMin, mouse.y);
            }

            // For half a second the camera covers 12*deltaTime of the remaining gap each frame
            // instead of jumping to the pointer.
            if (lerp_cooldown > 0)
            {
                lerp_cooldown -= Time.deltaTime;

                transform.position = Vector3.Lerp(transform.position, pos, Time.deltaTime * 12);
            }
            else
            {
                transform.position = pos;
            }
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(_limits.center, _limits.size);
        }

        [System.Serializable]
        enum CamUpAxis
        {
            y, z
        }
    }
}
