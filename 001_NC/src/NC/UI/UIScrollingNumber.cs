/*
 * Counts a number with several digits upward through an array of UIScrollingText digits. Setting
 * Value only stores a target. While the target's magnitude exceeds the current value's, Update
 * adds one step every 0.15 seconds. It then formats the result and sends each digit to its own
 * scrolling text.
 */
using UnityEngine;

namespace NC.UI
{
    public class UIScrollingNumber : MonoBehaviour
    {
        [SerializeField]
        private UIScrollingText[] _texts;
        [SerializeField]
        private string _format = "00.0";
        [SerializeField]
        private float _step = 0.1f;

        private float _value;
        private float _target_value;

        public float Value
        {
            get { return _value; }
            // The setter records only the target; the getter returns the value shown so far.
            set
            {
                _target_value = value;
            }
        }

        private void Start()
        {
            foreach (var t in _texts)
            {
                t.Init(0f, 1f);
            }


        }

        System.Collections.IEnumerator Test()
        {
            yield return new WaitForSeconds(1f);
            Value = 42.3f;
        }

        private float cooldown = 0f;
        private void Update()
        {
            if (Mathf.Abs(_target_value) > Mathf.Abs(_value))
            {
                if (cooldown > 0f)
                {
                    cooldown -= Time.deltaTime;
                }
                else
                {
                    cooldown = 0.15f;
                    _value += _step;
                    SetValue(_value);
                }
            }
        }

        private void SetValue(float v)
        {
            _value = v;
            string v_string = v.ToString(_format);

            // Separators are skipped and j counts digits only, so with the format "00.0" the value
            // 4.2 becomes "04.2" and sends 0, 4 and 2 to the first three texts.
            int j = 0;
            for (int i = 0; i < v_string.Length; i++)
            {
                char c = v_string[i];
                if (c == '.' || c == ',')
                {
                    continue;
                }
                int n = int.Parse(c.ToString());
                _texts[j].SetValue(n, 1f);
                j++;
            }
        }
    }
}
