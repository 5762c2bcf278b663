/*
 * Keeps an Image showing the sprite for one configured control on whichever device family is in
 * use. Start caches the Image and the input action set and applies a style. FixedUpdate applies it
 * again whenever the active device's name or the last input type differs from what the previous
 * SetButtonStyle recorded. SetAction swaps the control and restyles at once.
 */
using InControl;
using Prompter.Runtime;
using UnityEngine;
using UnityEngine.UI;

namespace NC.UI
{
    [RequireComponent(typeof(Image))]
    public class UIDynamicButton : MonoBehaviour
    {
        [SerializeField]
        private InputControlType _button;
        [SerializeField]
        private bool _hide_for_mouse;

        Image _image;
        Inputs.InputActionSet _actions;

        /// <summary>
        /// SetButtonStyle records these so that FixedUpdate restyles only on a change instead of on
        /// every step.
        /// </summary>
        private string _last_device_name;
        private BindingSourceType _last_input_type;

        void Start()
        {
            _image = GetComponent<Image>();
            _actions = Inputs.InputManager.instance.Actions;

            SetButtonStyle();
        }

        void FixedUpdate()
        {
            if (_actions != null)
            {
                if (_actions.ActiveDevice.Name != _last_device_name
                ||  _actions.LastInputType != _last_input_type)
                {
                    SetButtonStyle();
                }
            }
        }

        public void SetButtonStyle()
        {
            if (_actions != null)
            {
                _last_device_name = _actions.ActiveDevice.Name;
                _last_input_type = _actions.LastInputType;

                // Devices that are not Xbox, PlayStation or Switch fall through to the keyboard
                // set, the only branch where _hide_for_mouse can hide the Image.
                UIButtons set = null;
                bool keep_visible = true;

                if (_actions.IsXbox())
                {
                    set = Configurator.instance.game_props.ui_props.xbox_buttons;
                }
                else if (_actions.IsPlaystation())
                {
                    set = Configurator.instance.game_props.ui_props.xbox_buttons;
                }
                else if (_actions.IsNintendoSwitch())
                {
                    set = Configurator.instance.game_props.ui_props.switch_buttons;
                }
                else
                {
                    set = Configurator.instance.game_props.ui_props.keyboard_buttons;
                    keep_visible = !_hide_for_mouse;
                }

                if (set != null)
                {
                    Sprite sprite = set.GetSprite(_button);
                    // Visibility is set before the sprite check, so a missing sprite leaves the
                    // Image enabled and still showing its previous sprite.
                    _image.enabled = keep_visible;
                    if (sprite != null)
                    {
                        _image.sprite = sprite;
                    }
                    else
                    {
                        Debug.LogError("Missing [" + _button + "] in set [" + set.name + "]");
                    }
                }
                else
                {
                    Debug.LogError("Couldn't find the UI buttons set");
                }
            }
        }

        public void SetAction(InputControlType action)
        {
            _button = action;
            SetButtonStyle();
        }
    }
}
