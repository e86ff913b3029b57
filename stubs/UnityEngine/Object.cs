// Stand-in for Unity (UnityEngine): the base of engine objects, Unity's null, Instantiate, Destroy and Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId;
        /// <summary>
        /// Ids here count up from 1 for each object created; Unity gives objects made at run time
        /// negative instance ids.
        /// </summary>
        [NonSerialized] readonly int _id = ++_nextId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string _name;

        /// <summary>
        /// The name can still be read after the object is destroyed; in Unity, reading it then
        /// throws.
        /// </summary>
        public virtual string name { get => _name ?? ""; set => _name = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => _id;
        public override string ToString() => $"{name} ({GetType().FullName})";
        public override int GetHashCode() => _id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);

        static bool IsAlive(Object o) => (object)o != null && !o.destroyed;
        public static implicit operator bool(Object o) => IsAlive(o);
        public static bool operator ==(Object a, Object b)
        {
            bool la = IsAlive(a), lb = IsAlive(b);
            if (!la || !lb) return la == lb;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Cloner.Clone(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Clone(original, null, true, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Cloner.Clone(original, parent, true, (position, rotation));
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            if (t <= 0f) EngineLoop.DestroyAtEndOfFrame(obj);
            else EngineLoop.DestroyLater(obj, Time.time + t);
        }
        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);

        /// <summary>
        /// This keeps the root of any object passed in; Unity accepts only root GameObjects, or
        /// components on them, and warns for anything else.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject.sceneIndex = -1;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
            => FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type, false).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type, bool includeInactive = false)
        {
            var found = new List<Object>();
            foreach (GameObject go in GameObject.All.ToArray())
            {
                if (!go || (!includeInactive && !go.activeInHierarchy) || EngineLoop.IsPrefab(go)) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) found.Add(go);
                foreach (Component c in go.components)
                    if (c && type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }
    }

    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, HideAndDontSave = 61 }
}
