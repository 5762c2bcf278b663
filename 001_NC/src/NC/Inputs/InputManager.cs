/*
 * Singleton that creates the one InputActionSet, updates it every frame and passes input-type
 * changes to listeners. input_has_changed becomes true on a change and is reset in this object's
 * LateUpdate, so code reading it during Update sees it for that frame.
 */
using NC.I18N;
using NC.UI;
using System;
using UnityEngine;

namespace NC.Inputs
{
    public class InputManager : MonoBehaviour
    {
        [SerializeField] private Camera _ui_camera = default;

        public bool input_has_changed { get; private set; }
        public Action<InputActionSet> OnInputHandlerChanged;

        public static InputManager instance { get; private set; }

        private InputActionSet _actions;

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            else
            {
                // Only this component is destroyed, not its GameObject; the return stops a second
                // action set from being created.
                Destroy(this);
                return;
            }

            _actions = new InputActionSet(_ui_camera);
            _actions.OnLastInputTypeChanged += OnLastInputTypeChanged;
        }

        private void OnDestroy()
        {                        
            if (_actions != null)
            {
                // Unsubscribes so the action set stops calling back into a destroyed manager.
                _actions.OnLastInputTypeChanged -= OnLastInputTypeChanged;
            }
        }

        private void Update()
        {            
            _actions.Update();
        }

        private void LateUpdate()
        {
            input_has_changed = false;
        }
        

        private void OnLastInputTypeChanged(InControl.BindingSourceType t)
        {
            if (OnInputHandlerChanged != null)
            {
                OnInputHandlerChanged(_actions);
            }
            input_has_changed = true;
        }

        public void DisableInput()
        {
            _actions.Enabled = false;
        }

        public void EnableInput()
        {
            _actions.Enabled = true;
        }

        public InputActionSet Actions
        {
            get { return _actions; }
        }

    }
}
