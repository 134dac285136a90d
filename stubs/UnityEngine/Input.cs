// Part of the stand-in for the Unity engine: mouse and keyboard state, fed by the host.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static Vector3 mouse;
        private static readonly bool[] buttons = new bool[3];
        private static readonly bool[] buttonsDown = new bool[3];
        private static readonly bool[] buttonsUp = new bool[3];
        private static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        // In pixels, origin at the bottom-left of the screen.
        public static Vector3 mousePosition { get { return mouse; } }

        public static bool GetMouseButton(int button) { return Valid(button) && buttons[button]; }
        public static bool GetMouseButtonDown(int button) { return Valid(button) && buttonsDown[button]; }
        public static bool GetMouseButtonUp(int button) { return Valid(button) && buttonsUp[button]; }

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        // The host types no text.
        public static string inputString { get { return string.Empty; } }
        /// <summary>
        /// Every axis but Mouse ScrollWheel reads 0 here. Unity reads the axes set up in its input
        /// settings, such as Horizontal or Mouse X, and reports an error for a name that is not set
        /// up.
        /// </summary>
        public static float GetAxis(string axisName) { return axisName == "Mouse ScrollWheel" ? scroll : 0f; }
        private static float scroll;

        private static bool Valid(int button) { return button >= 0 && button < buttons.Length; }

        // Stand-in only: the host's setters. Down/Up hold for the frame that follows the change.
        public static void SetMousePosition(float x, float y) { mouse = new Vector3(x, y, 0f); }

        public static void SetMouseButton(int button, bool pressed)
        {
            if (!Valid(button) || buttons[button] == pressed) return;
            buttons[button] = pressed;
            if (pressed) buttonsDown[button] = true; else buttonsUp[button] = true;
        }

        public static void SetMouseScroll(float delta) { scroll = delta; }

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (keys.Contains(key) == pressed) return;
            if (pressed) { keys.Add(key); keysDown.Add(key); }
            else keys.Remove(key);
        }

        // Called by PlayerLoop.Step after each frame.
        internal static void EndFrame()
        {
            for (int i = 0; i < buttons.Length; i++) buttonsDown[i] = buttonsUp[i] = false;
            keysDown.Clear();
            scroll = 0f;
        }
    }

    // Unity's key codes (the values are Unity's).
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Insert = 277, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }
}
