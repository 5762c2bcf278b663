/*
 * Moves this object by a fraction of another UIParallax's current offset, so with the default
 * factor of 0.5 it travels half as far; it holds still while no target is set or the pause panel
 * is active.
 */
using UnityEngine;

namespace NC.UI
{
    public class UIParallaxRelative : MonoBehaviour
    {
        [SerializeField]
        private UIParallax target;
        [SerializeField]
        private float factor = 0.5f;

        private Vector2 start_position;
        private Vector2 scroll_target;

        private void Start()
        {
            start_position = transform.localPosition;
            scroll_target = Vector2.zero;
        }

        private void Update()
        {
            if(target == null)
            {
                return;
            }

            if(PausePanel.is_active)
            {
                return;
            }

            scroll_target = target.Scroll * factor;
            transform.localPosition = start_position + scroll_target;
        }
    }
}
