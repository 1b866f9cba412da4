// Stand-in for the Unity engine's (UnityEngine) keyboard input: Input.GetKeyDown and the KeyCodes that the scripts read.
// Keys are pressed by the host (Host.Press) and are down in that one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        LeftArrow, RightArrow, UpArrow, DownArrow, PageUp, PageDown, Home, End,
        Plus, Minus, KeypadPlus, KeypadMinus, Alpha0, Alpha1
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        /// <summary>True in the frame in which the key was pressed.</summary>
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }
}
