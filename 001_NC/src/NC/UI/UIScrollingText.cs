/*
 * Animates a displayed number as a rolling counter between two Text objects. Awake clones the
 * serialized Text and places the clone one text height above it. SetValue starts stepping from the
 * last settled value toward a target, and Update slides both texts one text height per time slice.
 * When a slice ends, Loop swaps the current and next roles and writes the next value. If the
 * clone's scale starts below one, SetValue tweens the number in the single Text instead.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace NC.UI
{
    public class UIScrollingText : MonoBehaviour
    {
        [SerializeField]
        private Text text;
        [SerializeField]
        private string number_format = "0";
        
        private Text text_up;

        private Text current;
        private Text next;

        private bool scroll;
        private Vector2 start_position;
        private Vector2 size;

        private int direction;
        private int scroll_direction;
        private float value_current;
        private float value_from;
        private float value_to;
        private float value_step;

        private float previous_movement;
        private float elapsed_time;
        private float expected_time;

        /// <summary>
        /// This is true when Awake found the clone's starting x scale below one, and from then on
        /// SetValue takes the tween path only.
        /// </summary>
        private bool _disableScrollHack;
        private Tweener _tweenHack;

        public Text Text
        {
            get { return text; }
        }

        public float CurrentValue
        {
            get { return value_current; }
        }

        public float TargetValue
        {
            get { return value_to; }
        }

        void Awake()
        {
            scroll = false;

            if (text.gameObject == this.gameObject)
            {
                Debug.LogError("ACHTUNG§ Text MUST be a children of this script's gameObject!");
                return;
            }

            start_position = text.rectTransform.anchoredPosition;
            size = text.rectTransform.rect.size;

            text_up = Instantiate(text);
            text_up.transform.SetParent(text.transform.parent);
            if(text_up.transform.localScale.x < 1f)
            {
                // hideous hack here
                text_up.transform.localScale = Vector3.one;
                _disableScrollHack = true;
                text_up.gameObject.SetActive(false);
            }
            text_up.rectTransform.position = text.rectTransform.position + new Vector3(0, size.y);
            text_up.rectTransform.sizeDelta = text.rectTransform.sizeDelta;
        }

        void Update()
        {
            if (scroll)
            {
                elapsed_time += Time.deltaTime;
                elapsed_time = Mathf.Clamp(elapsed_time, 0f, expected_time);

                // The fraction of this step's time that has passed; moving by just the change
                // since the last frame keeps each step's total move at exactly one text height, in
                // the sign of scroll_direction.
                float movement_percentage = elapsed_time / expected_time;
                float movement = Mathf.Lerp(0f, size.y * scroll_direction, movement_percentage);

                current.transform.position += new Vector3(0f, movement - previous_movement);
                next.transform.position += new Vector3(0f, movement - previous_movement);
                previous_movement = movement;

                if(movement_percentage >= 1f)
                {
                    Loop();
                }
            }

            if (current != null && next != null)
            {
                current.name = "Current";
                next.name = "Next";
            }
        }

        /// <summary>
        /// Disabling finishes any roll at once: the target becomes the shown value and both texts
        /// return to place, so an interrupted roll never resumes midway.
        /// </summary>
        private void OnDisable()
        {
            value_current = value_to;
            value_from = value_to;
            scroll = false;

            if (current != null)
            {
                current.rectTransform.anchoredPosition = start_position;
                next.rectTransform.anchoredPosition = start_position + new Vector2(0, size.y);
            }

            if (text != null)
            {
                text.text = value_current.ToString(number_format);
            }

            if (text_up != null)
            {
                text_up.text = value_current.ToString(number_format);
            }
        }

        /// <summary>
        /// Puts the text that just scrolled out one text height beyond the incoming one, on the
        /// side new values come from, restores it to full opacity if it had faded out, and swaps
        /// the roles.
        /// </summary>
        private void LoopText()
        {
            var old = current;

            old.rectTransform.anchoredPosition = new Vector2(
                next.rectTransform.anchoredPosition.x,
                next.rectTransform.anchoredPosition.y + size.y * -1 * scroll_direction
            );

            if (old.color.a <= 0f)
            {
                old.color = new Color(old.color.r, old.color.g, old.color.b, 1f);
            }

            current = next;
            next = old;
        }

        private void Loop()
        {
            LoopText();

            elapsed_time = 0f;
            previous_movement = 0f;

            // Stops once the current value has reached or passed the target in the direction of
            // travel and snaps to the target; otherwise it advances one step.
            if ((value_current >= value_to && direction > 0) || (value_current <= value_to && direction < 0))
            {
                scroll = false;
                value_current = value_to;
                value_from = value_to;
                current.text = value_current.ToString(number_format);
            }
            else
            {
                value_current += value_step;
            }

            // Clamping keeps the incoming text from passing the target: counting by 1 from 3 to
            // 4.5, the next text shows 4, then 4.5 instead of 5.
            float v = direction > 0 ? Mathf.Min(value_current, value_to) : Mathf.Max(value_current, value_to);
            next.text = v.ToString(number_format);
        }

        /// <summary>
        /// Shows from in both texts without animating; the sign of step is dropped because SetValue
        /// applies the direction of travel.
        /// </summary>
        public void Init(float from, float step)
        {
            scroll = false;
            value_from = from;
            value_current = from;
            value_to = from;
            value_step = Mathf.Abs(step);
            text.text = value_from.ToString(number_format);
            text_up.text = value_from.ToString(number_format);
        }

        public void SetValue(float to, float duration)
        {
            // While the object is inactive, the target goes straight into the main Text and none
            // of the stored values change.
            if(!isActiveAndEnabled)
            {
                text.text = to.ToString(number_format);
                return;
            }

            if (value_current == to)
            {
                return;
            }

            // Direction is measured from value_from, which changes only when a roll finishes or
            // the object is disabled.
            direction = (int)Mathf.Sign((to - value_from));
            scroll_direction = direction * -1;

            value_step = (Mathf.Abs(value_step) * direction);
            value_to = to;

            if(!_disableScrollHack)
            {
                if(scroll == false)
                {
                    value_current = value_from + value_step;

                    if (direction < 0)
                    {
                        current = text_up;
                        next = text;

                        current.rectTransform.anchoredPosition = start_position;
                        next.rectTransform.anchoredPosition = start_position + new Vector2(0, -size.y);
                    }
                    else
                    {
                        current = text;
                        next = text_up;

                        current.rectTransform.anchoredPosition = start_position;
                        next.rectTransform.anchoredPosition = start_position + new Vector2(0, size.y);
                    }
                }

                current.text = value_from.ToString(number_format);
                next.text = value_current.ToString(number_format);

                // Each step gets an equal slice of the duration: from 0 to 4.5 with step 1 over 1
                // second gives ceil(4.5) = 5 steps of 0.2 seconds each.
                int number_of_steps = Mathf.CeilToInt(Mathf.Abs((value_to - value_from)) / Mathf.Abs(value_step));
                expected_time = duration / number_of_steps;
                scroll = true;
            }
            else
            {
                // Killing the earlier tween without completing it stops it from writing the value
                // alongside the new one.
                if (_tweenHack != null)
                {
                    _tweenHack.Kill(false);
                }
                _tweenHack = (
                    DOTween.To(() => value_current, x => value_current = x, value_to, duration)
                
                ).OnUpdate(() => {
                    text.text = value_current.ToString(number_format);
                });
            }
            
        }
    }
}
