// Stand-in for Unity (UnityEngine): GameObject, its components, activity and lookups.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal int sceneIndex;
        bool _activeSelf = true;
        int _layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Array.Empty<Type>()) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneIndex = SceneManager.BuildingSceneIndex;
            All.Add(this);
            bool rect = components.Contains(typeof(RectTransform));
            AttachTransform(rect ? new RectTransform() : new Transform());
            foreach (Type type in components)
                if (type != typeof(RectTransform) && type != typeof(Transform)) AddComponent(type);
        }

        internal void AttachTransform(Transform t)
        {
            t.gameObject = this;
            components.Insert(0, t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any layer number is stored as given in this stub, unlike Unity, which keeps layers in 0
        /// to 31 and logs an error for others.
        /// </summary>
        public int layer { get => _layer; set => _layer = value; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) => tag == t;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !destroyed && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => new Scene(transform.root.gameObject.sceneIndex);
        public bool isStatic { get; set; }

        internal void SetActiveQuiet(bool value) => _activeSelf = value;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy) EngineLoop.HierarchyActivityChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) ((RectTransform)Activator.CreateInstance(type)).Replace(transform);
                return transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !GetComponent(t)) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type);
            AddExisting(c);
            EngineLoop.FillUnsetReferences(c);
            EngineLoop.Created(c);
            return c;
        }

        internal void AddExisting(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => c && type.IsInstanceOfType(c));
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null && !(component is Object o && !o);
        public T[] GetComponents<T>() => components.Where(c => c && c is T).Cast<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(transform, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            list.AddRange(t.gameObject.GetComponents<T>());
            foreach (Transform child in t.children.ToArray()) Collect(child, includeInactive, list);
        }
        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        /// <summary>
        /// The options argument is ignored in this stub, so nothing is reported when no component
        /// receives the message, unlike Unity, which logs an error under RequireReceiver.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour) EngineLoop.Send(c, methodName, value);
        }

        public static GameObject Find(string name) => All.FirstOrDefault(g => g && g.activeInHierarchy && (name.Contains('/') ? g.transform.Path.EndsWith(name.TrimStart('/')) : g.name == name));
        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, and so null from
        /// FindWithTag, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => All.Where(g => g && g.activeInHierarchy && g.tag == tag).ToArray();
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
