using NC.Inputs;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Standalone input module that reads its input from the game's input actions.
/// </summary>
public class CustomInputModule : StandaloneInputModule
{
    /// <summary>
    /// Swaps Unity's standard input for CustomInput so UI events follow the game's cursor and
    /// buttons.
    /// </summary>
    private CustomInput customInput;
    protected override void Awake()
    {
        base.Awake();
        customInput = gameObject.AddComponent<CustomInput>();
        m_InputOverride = customInput;
    }
}


/// <summary>
/// UI input that maps pointer position and buttons to the game's input actions.
/// </summary>
public class CustomInput : BaseInput
{
    /// <summary>
    /// Returns the cursor position from the game's input actions
    /// </summary>
    public override Vector2 mousePosition
    {
        // Screen position from the same source the on-screen cursor uses, so UI hover matches it.
        get { return NC.Inputs.InputManager.instance.Actions.GetPosition(); }
    }

    /// <summary>
    /// Touch is never supported
    /// </summary>
    public override bool touchSupported
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Returns if the supplied mouse button is down based on the controller
    /// </summary>
    /// <param name="button">0 - ok, 1 - back</param>
    /// <returns></returns>
    public override bool GetMouseButton(int button)
    {
        if (button == 0)
            return NC.Inputs.InputManager.instance.Actions.validate.IsPressed;

        if (button == 1)
            return NC.Inputs.InputManager.instance.Actions.cancel.IsPressed;

        // Any button other than 0 or 1 falls back to the standard mouse.
        return base.GetMouseButton(button);
    }

    public override bool GetMouseButtonUp(int button)
    {
        // Button 0 maps to validate and 1 to cancel, as for the held and pressed queries.
        if (button == 0)
            return NC.Inputs.InputManager.instance.Actions.validate.WasReleased;

        if (button == 1)
            return NC.Inputs.InputManager.instance.Actions.cancel.WasReleased;

        return base.GetMouseButtonUp(button);
    }

    /// <summary>
    /// Returns if the supplied mouse button was down based on the controller
    /// </summary>
    /// <param name="button">0 - ok, 1 - back</param>
    /// <returns></returns>
    public override bool GetMouseButtonDown(int button)
    {
        if (button == 0)
            return NC.Inputs.InputManager.instance.Actions.validate.WasPressed;

        if (button == 1)
            return NC.Inputs.InputManager.instance.Actions.cancel.WasPressed;

        return base.GetMouseButtonDown(button);
    }

    public override bool GetButtonDown(string buttonName)
    {
        return base.GetButtonDown(buttonName);
    }
}
