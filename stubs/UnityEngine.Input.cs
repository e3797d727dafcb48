// Stand-in of the Unity engine's input, for building and running the project outside Unity: the host sets the key,
// button and mouse state; "down" states last for the next frame only.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Return = 13 }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static readonly HashSet<int> mouseHeld = new HashSet<int>(), mouseDown = new HashSet<int>();
        static readonly HashSet<string> buttons = new HashSet<string>();

        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButton(int button) => mouseHeld.Contains(button);
        public static bool GetMouseButtonDown(int button) => mouseDown.Contains(button);
        public static bool GetButton(string buttonName) => buttons.Contains(buttonName);

        /// <summary>The host presses (true) or releases (false) a key; a press counts as "down" for the next frame.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) { if (held.Add(key)) down.Add(key); }
            else held.Remove(key);
        }
        public static void SetMouseButton(int button, bool pressed)
        {
            if (pressed) { if (mouseHeld.Add(button)) mouseDown.Add(button); }
            else mouseHeld.Remove(button);
        }
        public static void SetButton(string buttonName, bool pressed)
        {
            if (pressed) buttons.Add(buttonName); else buttons.Remove(buttonName);
        }

        internal static void EndFrame() { down.Clear(); mouseDown.Clear(); }
        internal static void Reset() { held.Clear(); down.Clear(); mouseHeld.Clear(); mouseDown.Clear(); buttons.Clear(); mousePosition = Vector3.zero; }
    }
}
