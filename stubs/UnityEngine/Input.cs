// Stand-in for the Unity engine's legacy Input (keys, mouse, axes, touches) and KeyCode: no device; the start and tests set the state (SetKey, SetAxisRaw, touches, mousePosition, mouseScrollDelta).
using System.Collections.Generic;

namespace UnityEngine
{
    // Unity's key numbers (saves store them as ints).
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        CapsLock = 301, RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public struct Touch
    {
        public int fingerId { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>();
        static readonly Dictionary<KeyCode, int> upFrame = new Dictionary<KeyCode, int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static List<Touch> touches { get; } = new List<Touch>();

        // Presses or releases a key (mouse buttons are Mouse0...). Done between frames, so
        // GetKeyDown/GetKeyUp answer true until the next frame has run.
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed ? held.Add(key) : held.Remove(key)) (pressed ? downFrame : upFrame)[key] = Time.frameCount;
        }

        /// <summary>
        /// Unity reports a key down only during the one frame it went down; here a press stamped
        /// with frame 5 answers true while frameCount is 5 or 6.
        /// </summary>
        static bool ThisFrame(int f) => f == Time.frameCount || f + 1 == Time.frameCount;

        // A fresh loop (PlayerLoopRunner.Reset restarts the frame count) starts with no device state.
        internal static void Clear()
        {
            held.Clear(); downFrame.Clear(); upFrame.Clear(); axes.Clear(); touches.Clear();
            mousePosition = default; mouseScrollDelta = default;
        }

        public static void SetAxisRaw(string axisName, float value) => axes[axisName] = value;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => downFrame.TryGetValue(key, out int f) && ThisFrame(f);
        public static bool GetKeyUp(KeyCode key) => upFrame.TryGetValue(key, out int f) && ThisFrame(f);

        public static bool anyKeyDown
        {
            get
            {
                foreach (int f in downFrame.Values) if (ThisFrame(f)) return true;
                return false;
            }
        }

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>
        /// An axis that was never set reads 0 here, whereas Unity throws an ArgumentException for
        /// an axis name its Input Manager does not define.
        /// </summary>
        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;

        public static int touchCount => touches.Count;
        public static Touch GetTouch(int index) => touches[index];
    }
}
