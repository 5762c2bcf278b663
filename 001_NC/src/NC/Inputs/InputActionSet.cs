/*
 * Defines the game's InControl actions and runs a virtual cursor on them. The constructor creates
 * the actions and adds mouse, keyboard and gamepad bindings; InputManager calls Update each frame.
 * On a controller, the left stick or d-pad moves a screen cursor clamped to the UI camera's view,
 * and the right stick gives a map delta. With mouse and keyboard the cursor follows the mouse, and
 * holding cancel drags the map while the cursor stays put.
 */
using NC.I18N;
using NC.UI;
using System;
using UnityEngine;

namespace NC.Inputs
{
    public class InputActionSet : InControl.PlayerActionSet
    {
        /// <summary>
        /// Controller cursor speed in screen pixels per second at factor 1.
        /// </summary>
        private const float DEFAULT_CURSOR_SPEED = 1500f;
        /// <summary>
        /// Speed factor with friction on: 1500 * 0.42 = 630 pixels per second.
        /// </summary>
        private const float FRICTION_FACTOR = 0.42f;

        private Camera _ui_camera = default;
        /// <summary>
        /// While true, Update returns at once, so position, delta and map delta keep their last
        /// values.
        /// </summary>
        private bool _lock_movements = default;
        private Vector2 _last_position = default;
        private Vector2 _position_delta = default;
        private Vector2 _virtual_position = default;
        /// <summary>
        /// Mouse position where cancel was pressed; the cursor is held there while cancel stays
        /// down.
        /// </summary>
        private Vector2 _position_scroll = default;
        /// <summary>
        /// Per-frame map pan: the right stick on a controller, mouse movement while cancel is held
        /// with mouse and keyboard, otherwise zero.
        /// </summary>
        private Vector2 _map_delta = default;
        public InControl.PlayerTwoAxisAction move = default;
        public InControl.PlayerTwoAxisAction Camera_move = default;
        public InControl.PlayerAction map_move = default;
        public InControl.PlayerAction validate = default;
        public InControl.PlayerAction cancel = default;
        public InControl.PlayerAction special = default;
        public InControl.PlayerAction dialog_automode = default;
        public InControl.PlayerAction pause = default;

        private float _cursor_speed_factor = 1f;

        #region action definition
        private InControl.PlayerAction _move_left, _move_right, _move_up, _move_down;
        private InControl.PlayerAction _mouse_move_nx, _mouse_move_ny, _mouse_move_px, _mouse_move_py;
        private InControl.PlayerAction _camera_left, _camera_right, _camera_up, _camera_down;
        private InControl.PlayerAction _map_zoom_plus, _map_zoom_minus;

        #endregion

        #region initialization

        public InputActionSet(Camera camera)
        {
            _ui_camera = camera;
            _lock_movements = false;
            _move_left = CreatePlayerAction("Move Left");
            _move_right = CreatePlayerAction("Move Right");
            _move_up = CreatePlayerAction("Move Up");
            _move_down = CreatePlayerAction("Move Down");
            // Arguments are negative X, positive X, negative Y, positive Y.
            move = CreateTwoAxisPlayerAction(_move_left, _move_right, _move_down, _move_up);

            _mouse_move_nx = CreatePlayerAction("Move Mouse Negative X");
            _mouse_move_ny = CreatePlayerAction("Move Mouse Negative Y");
            _mouse_move_px = CreatePlayerAction("Move Mouse Positive X");
            _mouse_move_py = CreatePlayerAction("Move Mouse Positive Y");


            _camera_left = CreatePlayerAction("Move Camera Left");
            _camera_right = CreatePlayerAction("Move Camera Right");
            _camera_up = CreatePlayerAction("Move Camera Up");
            _camera_down = CreatePlayerAction("Move Camera Down");
            Camera_move = CreateTwoAxisPlayerAction(_camera_left, _camera_right, _camera_down, _camera_up);

            validate = CreatePlayerAction("Validate");
            cancel = CreatePlayerAction("Cancel");
            special = CreatePlayerAction("Special Action");
            dialog_automode = CreatePlayerAction("Dialog: Automode");
            map_move = CreatePlayerAction("Map: Movement");
            pause = CreatePlayerAction("Pause");
            _map_zoom_minus = CreatePlayerAction("Zoom out");
            _map_zoom_plus = CreatePlayerAction("Zoom in");

            AddKeyboardBindings();
            AddGamepadBindings();
        }

