using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;


public struct MouseWrapper
{
    public static Mouse current
    {
        get
        {
            return (Mouse.current);
        }
    }

    public static void SetMouse(Vector2 warpPosition)
    {
        var mouse = Mouse.current;

        mouse.WarpCursorPosition(warpPosition); // Make sure the device mutates its own state. This will also move the system mouse cursor.

        // Also writes warpPosition into the input state, so mouse.position holds the new value as
        // well.
        InputState.Change(mouse.position, warpPosition);
    }

    public static void SetMouse(int x, int y)
    {
        SetMouse(new Vector2(x, y));
    }
}
