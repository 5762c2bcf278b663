/*
 * While the pointer is over this UI element, input friction is on and, if set_focus_pointer is
 * set, the shared cursor shows its focused image. Leaving the element or disabling it turns both
 * back off.
 */
using NC.Inputs;
using UnityEngine;
using UnityEngine.EventSystems;

namespace NC.UI
{
    public class UIFriction : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Records whether this element turned friction on, so exit or disable turns it off only
        /// then, and only once.
        /// </summary>
        private bool _state = false;
        [SerializeField] private bool _set_focus_pointer = true;
        public bool set_focus_pointer { get { return _set_focus_pointer; } set { _set_focus_pointer = value; } }

        private void OnDisable()
        {
            // Disabling also releases friction and the focused cursor, so a hovered element that
            // disappears does not leave them on.
            DisableFriction();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _state = true;
            InputManager.instance.Actions.SetFriction(true);
            if (_set_focus_pointer == true)
            {
                CursorBehaviour.instance.ChangeCursorType(ECursorType.focused);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            DisableFriction();
        }

        private void DisableFriction()
        {
            if (_state == true)
            {
                _state = false;
                InputManager.instance.Actions.SetFriction(false);
                if (_set_focus_pointer == true)
                {
                    CursorBehaviour.instance.ChangeCursorType(ECursorType.regular);
                }
            }
        }
    }
}
