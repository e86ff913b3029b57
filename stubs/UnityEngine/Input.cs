// Stand-in for Unity (UnityEngine): input read from the device state that the host sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Previous = new HashSet<KeyCode>(), Current = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();

        /// <summary>The host's device: holds or releases a key (mouse buttons are Mouse0..Mouse6).</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (held) Held.Add(key);
            else Held.Remove(key);
        }

        /// <summary>The host's device: sets an axis ("Horizontal", "Mouse X", ...) until it is set again.</summary>
        public static void SetAxis(string name, float value) => Axes[name] = value;

        internal static void BeginFrame()
        {
            Previous.Clear();
            Previous.UnionWith(Current);
            Current.Clear();
            Current.UnionWith(Held);
        }

        public static Vector3 mousePosition { get; set; }
        public static bool anyKey => Current.Count > 0;
        public static bool GetKey(KeyCode key) => Current.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Current.Contains(key) && !Previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !Current.Contains(key) && Previous.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>An axis the device set, else Unity's default keys: A/D and the side arrows for "Horizontal", W/S and up/down for "Vertical".</summary>
        public static float GetAxisRaw(string axisName) => Axes.TryGetValue(axisName, out float v) && v != 0f ? v
            : axisName == "Horizontal" ? Keys(KeyCode.D, KeyCode.RightArrow) - Keys(KeyCode.A, KeyCode.LeftArrow)
            : axisName == "Vertical" ? Keys(KeyCode.W, KeyCode.UpArrow) - Keys(KeyCode.S, KeyCode.DownArrow) : 0f;
        static float Keys(KeyCode key, KeyCode arrow) => GetKey(key) || GetKey(arrow) ? 1f : 0f;
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
    }
}
