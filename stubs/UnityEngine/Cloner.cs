// Stand-in for Unity (UnityEngine): Instantiate's copy of an object, its hierarchy and its serialized state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> Cache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The fields Unity serializes: public or [SerializeField], not [NonSerialized]; every stored field of the engine's own types.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (Cache.TryGetValue(type, out FieldInfo[] found)) return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(Fields))
            {
                if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly || f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                bool engine = t.Assembly == typeof(Object).Assembly;
                if (engine || f.IsPublic || f.IsDefined(typeof(SerializeField), false)) list.Add(f);
            }
            return Cache[type] = list.ToArray();
        }

        internal static bool IsPlainSerializable(Type t) => !typeof(Object).IsAssignableFrom(t) && !t.IsPrimitive && !t.IsEnum
            && t != typeof(string) && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsArray && !t.IsInterface;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3 position, Quaternion rotation)? at)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType());
                Copy(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject root = CloneTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c) Copy(c, (Component)pair.Value, map);
            Transform rt = root.transform;
            if (parent != null) rt.SetParent(parent, worldPositionStays && at == null);
            if (at != null) rt.SetPositionAndRotation(at.Value.position, at.Value.rotation);
            if (!EngineLoop.Deferred) EngineLoop.Activate(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.SetActiveQuiet(src.activeSelf);
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            map[src.transform] = go.transform;
            Transform t = go.transform, s = src.transform;
            t.SetLocalPositionAndRotation(s.localPosition, s.localRotation);
            t.localScale = s.localScale;
            foreach (Component c in src.components.Skip(1))
            {
                if (!c) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType());
                go.AddExisting(copy);
                map[c] = copy;
            }
            foreach (Transform child in s.children) CloneTree(child.gameObject, map).transform.SetParentQuiet(t);
            return go;
        }

        static void Copy(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                object value = f.GetValue(from);
                if (CopyValue(value, f.FieldType, map, out object copied)) f.SetValue(to, copied);
            }
        }

        static bool CopyValue(object value, Type type, Dictionary<object, object> map, out object copied)
        {
            copied = value;
            // A null field stays null in the copy, while Unity's serializer gives a null field of
            // a [Serializable] class type a new instance.
            if (value == null || value is string || type.IsPrimitive || type.IsEnum) return true;
            if (value is Object o)
            {
                if (map.TryGetValue(o, out object mapped)) copied = mapped;
                return true;
            }
            // The copy takes the value's runtime type, while Unity serializes by the field's
            // declared type, so it brings a subclass instance in a base-class field back as the
            // base class.
            Type vt = value.GetType();
            if (vt.IsArray)
            {
                var src = (Array)value;
                Type et = vt.GetElementType();
                var arr = Array.CreateInstance(et, src.Length);
                for (int i = 0; i < src.Length; i++)
                    if (CopyValue(src.GetValue(i), et, map, out object e)) arr.SetValue(e, i);
                copied = arr;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = vt.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(vt);
                foreach (object item in (IList)value)
                    if (CopyValue(item, et, map, out object e)) list.Add(e);
                copied = list;
                return true;
            }
            // A struct of the game's own without [Serializable] is copied whole here, while Unity
            // does not serialize such a field and the clone keeps its own value.
            if (vt.IsValueType && !vt.IsDefined(typeof(SerializableAttribute), false)) return true;
            if (!vt.IsDefined(typeof(SerializableAttribute), false)) return false;
            object inner = vt.IsValueType || vt.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(vt)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
            Copy(value, inner, map);
            copied = inner;
            return true;
        }
    }
}
