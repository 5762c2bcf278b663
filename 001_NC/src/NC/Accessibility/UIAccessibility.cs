/*
 * Rescales a text component on the same object to match the saved text size setting. Start records
 * the base sizes and margins of a TextMeshPro text, or the size of a legacy Text if there is none,
 * and then calls Apply. Apply multiplies those bases by the factor from GetFactor and, for
 * TextMeshPro, widens the margins by one per-level step for each level. OnEnable applies again, so
 * a changed setting shows the next time the object is enabled.
 */
using NC.Save;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NC.Accessibility
{
    [System.Serializable]
    public struct MarginsModifier 
    {
        public float top;
        public float bottom;
        public float left;
        public float right;

        public Vector4 ToVector4()
        {
            // Ordered left, top, right, bottom to match the margin vector it is added to in Apply.
            return new Vector4(left, top, right, bottom);
        }
    }

    public class UIAccessibility : MonoBehaviour
    {
        [SerializeField]
        MarginsModifier _margin_per_level;

        TextMeshProUGUI _text_tmpro;
        private Text _text;

        float base_font_size;
        float base_min_size;
        float base_max_size;

        Vector4 base_margins;

        bool initialized = false;

        private void Start()
        {
            _text_tmpro = GetComponent<TextMeshProUGUI>();   

            if (_text_tmpro != null)
            {
                base_font_size = _text_tmpro.fontSize;
                base_min_size = _text_tmpro.fontSizeMin;
                base_max_size = _text_tmpro.fontSizeMax;
                base_margins = _text_tmpro.margin;
            }
            else
            {
                _text = GetComponent<Text>();
                base_font_size = _text.fontSize;
            }

            Apply();

            initialized = true;
        }

        private void OnEnable()
        {
            // OnEnable runs before the first Start, when no base sizes are recorded yet, so it
            // waits until Start has applied once.
            if (!initialized) return;
            Apply();        
        }

        public void Apply()
        {
            float font_factor = GetFactor();
            int level = 0;

            if (CommonDataManager.IsLoaded)
            {
                // The level is the setting's integer value, and the per-level margin step is
                // multiplied by it below.
                level = (int)CommonDataManager.config.text_size;
            }

            if (_text_tmpro != null)
            {
                if (_text_tmpro.enableAutoSizing)
                {
                    // With auto sizing on, the min and max bounds are scaled instead of the size,
                    // because the component chooses a size between them.
                    _text_tmpro.fontSizeMin = base_min_size * font_factor;
                    _text_tmpro.fontSizeMax = base_max_size * font_factor;
                }
                else
                {
                    _text_tmpro.fontSize = base_font_size * font_factor;
                }
                _text_tmpro.margin = base_margins + _margin_per_level.ToVector4() * level;
            }
            else if (_text != null)
            {
                // Legacy Text takes a whole-number size, rounded up: a base of 14 at factor 1.15
                // gives 16.1, which is set as 17.
                _text.fontSize = Mathf.CeilToInt(base_font_size * font_factor);
            }
        }

        private float GetFactor()
        {
            // Until the save data is loaded, text keeps its base size.
            if (!CommonDataManager.IsLoaded)
            {
                return 1f;
            }

            switch (CommonDataManager.config.text_size)
            {
                case ETextSize.One:
                    return 1.15f;
                case ETextSize.Two:
                    return 1.25f;
                case ETextSize.Three:
                    return 1.5f;
                case ETextSize.Normal:
                default:
                    return 1f;
            }
        }

    }
}
