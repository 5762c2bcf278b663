// Stand-in for InControl (reads input devices): actions answer from the stand-in's input feed (UnityEngine.Input) by their own name; no device is read.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public enum BindingSourceType { None, DeviceBindingSource, KeyBindingSource, MouseBindingSource }

    public enum Key { None, LeftArrow, RightArrow, UpArrow, DownArrow, Escape, LeftShift }

    public enum Mouse
    {
        None, NegativeX, NegativeY, PositiveX, PositiveY,
        LeftButton, RightButton, MiddleButton, NegativeScrollWheel, PositiveScrollWheel
    }

    public enum InputControlType
    {
        None,
        LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight, LeftStickButton,
        RightStickUp, RightStickDown, RightStickLeft, RightStickRight, RightStickButton,
        DPadUp, DPadDown, DPadLeft, DPadRight,
        LeftTrigger, RightTrigger, LeftBumper, RightBumper, LeftSingle,
        Action1, Action2, Action3, Action4,
        Back, Start, Home, Share, Command,
        LeftStickX, LeftStickY, RightStickX, RightStickY, DPadX, DPadY
    }

    /// <summary>A device; the stand-in has none attached, so the active one is the null device. Its controls answer from the input feed by their control name (e.g. "RightBumper").</summary>
    public class InputDevice
    {
        public static readonly InputDevice Null = new InputDevice("None");
        public string Name { get; private set; }
        public InputDevice(string name) { Name = name; }

        /// <summary>
        /// Each call makes a new control instead of handing back one the device keeps, and since no
        /// hardware is read, every device's controls answer from the same input feed by control
        /// name; InControl reads the attached device.
        /// </summary>
        public InputControl GetControl(InputControlType type) { return new InputControl(type); }
        public InputControl LeftBumper { get { return GetControl(InputControlType.LeftBumper); } }
        public InputControl RightBumper { get { return GetControl(InputControlType.RightBumper); } }
        public InputControl Command { get { return GetControl(InputControlType.Command); } }
    }

    public class InputControl : OneAxisInputControl
    {
        readonly string _name;
        public InputControl(InputControlType type) { _name = type.ToString(); }
        public override bool IsPressed { get { return Input.IsActionPressed(_name); } }
        public override bool WasPressed { get { return Input.WasActionPressed(_name); } }
        public override bool WasReleased { get { return Input.WasActionReleased(_name); } }
        /// <summary>
        /// Only ever 0 or 1, and PlayerAction.Value below does the same, while InControl gives
        /// values in between for sticks and triggers.
        /// </summary>
        public override float Value { get { return IsPressed ? 1f : 0f; } }
    }

    /// <summary>A bound input source of an action (kept, never read).</summary>
    public class BindingSource
    {
        public BindingSourceType BindingSourceType { get; private set; }
        public object Control { get; private set; }
        public BindingSource(BindingSourceType type, object control) { BindingSourceType = type; Control = control; }
    }

    public class OneAxisInputControl
    {
        public virtual float Value { get { return 0f; } }
        public virtual bool IsPressed { get { return false; } }
        public virtual bool WasPressed { get { return false; } }
        public virtual bool WasReleased { get { return false; } }
        public static implicit operator bool(OneAxisInputControl control) { return control != null && control.IsPressed; }
    }

    /// <summary>A named action: pressed while the input feed holds an action of the same name.</summary>
    public class PlayerAction : OneAxisInputControl
    {
        public string Name { get; private set; }
        public PlayerActionSet Owner { get; private set; }
        public readonly List<BindingSource> Bindings = new List<BindingSource>();

        public PlayerAction(string name, PlayerActionSet owner) { Name = name; Owner = owner; }

        bool Live { get { return Owner == null || Owner.Enabled; } }
        /// <summary>Fed by its own name, or by the name of a bound control ("DPadDown", "DownArrow", "LeftButton").</summary>
        bool Fed(Func<string, bool> fed) { return Live && (fed(Name) || Bindings.Exists(b => fed(b.Control.ToString()))); }
        public override bool IsPressed { get { return Fed(Input.IsActionPressed); } }
        public override bool WasPressed { get { return Fed(Input.WasActionPressed); } }
        public override bool WasReleased { get { return Fed(Input.WasActionReleased); } }
        public override float Value { get { return IsPressed ? 1f : 0f; } }

        public void AddDefaultBinding(Key key) { Bindings.Add(new BindingSource(BindingSourceType.KeyBindingSource, key)); }
        public void AddDefaultBinding(Mouse control) { Bindings.Add(new BindingSource(BindingSourceType.MouseBindingSource, control)); }
        public void AddDefaultBinding(InputControlType control) { Bindings.Add(new BindingSource(BindingSourceType.DeviceBindingSource, control)); }
        public void ClearBindings() { Bindings.Clear(); }
    }

    public class TwoAxisInputControl
    {
        public OneAxisInputControl Left { get; protected set; }
        public OneAxisInputControl Right { get; protected set; }
        public OneAxisInputControl Down { get; protected set; }
        public OneAxisInputControl Up { get; protected set; }
        public float X { get { return Right.Value - Left.Value; } }
        public float Y { get { return Up.Value - Down.Value; } }
        public Vector2 Value { get { return new Vector2(X, Y); } }
    }

    /// <summary>Two axes computed from four component actions.</summary>
    public class PlayerTwoAxisAction : TwoAxisInputControl
    {
        public PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            Left = negativeX; Right = positiveX; Down = negativeY; Up = positiveY;
        }
    }

    public class PlayerActionSet
    {
        readonly List<PlayerAction> _actions = new List<PlayerAction>();
        BindingSourceType _last_input_type = BindingSourceType.None;

        public bool Enabled { get; set; } = true;
        public InputDevice Device { get; set; }
        /// <summary>
        /// With no Device set this gives the null device, while InControl falls back to the input
        /// manager's active device.
        /// </summary>
        public InputDevice ActiveDevice { get { return Device ?? InputDevice.Null; } }
        public IList<PlayerAction> Actions { get { return _actions; } }
        public event Action<BindingSourceType> OnLastInputTypeChanged;

        int _checked_frame = -1;

        /// <summary>As InControl: the source type of the last binding pressed (a control fed by its name); an action fed by its
        /// own name is a key of the keyboard, and a move of the mouse is the mouse.</summary>
        public BindingSourceType LastInputType
        {
            get
            {
                // The type is worked out only when this property is read, at most once per frame,
                // so OnLastInputTypeChanged fires only during a read; InControl updates it, and
                // raises the event, as the action set updates each frame.
                if (_checked_frame != Time.frameCount)
                {
                    _checked_frame = Time.frameCount;
                    BindingSource pressed = null;
                    bool key = false;
                    foreach (PlayerAction a in _actions)
                    {
                        pressed = pressed ?? a.Bindings.Find(b => Input.WasActionPressed(b.Control.ToString()));
                        key |= Input.WasActionPressed(a.Name);
                    }
                    if (pressed != null) LastInputType = pressed.BindingSourceType;
                    else if (key) LastInputType = BindingSourceType.KeyBindingSource;
                    else if (Input.mouseMoved) LastInputType = BindingSourceType.MouseBindingSource;
                }
                return _last_input_type;
            }
            set
            {
                if (_last_input_type == value) return;
                _last_input_type = value;
                if (OnLastInputTypeChanged != null) OnLastInputTypeChanged(value);
            }
        }

        public PlayerAction CreatePlayerAction(string name)
        {
            var action = new PlayerAction(name, this);
            _actions.Add(action);
            return action;
        }

        public PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            // The two-axis action is not added to the set's Actions; its axes are read straight
            // from the four component actions each time.
            return new PlayerTwoAxisAction(negativeX, positiveX, negativeY, positiveY);
        }

        public void Destroy() { _actions.Clear(); }
    }
}
