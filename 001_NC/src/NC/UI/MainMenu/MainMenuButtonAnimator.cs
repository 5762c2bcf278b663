/*
 * Drives the main menu's choice buttons on top of ChoiceButtonNavigableMenu. Start wires each
 * serialized button's OnSelection to one of the public callbacks. ComputeButtonPositions asks
 * SaveManager whether a last-used slot or any used slots exist. It hides the leading save-related
 * buttons when they do not, then shifts the whole container up by 64 units per hidden button
 * before the base class lays the buttons out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NC.UI.Menu;
using DG.Tweening;
using TMPro;
using NC.Save;

namespace NC.UI.MainMenu
{
    public class MainMenuButtonAnimator : ChoiceButtonNavigableMenu
    {
        [SerializeField] private ChoiceButton _continue_button = null;
        [SerializeField] private ChoiceButton _load_button = null;
        [SerializeField] private ChoiceButton _new_button = null;
        [SerializeField] private ChoiceButton _freeroam_button = null;
        [SerializeField] private ChoiceButton _passidex_button = null;
        [SerializeField] private ChoiceButton _credits_button = null;
        [SerializeField] private ChoiceButton _settings_button = null;
        [SerializeField] private ChoiceButton _quit_button = null;

        /// <summary>
        /// Must be assigned before Start runs: += adds the delegate value held at that moment, so a
        /// callback set later never reaches its button.
        /// </summary>
        public System.Func<ChoiceButton, bool> OnContinueSelected;
        public System.Func<ChoiceButton, bool> OnLoadSelected;
        public System.Func<ChoiceButton, bool> OnNewGameSelected;
        public System.Func<ChoiceButton, bool> OnFreeRoamSelected;
        public System.Func<ChoiceButton, bool> OnQuitSelected;
        public System.Func<ChoiceButton, bool> OnPassidexSelected;
        public System.Func<ChoiceButton, bool> OnCreditsSelected;
        public System.Func<ChoiceButton, bool> OnSettingsSelected;

        /// <summary>
        /// Overwritten in Start by the object's local position. ComputeButtonPositions offsets a
        /// copy of it, so repeated calls never accumulate the shift.
        /// </summary>
        protected Vector3 _button_main_origin_pos = new Vector3(170, -545, 0);

        protected override void Start()
        {
            _button_main_origin_pos = transform.localPosition;
            transform.position = _button_main_origin_pos;

            base.Start();

            _continue_button.OnSelection += OnContinueSelected;
            _load_button.OnSelection += OnLoadSelected;
            _new_button.OnSelection += OnNewGameSelected;
            _freeroam_button.OnSelection += OnFreeRoamSelected;
            _credits_button.OnSelection += OnCreditsSelected;
            _settings_button.OnSelection += OnSettingsSelected;
            _passidex_button.OnSelection += OnPassidexSelected;
            _quit_button.OnSelection += OnQuitSelected;
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        public void Open()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Unity calls this when the RectTransform's size changes. Rebuilding the list from current
        /// world positions keeps _button_origin_pos matched index by index with _menu_choices.
        /// </summary>
        private void OnRectTransformDimensionsChange()
        {
            _button_origin_pos = new List<Vector3>();
            foreach(ChoiceButton _button in _menu_choices)
            {
                _button_origin_pos.Add(_button.transform.position);
            }
        }

        public override void ComputeButtonPositions(bool full_recompute = false)
        {
            int _to_offset = 0;
            // HasUsedSlots is checked second so it overrides the first result: no last-used slot
            // hides one button, no used slots at all hides two.
            if(!SaveManager.instance.HasLastUsedSlot()) _to_offset = 1;
            if(!SaveManager.instance.HasUsedSlots()) _to_offset = 2;

            if(_to_offset > 0)
            {
                // Hides the first _to_offset entries of _menu_choices, so the save-dependent
                // buttons must come first in that list; nothing here reactivates them.
                for(int i = 0; i < _to_offset; i++)
                {
                    _menu_choices[i].gameObject.SetActive(false);
                }
            }

            //Deals with animation 
            Vector3 _tmp = _button_main_origin_pos;
            // Example: with no used slots _to_offset is 2, so the container sits 128 units above
            // its origin.
            _tmp.y += _to_offset * 64;

            transform.localPosition = _tmp;

            // Always forces a full recompute, whatever full_recompute was passed in.
            base.ComputeButtonPositions(true);
            _selection_id = -1;
        }
    }
}
