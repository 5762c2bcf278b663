/*
 * After each frame's updates, places this object at the cursor object's position plus a fixed
 * offset.
 */
using NC.UI;
using UnityEngine;

namespace NC.Utils
{
    public class UIMouseFollower : MonoBehaviour
    {
        [SerializeField] private Vector2 _position_offset;

        void LateUpdate()
        {
            transform.position = CursorBehaviour.instance.transform.position + new Vector3(_position_offset.x, _position_offset.y, 0);
        }
    }
}
