// Stand-in for Rewired's enums (input library; the real one can't be had here).
using System;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard = 0,
        Mouse = 1,
        Joystick = 2,
        Custom = 20
    }

    public enum AxisRange
    {
        Full = 0,
        Positive = 1,
        Negative = 2
    }

    public enum Pole
    {
        Positive = 0,
        Negative = 1
    }

    public enum ControllerElementType
    {
        Axis = 0,
        Button = 1
    }

    public enum InputActionType
    {
        Axis = 0,
        Button = 1
    }

    public enum UpdateLoopType
    {
        Update = 0,
        FixedUpdate = 1,
        OnGUI = 2
    }

    /// <summary>
    /// This stub has only five event types plus All, while Rewired's own enum also has short, long
    /// and double press events.
    /// </summary>
    public enum InputActionEventType
    {
        Update = 0,
        ButtonJustPressed = 1,
        ButtonPressed = 2,
        ButtonJustReleased = 3,
        AxisActive = 4,
        All = 100
    }

    [Flags]
    public enum ModifierKeyFlags
    {
        None = 0,
        Control = 1,
        Alt = 2,
        Shift = 4,
        Command = 8
    }
}
