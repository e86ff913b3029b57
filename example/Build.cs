// What the host's scene code uses to build scenes, prefabs and assets in code, as the engine would load them from
// the game's scene and asset files. Runs inside a peer.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class Build
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static FieldInfo Field(object target, string name)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Fields) ?? t.GetField($"<{name}>k__BackingField", Fields);
                if (f != null) return f;
            }
            throw new MissingFieldException(target.GetType().FullName, name);
        }

        /// <summary>Sets a serialized field (or a [field: SerializeField] property's backing field) as the scene file would.</summary>
        public static T Set<T>(this T target, string field, object value)
        {
            Field(target, field).SetValue(target, value);
            return target;
        }

        public static TValue Get<TValue>(object target, string field) => (TValue)Field(target, field).GetValue(target);

        public static GameObject Object(string name, Transform parent = null, params Type[] components)
        {
            var go = new GameObject(name, components);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public static T Add<T>(string name, Transform parent = null) where T : Component => Object(name, parent).AddComponent<T>();

        /// <summary>A prefab: kept asleep under the engine's prefab holder until instantiated.</summary>
        public static GameObject Prefab(string name, params Type[] components) => Object(name, EngineLoop.Prefabs, components);

        public static T Asset<T>(string name) where T : ScriptableObject
        {
            T asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            return asset;
        }

        public static Canvas Canvas(string name, Transform parent = null) => Object(name, parent, typeof(RectTransform)).AddComponent<Canvas>();

        public static Text Text(string name, Transform parent, string text = "")
        {
            Text t = Object(name, parent, typeof(RectTransform)).AddComponent<Text>();
            t.text = text;
            return t;
        }

        public static Button Button(string name, Transform parent, string label = null)
        {
            Button b = Object(name, parent, typeof(RectTransform)).AddComponent<Button>();
            if (label != null) Text("Text", b.transform, label);
            return b;
        }
    }
}
