/*
 * Offsets a RectTransform from its starting local position according to where the pointer sits
 * over it. This runs each frame except while the pause panel is active. Scroll exposes the current
 * offset so that UIParallaxRelative can follow it.
 */
using UnityEngine;

namespace NC.UI
{
    public class UIParallax : MonoBehaviour
    {
        [SerializeField]
        private Vector2 min_scroll;
        [SerializeField]
        private Vector2 max_scroll;
        [SerializeField]
        private float direction_from_cursor = -1f;

        private Vector2 start_position;
        private Vector2 scroll_target;

        public Vector2 Scroll
        {
            get { return scroll_target; }
        } 

        private void Start()
        {
            start_position = transform.localPosition;
            scroll_target = Vector2.zero;
        }

        private void Update()
        {
            if (PausePanel.is_active)
            {
                return;
            }

            RectTransform rect = (RectTransform)transform;
            Vector2 mouse = Inputs.InputManager.instance.Actions.GetPosition();

            // Dividing by the rect's width and clamping gives a 0 to 1 fraction: on a rect 1000
            // wide with the pointer at x 250, the lerp goes a quarter of the way from min_scroll.x
            // to max_scroll.x.
            float anchor_pos_x = mouse.x / rect.rect.width;
            anchor_pos_x = Mathf.Clamp(anchor_pos_x, 0f, 1f);

            float anchor_pos_y = mouse.y / rect.rect.height;
            anchor_pos_y = Mathf.Clamp(anchor_pos_y, 0f, 1f);

            scroll_target = new Vector3(
                Mathf.Lerp(min_scroll.x, max_scroll.x, anchor_pos_x),
                Mathf.Lerp(min_scroll.y, max_scroll.y, anchor_pos_y)
            );

            // With the default of -1 the content moves opposite to the pointer.
            scroll_target *= direction_from_cursor;
            transform.localPosition = start_position + scroll_target;
        }
    }
}
