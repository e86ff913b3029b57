// The host's device and screen inside one client peer: presses buttons, fills fields, holds keys, and prints what the
// canvases show (the renderer's stand-in). Runs in the peer's own load context, called by Host through Peer.Call.
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class Device
    {
        static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
        static bool Matches(Component c, string name) { string p = PathOf(c.transform); return p == name || p.EndsWith("/" + name); }

        /// <summary>The visible objects whose path ends with the name; "NAME#N" takes the Nth of several alike (clones).</summary>
        static T[] Find<T>(string name) where T : Component
        {
            string[] parts = name.Split('#');
            T[] found = UnityEngine.Object.FindObjectsOfType<T>().Where(c => Matches(c, parts[0]) && Visible(c.transform)).ToArray();
            return parts.Length > 1 && int.TryParse(parts[1], out int n) ? found.Skip(n - 1).Take(1).ToArray() : found;
        }

        /// <summary>False when a disabled canvas or an invisible canvas group hides the object.</summary>
        static bool Visible(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                if (t.TryGetComponent(out Canvas canvas) && !canvas.enabled) return false;
                if (t.TryGetComponent(out CanvasGroup group) && group.enabled && group.alpha <= 0f) return false;
            }
            return true;
        }

        public static string Click(string name)
        {
            foreach (Button b in Find<Button>(name))
                if (b.Press()) return $"clicked {PathOf(b.transform)}";
            return $"no active button '{name}'";
        }

        public static string Type(string name, string text)
        {
            InputField field = Find<InputField>(name).FirstOrDefault();
            if (field == null) return $"no input field '{name}'";
            field.text = text;
            return $"typed into {PathOf(field.transform)}";
        }

        public static string Slide(string name, float value)
        {
            Slider slider = Find<Slider>(name).FirstOrDefault();
            if (slider == null) return $"no slider '{name}'";
            slider.value = value;
            return $"{PathOf(slider.transform)} = {slider.value}";
        }

        public static string Pick(string name, int index)
        {
            Dropdown dropdown = Find<Dropdown>(name).FirstOrDefault();
            if (dropdown == null) return $"no dropdown '{name}'";
            dropdown.value = index;
            return $"{PathOf(dropdown.transform)} = {dropdown.value}";
        }

        /// <summary>Holds or releases a key (KeyCode name), a mouse button (0, 1, 2) or an axis.</summary>
        public static string Key(string key, bool held)
        {
            if (!Enum.TryParse(key, true, out KeyCode code)) return $"no key '{key}'";
            Input.SetKey(code, held);
            return null;
        }

        public static string Mouse(int button, bool held) => Key((KeyCode.Mouse0 + button).ToString(), held);

        /// <summary>A touch device: the client scene sets the touch overlay's flag.</summary>
        public static bool TouchScreen { get; private set; }
        public static void SetTouchScreen() => TouchScreen = true;

        /// <summary>Holds or releases a SimpleInput button, or touches the touch pad ("TouchPad").</summary>
        public static string Touch(string name, bool held)
        {
            if (name != "TouchPad") SimpleInput.SetButton(name, held);
            else if (UnityEngine.Object.FindObjectOfType<SimpleInputNamespace.Touchpad>() is { } pad) pad.SetTouch(held);
            else return "no touch pad";
            return null;
        }

        public static void Axis(string name, float value)
        {
            Input.SetAxis(name, value);
            SimpleInput.SetAxis(name, value);
        }

        public static void Lang(string lang) => YG.YG2.lang = lang;
        public static void SavePath(string path) => YG.YG2.SavePath = path;
        public static void Seed(int seed) => UnityEngine.Random.InitState(seed);

        /// <summary>Each enabled canvas with the texts and buttons shown in it.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>().Where(c => c.enabled && Visible(c.transform)))
            {
                var lines = canvas.GetComponentsInChildren<Component>()
                    .Where(c => c.GetComponentInParent<Canvas>() == canvas && Visible(c.transform))
                    .Select(c => c is Text t && t.enabled && t.text.Trim().Length > 0 ? "  " + t.text.Trim().Replace("\n", " | ")
                        : c is Button b && b.enabled && b.interactable ? $"  [{b.name}]" : null)
                    .Where(l => l != null).ToList();
                if (lines.Count == 0) continue;
                sb.AppendLine($"== {PathOf(canvas.transform)}");
                lines.ForEach(l => sb.AppendLine(l));
            }
            return sb.Length == 0 ? "(nothing shown)" : sb.ToString().TrimEnd();
        }
    }
}
