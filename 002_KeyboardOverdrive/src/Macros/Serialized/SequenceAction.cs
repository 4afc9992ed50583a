/*
 * Lists the kinds of step a serialized macro can hold. The members have no explicit values, so
 * each takes its position, from KeyPress at 0 to Nop at 20. Inserting or reordering members
 * changes the stored numbers.
 */
using System;

namespace KeyboardOverdrive.Macros.Serialized
{
    /// <summary>
    /// An enum the represents an action in a macro.
    /// </summary>
    [Serializable]
    public enum SequenceAction
    {
        KeyPress,
        KeyDown,
        KeyUp,
        MouseButton,
        MouseCapture,
        MouseClick,
        MouseClickDown,
        MouseClickUp,
        MouseMove,
        MouseScroll,
        ReplaceWith,
        RunApplication,
        MinimizeWindow,
        MaximizeWindow,
        RestoreWindow,
        HideWindow,
        ShowWindow,
        CloseWindow,
        LaunchProgram,
        Delay,
        Nop
    }
}
