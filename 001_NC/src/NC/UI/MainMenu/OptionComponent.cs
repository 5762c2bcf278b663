/*
 * A menu row that shows a label key and steps through a list of string values. SetData supplies
 * the values, the starting index, a callback and whether the ends wrap. Next and Previous move the
 * selection, play the change animation and sound, and pass the new index to the callback.
 * UpdateDisplay refreshes arrows, colours and text, including localization, on enable, pointer
 * enter and exit, and after each change.
 */
using System;
using System.Collections;
using DG.Tweening;
using FMODUnity;
using NC.I18N;
using NC.Music;
using NC.UI.Menu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NC.UI.MainMenu
{
    public class OptionComponent : ChoiceButton
    {
        [SerializeField]
        private TextMeshProUGUI _value;

        [SerializeField]
        private Image _arrow_left;
        [SerializeField]
        private Image _arrow_right;

        [SerializeField, EventRef]
        private string _sfx_change;

        /// <summary>
        /// Localization key used as the row label.
        /// </summary>
        private string _key_string;
        private string[] _data;
        /// <summary>
        /// Index into _data; SelectedValue treats an index out of range as having no value.
        /// </summary>
        private int _selection;

        /// <summary>
        /// When true, stepping past either end wraps around; when false, the selection stops at the
        /// ends.
        /// </summary>
        private bool _can_cycle;

        private Action<int> _on_selected;

        protected override void OnEnable()
        {
            base.OnEnable();

            // _data is null until SetData has run, and UpdateDisplay reads its length.
            if (_data != null)
            {
                UpdateDisplay();
            }
        }

        /// <summary>
        /// The value's LocalizedText is switched on or off by localize_value, so _value must carry
        /// that component. The base Init runs at the end of the frame from a coroutine, which needs
        /// this object active.
        /// </summary>
        public void SetData(string key, string[] options, int selected_index, Action<int> on_selected = null, bool localize_value = true, bool can_cycle = true)
        {
            _key_string = key;
            _data = options;
            _selection = selected_index;
            _on_selected = on_selected;
            _can_cycle = can_cycle;
            name = "Option - " + key;
            _value.GetComponent<LocalizedText>().is_active = localize_value;
            UpdateDisplay();
            StartCoroutine(WaitAFrameAndInit());
        }

        private IEnumerator WaitAFrameAndInit()
        {
            yield return new WaitForEndOfFrame();
            Init();
        }

        public override void PointerEnter()
        {
            base.PointerEnter();
            UpdateDisplay();
        }

        public override void PointerExit()
        {
            base.PointerExit();
            UpdateDisplay();
        }

        /// <summary>
        /// Does nothing; the selection changes only through Next and Previous.
        /// </summary>
        public override void Click()
        {
            
        }

        /// <summary>
        /// Example with three values at index 2: without cycling nothing happens; with cycling the
        /// index becomes 3, wraps to 0, and the callback receives 0.
        /// </summary>
        public void Next()
        {
            if (_selection < _data.Length - 1 || _can_cycle)
            {
                _selection++;
                if (_selection >= _data.Length)
                {
                    _selection = 0;
                }
                UpdateDisplay();
                ChoiceChangeAnimation(1);
                if (_on_selected != null) _on_selected(_selection);
            }
        }
        
        /// <summary>
        /// Example with three values at index 0 and cycling on: the index becomes -1, wraps to 2,
        /// and the callback receives 2.
        /// </summary>
        public void Previous()
        {
            if (_selection > 0 || _can_cycle)
            {
                _selection--;
                if (_selection < 0 && _can_cycle)
                {
                    _selection = _data.Length - 1;
                }
                UpdateDisplay();
                ChoiceChangeAnimation(-1);
                if (_on_selected != null) _on_selected(_selection);
            }
        }

        /// <summary>
        /// The arrow on the changed side is punched 18 units outward. The value text drops to alpha
        /// 0, fades back in over 0.2 s and is punched 18 units the opposite way.
        /// </summary>
        private void ChoiceChangeAnimation(int direction)
        {
            if (!string.IsNullOrEmpty(_sfx_change))
            {
                MusicManager.instance.PlayEventRef(_sfx_change);
            }

            var arrow = direction > 0 ? _arrow_right : _arrow_left;
            arrow.transform.DOPunchPosition(new Vector3(direction * 18f, 0f, 0f), 0.2f, 10, 1f, false);

            _value.color = new Color(_value.color.r, _value.color.g, _value.color.b, 0f);
            _value.DOFade(1f, 0.2f);
            _value.transform.DOPunchPosition(new Vector3(direction * -1 * 18f, 0f, 0f), 0.15f, 1, 1f, false);
        }

        /// <summary>
        /// Arrows appear only while focused, with more than one value, and when that direction can
        /// move, for example at the last index without cycling only the left arrow shows. The label
        /// and value text are set before LocalizedText refreshes, so they act as keys when
        /// localization is on.
        /// </summary>
        private void UpdateDisplay()
        {
            if (_focused)
            {
                _arrow_left.gameObject.SetActive(_data.Length > 1 && (_selection > 0 || _can_cycle));
                _arrow_right.gameObject.SetActive(_data.Length > 1 && (_selection < _data.Length - 1 || _can_cycle));
                _choice_text.color = _text_color_over;
                _value.color = _text_color_over;
            }
            else
            {
                _arrow_left.gameObject.SetActive(false);
                _arrow_right.gameObject.SetActive(false);
                _choice_text.color = _text_color_out;
                _value.color = _text_color_out;
            }

            _choice_text.text = _key_string;
            var localize = _choice_text.GetComponent<LocalizedText>();
            if (localize != null)
            {
                localize.UpdateKeyAndTextContent();
            }
            // Cleared first so an index out of range, for example -1, shows an empty value.
            _value.text = string.Empty;
            if (SelectedValue != null)
            {
                _value.text = SelectedValue.ToString();
            }
            localize = _value.GetComponent<LocalizedText>();
            if (localize != null)
            {
                localize.UpdateKeyAndTextContent();
            }
        }

        public object SelectedValue {
            get {
                // Null when there is no data or the index is out of range.
                if (_data == null || _selection < 0 || _selection >= _data.Length)
                {
                    return null;
                }
                return _data[_selection];
            }
        }

        public TextMeshProUGUI ValueText
        {
            get {
                return _value;
            }
        }
    }
}