        public void UnlockMovements()
        {
            _lock_movements = false;
        }

        public void LockMovements()
        {
            _lock_movements = true;
        }

        private void AddKeyboardBindings()
        {
            _move_left.AddDefaultBinding(InControl.Key.LeftArrow);
            _move_right.AddDefaultBinding(InControl.Key.RightArrow);
            _move_up.AddDefaultBinding(InControl.Key.UpArrow);
            _move_down.AddDefaultBinding(InControl.Key.DownArrow);

            _mouse_move_nx.AddDefaultBinding(InControl.Mouse.NegativeX);
            _mouse_move_ny.AddDefaultBinding(InControl.Mouse.NegativeY);
            _mouse_move_px.AddDefaultBinding(InControl.Mouse.PositiveX);
            _mouse_move_py.AddDefaultBinding(InControl.Mouse.PositiveY);

            // Left button feeds both validate and map_move, and middle button feeds both special
            // and dialog_automode, so one press fires both actions.
            validate.AddDefaultBinding(InControl.Mouse.LeftButton);
            cancel.AddDefaultBinding(InControl.Mouse.RightButton);
            special.AddDefaultBinding(InControl.Mouse.MiddleButton);
            pause.AddDefaultBinding(InControl.Key.Escape);
            dialog_automode.AddDefaultBinding(InControl.Key.LeftShift);
            dialog_automode.AddDefaultBinding(InControl.Mouse.MiddleButton);

            map_move.AddDefaultBinding(InControl.Mouse.LeftButton);
            _map_zoom_minus.AddDefaultBinding(InControl.Mouse.NegativeScrollWheel);
            _map_zoom_plus.AddDefaultBinding(InControl.Mouse.PositiveScrollWheel);
        }

        private void AddGamepadBindings()
        {
            dialog_automode.AddDefaultBinding(InControl.InputControlType.RightBumper);
            validate.AddDefaultBinding(InControl.InputControlType.Action1);
            cancel.AddDefaultBinding(InControl.InputControlType.Action2);
            special.AddDefaultBinding(InControl.InputControlType.Action4);
            pause.AddDefaultBinding(InControl.InputControlType.Command);

            _move_left.AddDefaultBinding(InControl.InputControlType.LeftStickLeft);
            _move_right.AddDefaultBinding(InControl.InputControlType.LeftStickRight);
            _move_down.AddDefaultBinding(InControl.InputControlType.LeftStickDown);
            _move_up.AddDefaultBinding(InControl.InputControlType.LeftStickUp);

            _move_down.AddDefaultBinding(InControl.InputControlType.DPadDown);
            _move_up.AddDefaultBinding(InControl.InputControlType.DPadUp);
            _move_right.AddDefaultBinding(InControl.InputControlType.DPadRight);
            _move_left.AddDefaultBinding(InControl.InputControlType.DPadLeft);

            _camera_left.AddDefaultBinding(InControl.InputControlType.RightStickLeft);
            _camera_right.AddDefaultBinding(InControl.InputControlType.RightStickRight);
            _camera_down.AddDefaultBinding(InControl.InputControlType.RightStickDown);
            _camera_up.AddDefaultBinding(InControl.InputControlType.RightStickUp);

            // Left bumper drives both map_move and zoom out; right bumper drives both zoom in and
            // dialog_automode.
            map_move.AddDefaultBinding(InControl.InputControlType.LeftBumper);
            _map_zoom_minus.AddDefaultBinding(InControl.InputControlType.LeftBumper);
            _map_zoom_plus.AddDefaultBinding(InControl.InputControlType.RightBumper);
        }

        #endregion

        #region inputs tools
        
