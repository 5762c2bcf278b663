/*
 * Lets a controller or keyboard step up and down through a list of ChoiceButtons, and lets the
 * mouse take over by hovering. _selection_id holds the current index, or -1 for none. Hovering
 * updates it through OnChoiceFocused, and switching back to mouse and keyboard un-hovers the
 * current choice. Update moves the selection with wrap-around, skips inactive choices and sends
 * validate to the selected choice's Click.
 */
using System.Collections.Generic;
using UnityEngine;
using NC.Inputs;

namespace NC.UI.Menu
{
    public class ChoiceButtonNavigableMenu : MonoBehaviour
    {
        /// <summary>
        /// World-space positions recorded from the choices, in the same order as _menu_choices.
        /// </summary>
        protected List<Vector3> _button_origin_pos;
        [SerializeField] protected List<ChoiceButton> _menu_choices;
        protected int _selection_id;

        private void OnEnable()
        {
            InputManager.instance.OnInputHandlerChanged += OnInputHandlerChanged;

            _selection_id = -1;
        }

        private void OnDisable()
        {
            InputManager.instance.OnInputHandlerChanged -= OnInputHandlerChanged;
        }

        private void OnInputHandlerChanged(InputActionSet obj)
        {
            // Leaving controller mode removes the hover look, so only the mouse position decides
            // which choice is highlighted.
            if (obj.IsMouseKeyboard() && _selection_id >= 0)
            {
                _menu_choices[_selection_id].PointerExit();
            }
        }

        protected virtual void Start()
        {
            if (_menu_choices.Count == 0)
                Debug.LogError("Missing menu choices for " + this + ".");

            // Hovering a choice with the mouse updates the index, so keyboard or controller
            // navigation continues from that choice.
            for (int i = 0; i < _menu_choices.Count; ++i)
                _menu_choices[i].OnPointerEnter += OnChoiceFocused;

            ComputeButtonPositions(true);
        }

        // Stockage de l'index de l'élément de la liste actuellement actif lorsque l'on arrive sur le widget
        public void OnChoiceFocused(ChoiceButton choice)
        {
            // IndexOf returns -1 for a choice not in the list, which means no selection.
            _selection_id = _menu_choices.IndexOf(choice);
        }

        private void OnRectTransformDimensionsChange()
        {
        }

        public virtual void ComputeButtonPositions(bool full_recompute = false)
        {
            if ((_button_origin_pos == null) || full_recompute)
            {
                _button_origin_pos = new List<Vector3>();
                // Mémorisation des positions des choix UI lors du premier appel
                foreach (ChoiceButton gui_choice in _menu_choices)
                {
                    _button_origin_pos.Add(gui_choice.transform.position);
                }
            }

            for (int i = 0; i < _menu_choices.Count; ++i)
            {
                // Each choice goes back to its recorded position and is initialised again, which
                // resets its visibility and colours.
                _menu_choices[i].transform.position = _button_origin_pos[i];
                _menu_choices[i].Init();
            }
            _selection_id = -1;
        }


        protected virtual void Update()
        {
            bool input_change = InputManager.instance.input_has_changed;
            // When input switches to a controller, the remembered choice is highlighted again and
            // the rest of the frame is skipped.
            if (input_change && InputManager.instance.Actions.IsController() && _selection_id >= 0)
            {
                _menu_choices[_selection_id].PointerEnter();
                return;
            }

            var actions = InputManager.instance.Actions;
            bool move_up = actions.move.Up.WasPressed;
            bool move_down = actions.move.Down.WasPressed;
            bool validate = actions.validate.WasPressed;

            // A controller with nothing selected acts as a move down, so from -1 the search starts
            // at index 0 and picks the first active choice.
            if (actions.IsController() && _selection_id == -1)
            {
                move_down = true;
            }

            if (move_up || move_down)
            {
                // If up and down are both pressed, up wins.
                int increment = move_up ? -1 : 1;
                if (0 <= _selection_id && _selection_id < _menu_choices.Count)
                {
                    _menu_choices[_selection_id].PointerExit();
                }

                // Skips inactive choices and wraps at both ends; if no choice is active the selection
                // is cleared.
                int tries = 0;
                // Trace with 3 choices, current index 2, moving down: the index wraps from 3 to 0,
                // and if choice 0 is inactive it moves to 1. The loop stops after at most Count
                // tries.
                do
                {
                    _selection_id += increment;
                    ++tries;

                    if (_selection_id < 0)
                        _selection_id = _menu_choices.Count - 1;
                    if (_selection_id >= _menu_choices.Count)
                        _selection_id = 0;
                } while (tries < _menu_choices.Count && !_menu_choices[_selection_id].gameObject.activeInHierarchy);

                // If the list is empty or every choice is inactive, the selection is cleared to
                // -1.
                if (_menu_choices.Count > 0 && _menu_choices[_selection_id].gameObject.activeInHierarchy)
                    _menu_choices[_selection_id].PointerEnter();
                else
                    _selection_id = -1;
            }

            // Validate is ignored on a frame where the input device changed, which matches the
            // check in ChoiceButton.Click.
            if (validate && !input_change)
            {
                if (0 <= _selection_id && _selection_id < _menu_choices.Count)
                {
                    _menu_choices[_selection_id].Click();
                }
            }
        }

        public ChoiceButton Selection
        {
            get
            {
                // Returns null while nothing is selected, including the -1 set on enable and after
                // ComputeButtonPositions.
                if (0 <= _selection_id && _selection_id < _menu_choices.Count)
                {
                    return _menu_choices[_selection_id];

                }
                else
                {
                    return null;
                }
            }
        }
    }
}
