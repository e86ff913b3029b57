// Stand-in for SimpleInput: the touch controls' buttons and axes, whose state the host's device sets.
using System.Collections.Generic;
using UnityEngine;

public static class SimpleInput
{
    // Per button: held before frame `from`, held from frame `from` on.
    static readonly Dictionary<string, (bool before, bool now, int from)> Buttons = new Dictionary<string, (bool, bool, int)>();
    static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();

    /// <summary>The host's device: holds or releases a button from the next frame on.</summary>
    public static void SetButton(string name, bool held)
    {
        int next = Time.frameCount + 1;
        Buttons.TryGetValue(name, out var b);
        Buttons[name] = (b.from == next ? b.before : b.now, held, next);
    }

    /// <summary>The host's device: sets an axis until it is set again.</summary>
    public static void SetAxis(string name, float value) => Axes[name] = value;

    static bool HeldAt(string name, int frame) => Buttons.TryGetValue(name, out var b) && (frame >= b.from ? b.now : b.before);
    public static bool GetButtonDown(string name) => HeldAt(name, Time.frameCount) && !HeldAt(name, Time.frameCount - 1);
    public static bool GetButtonUp(string name) => !HeldAt(name, Time.frameCount) && HeldAt(name, Time.frameCount - 1);
    public static float GetAxisRaw(string name) => Axes.TryGetValue(name, out float v) ? v : 0f;
    public static float GetAxis(string name) => GetAxisRaw(name);
}