        public void Update()
        {
            if (_lock_movements)
            {
                return;
            }

            if (IsController())
            {
                _last_position = _virtual_position;
                // Example: full stick right at 60 fps moves 1500 * 1 / 60 = 25 px per frame, or
                // 10.5 px with friction.
                _virtual_position += move.Value * DEFAULT_CURSOR_SPEED * _cursor_speed_factor * Time.deltaTime;                
                _map_delta = Camera_move.Value * DEFAULT_CURSOR_SPEED * _cursor_speed_factor * Time.deltaTime;
                // Converts to viewport space to clamp both axes to [0,1], then back, keeping the
                // cursor inside the UI camera's view.
                Vector2 safe_screen_pos = _ui_camera.ScreenToViewportPoint(_virtual_position);
                safe_screen_pos.x = Mathf.Clamp(safe_screen_pos.x, 0f, 1f);
                safe_screen_pos.y = Mathf.Clamp(safe_screen_pos.y, 0f, 1f);
                _virtual_position = _ui_camera.ViewportToScreenPoint(safe_screen_pos);
                // Taken after clamping, so pushing against an edge gives zero delta.
                _position_delta = _virtual_position - _last_position;
            }
            else if (IsMouseKeyboard())
            {
                _virtual_position = Input.mousePosition;
                // Measured before _last_position is updated, so it is the mouse movement since the
                // previous frame.
                _position_delta = _virtual_position - _last_position;                
                if (cancel.WasPressed)
                {
                    _position_scroll = _virtual_position;
                }
                _last_position = _virtual_position;
                _map_delta = Vector2.zero;                
                // While cancel is held, mouse movement becomes the map delta and the cursor stays
                // at the press point. Dragging 10 px right pans 10 px while the cursor keeps
                // showing where the drag began.
                if (cancel.IsPressed)
                {
                    _map_delta = _position_delta;
                    _virtual_position = _position_scroll;
                }
            }
            else
            {
                // No position, delta or map delta is updated for any other source type.
                Debug.LogError("Unsupported input type " + LastInputType);
            }
        }

        /// <summary>
        /// Moves the cursor with zero delta so the jump does not count as movement. With mouse and
        /// keyboard, the next Update replaces the position with the mouse and measures the delta
        /// from new_pos.
        /// </summary>
        public void ForcePositionTo(Vector2 new_pos)
        {
            _virtual_position = new_pos;
            _last_position = _virtual_position;
            _position_delta = Vector2.zero;
        }

        public Vector2 GetDeltaPos() { return _position_delta; }
        public Vector2 GetPosition() { return _virtual_position; }
        public Vector2 GetMapDeltaPos() { return _map_delta; }

        /// <summary>
        /// Moving means that the cursor moved by more than the threshold since the last update.
        /// </summary>
        public bool IsMoving(float threshold=0.0f) { return _position_delta != Vector2.zero && Mathf.Abs(_position_delta.magnitude) > threshold; }

        /// <summary>
        /// Zoom out wins when both zoom actions are active. The step is ±8.5 with mouse and
        /// keyboard and ±1 otherwise.
        /// </summary>
        public float GetZoomValue()
        {
            float value = 0f;
            if (_map_zoom_minus.Value>0.0f)
            {
                value = -1f;
            }
            else if(_map_zoom_plus.Value > 0.0f)
            {
                value = 1f;
            }
            return value* (IsMouseKeyboard() ? 8.5f : 1f);
        }

        public void SetFriction(bool enabled)
        {
            if (enabled)
            {
                _cursor_speed_factor = FRICTION_FACTOR;
            }
            else
            {
                _cursor_speed_factor = 1f;
            }
        }

        /// <summary>
        /// None also counts as mouse and keyboard, so the mouse path runs before any input arrives.
        /// </summary>
        public bool IsMouseKeyboard()
        {
            if (LastInputType == InControl.BindingSourceType.MouseBindingSource || LastInputType == InControl.BindingSourceType.KeyBindingSource)
            {
                return true;
            }
            else
            {
                if (LastInputType == InControl.BindingSourceType.None)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsController()
        {
            if (LastInputType == InControl.BindingSourceType.DeviceBindingSource)
            {
                return true;
            }

            return false;
        }

        public bool IsXbox()
        {
            // Uses the set's assigned Device and falls back to ActiveDevice, then matches brand
            // words in the name.
            InControl.InputDevice device = Device != null ? Device : ActiveDevice;
            return device.Name.ToLower().Contains("xbox") || device.Name.ToLower().Contains("xinput");
        }

        public bool IsPlaystation()
        {
            InControl.InputDevice device = Device != null ? Device : ActiveDevice;
            // The "PS" test matches the raw name case-sensitively; every other test uses the
            // lowercased name.
            return device.Name.ToLower().Contains("playstation") || device.Name.Contains("PS") ||
                    device.Name.ToLower().Contains("sony") || device.Name.ToLower().Contains("ps4") || device.Name.ToLower().Contains("ps3");
        }

        public bool IsNintendoSwitch()
        {
            InControl.InputDevice device = Device != null ? Device : ActiveDevice;
            return device.Name.ToLower().Contains("nintendo") || device.Name.ToLower().Contains("switch") ||
                    device.Name.ToLower().Contains("pro controller");
        }

        #endregion

    }
}
