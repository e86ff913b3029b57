// Stand-in for Unity (UnityEngine): the player loop the host steps, Unity's messages found by name,
// coroutines, invokes, destruction at the end of the frame, and the filling of unset engine references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float at, float rate)> Invokes = new List<(MonoBehaviour, string, float, float)>();
        static readonly List<(Object obj, float at)> TimedDestroys = new List<(Object, float)>();
        static readonly List<Object> FrameDestroys = new List<Object>();
        static bool _started;

        /// <summary>Runs the [RuntimeInitializeOnLoadMethod] methods of the loaded assemblies once.</summary>
        public static void Start(params Assembly[] assemblies)
        {
            if (_started) return;
            _started = true;
            // Every marked method runs here in reflection order, whatever its
            // RuntimeInitializeLoadType, while Unity runs them at the stages that load type names,
            // some before and some after the first scene loads.
            foreach (Assembly a in assemblies)
            foreach (Type t in a.GetTypes())
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)) && !m.ContainsGenericParameters) m.Invoke(null, null);
        }

        /// <summary>Runs one frame: starts, fixed update and physics, update, invokes, coroutines, late update, destruction.</summary>
        public static void Step()
        {
            Time.Advance();
            Input.BeginFrame();
            // FixedUpdate and one physics step run exactly once per frame here, while Unity runs
            // them zero or more times a frame to keep pace with elapsed time.
            Broadcast("FixedUpdate");
            Physics.Simulate(Time.fixedDeltaTime);
            Broadcast("Update");
            RunInvokes();
            RunCoroutines();
            Broadcast("LateUpdate");
            RunDestroys();
            SceneManager.ProcessPending();
        }

        static IEnumerable<Component> Live()
        {
            foreach (GameObject go in GameObject.All.ToArray())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        if (c && c.awoken && (!(c is Behaviour b) || b.enabled) && go.activeInHierarchy) yield return c;
        }

        static void Broadcast(string message)
        {
            foreach (Component c in Live().Where(c => !c.started).ToArray())
            {
                if (!c || !c.gameObject.activeInHierarchy || (c is Behaviour b && !b.enabled) || c.started) continue;
                c.started = true;
                if (Send(c, "Start", null) is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            foreach (Component c in Live().ToArray())
                if (c && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled)) Send(c, message, null);
        }

        internal static MethodInfo Find(Type type, string name)
        {
            if (Methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethods(Declared).FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod);
                if (found != null) break;
            }
            return Methods[(type, name)] = found;
        }

        /// <summary>Calls the component's method of that name, if it has one; a thrown exception is logged as Unity does.</summary>
        public static object Send(object c, string name, object arg = null)
        {
            MethodInfo m = Find(c.GetType(), name);
            if (m == null) return null;
            try
            {
                return m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        /// <summary>While a scene is built, its objects wake only when it is complete, as when Unity loads a scene file.</summary>
        internal static bool Deferred;
        static GameObject _prefabs;

        /// <summary>The host's asset folder: an inactive, kept parent for prefabs, which stay asleep and unseen until instantiated.</summary>
        public static Transform Prefabs
        {
            get
            {
                if (_prefabs) return _prefabs.transform;
                _prefabs = new GameObject("Prefabs");
                _prefabs.SetActiveQuiet(false);
                _prefabs.sceneIndex = -1;
                return _prefabs.transform;
            }
        }

        internal static bool IsPrefab(GameObject go) => _prefabs && go.transform.root == _prefabs.transform;

        internal static void Created(Component c)
        {
            if (!Deferred && c.gameObject.activeInHierarchy) Awaken(c);
        }

        static void Awaken(Component c)
        {
            if (!c || c.destroyed) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake", null);
            }
            if (c && !c.enabledCalled && (!(c is Behaviour b) || b.enabled) && c.gameObject.activeInHierarchy)
            {
                c.enabledCalled = true;
                Send(c, "OnEnable", null);
            }
        }

        static void Disable(Component c)
        {
            if (!c.enabledCalled) return;
            c.enabledCalled = false;
            Send(c, "OnDisable", null);
        }

        static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf)
                    foreach (GameObject g in Subtree(child.gameObject)) yield return g;
        }

        /// <summary>Wakes every component of a hierarchy that has just become active (a clone or a built scene object).</summary>
        internal static void Activate(GameObject root)
        {
            foreach (GameObject go in Subtree(root).ToArray())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray()) Awaken(c);
        }

        internal static void HierarchyActivityChanged(GameObject go, bool active)
        {
            if (Deferred) return;
            if (active)
            {
                Activate(go);
                return;
            }
            foreach (GameObject g in Subtree(go).ToArray())
            {
                foreach (Component c in g.components.ToArray()) Disable(c);
                Coroutines.RemoveAll(r => r.owner.gameObject == g);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (Deferred || !b.gameObject || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Awaken(b);
            else Disable(b);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            Coroutines.Add(co);
            Resume(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co, IEnumerator routine)
        {
            foreach (Coroutine r in Coroutines.Where(r => r.owner == owner && (co == null && routine == null || r == co || r.root == routine)).ToArray())
            {
                r.done = true;
                Coroutines.Remove(r);
            }
        }

        static void Resume(Coroutine co)
        {
            co.waitingOn = null;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                    co.stack.Clear();
                    co.stack.Push(top);
                }
                if (more)
                {
                    object current = top.Current;
                    if (current is IEnumerator nested) co.stack.Push(nested);
                    else
                    {
                        co.waitingOn = current is WaitForSeconds w ? (object)(Time.time + w.seconds) : current;
                        return;
                    }
                }
                else
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        co.done = true;
                        Coroutines.Remove(co);
                    }
                }
            }
        }

        static bool Ready(object waiting) => waiting switch
        {
            float at => Time.time >= at - 1e-5f,
            Coroutine other => other.done,
            AsyncOperation op => op.isDone,
            _ => true,
        };

        static void RunCoroutines()
        {
            foreach (Coroutine co in Coroutines.ToArray())
                if (!co.done && co.owner && co.owner.gameObject.activeInHierarchy && Ready(co.waitingOn)) Resume(co);
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
            => Invokes.Add((owner, method, Time.time + time, rate));
        internal static void CancelInvoke(MonoBehaviour owner, string method)
            => Invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method)
            => Invokes.Any(i => i.owner == owner && (method == null || i.method == method));

        static void RunInvokes()
        {
            foreach (var inv in Invokes.ToArray())
            {
                if (Time.time < inv.at - 1e-5f || !Invokes.Contains(inv)) continue;
                Invokes.Remove(inv);
                if (!inv.owner) continue;
                if (inv.rate >= 0f) Invokes.Add((inv.owner, inv.method, inv.at + Math.Max(inv.rate, Time.deltaTime), inv.rate));
                Send(inv.owner, inv.method, null);
            }
        }

        internal static void DestroyAtEndOfFrame(Object obj)
        {
            if (!FrameDestroys.Contains(obj)) FrameDestroys.Add(obj);
        }

        internal static void DestroyLater(Object obj, float at) => TimedDestroys.Add((obj, at));

        static void RunDestroys()
        {
            foreach (var d in TimedDestroys.ToArray())
                if (Time.time >= d.at - 1e-5f)
                {
                    TimedDestroys.Remove(d);
                    DestroyAtEndOfFrame(d.obj);
                }
            while (FrameDestroys.Count > 0)
            {
                Object obj = FrameDestroys[0];
                FrameDestroys.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is Transform t) obj = t.gameObject;
            if (obj is GameObject go)
            {
                GameObject[] tree = go.GetComponentsInChildren<Transform>(true).Select(x => x.gameObject).ToArray();
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToArray()) Disable(c);
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToArray())
                        if (c.awoken && !(c is Transform)) Send(c, "OnDestroy", null);
                go.transform.parent?.children.Remove(go.transform);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray()) Forget(c);
                    g.destroyed = true;
                    GameObject.All.Remove(g);
                }
            }
            else if (obj is Component c) DestroyComponent(c);
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (!c) return;
            Disable(c);
            if (c.awoken) Send(c, "OnDestroy", null);
            c.gameObject.components.Remove(c);
            Forget(c);
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            Coroutines.RemoveAll(r => r.owner == c);
            Invokes.RemoveAll(i => i.owner == c);
        }

        /// <summary>Destroys every object that is not kept across scene loads.</summary>
        internal static void DestroyScene()
        {
            foreach (GameObject go in GameObject.All.ToArray())
                if (go && go.transform.parent == null && go.sceneIndex >= 0) DestroyNow(go);
        }

        static bool IsEngineComponent(Type t) => typeof(Component).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly
            && t.Namespace != null && t.Namespace.StartsWith("UnityEngine") && !t.IsAbstract;
        static bool IsArtAsset(Type t) => typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t)
            && t != typeof(GameObject) && !typeof(ScriptableObject).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly && !t.IsAbstract;

        /// <summary>Fills the serialized engine references a scene leaves unset: a blank child per component, a blank asset per art field.</summary>
        internal static void FillUnsetReferences(Object target)
        {
            if (target.GetType().Assembly != typeof(Object).Assembly) Fill(target, target as Component);
        }

        static void Fill(object target, Component owner)
        {
            foreach (FieldInfo f in Cloner.SerializedFields(target.GetType()))
            {
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (value is Object o ? o : value != null)
                {
                    if (Cloner.IsPlainSerializable(t)) Fill(value, owner);
                    continue;
                }
                // Unity leaves an unassigned or destroyed component or asset reference null, while
                // here it gets a new child object that holds that component, or a blank asset
                // named after the field.
                if (IsEngineComponent(t) && owner != null)
                {
                    var go = new GameObject(f.Name, t == typeof(RectTransform) ? new[] { t } : Type.EmptyTypes);
                    go.transform.SetParent(owner.transform, false);
                    f.SetValue(target, go.GetComponent(t) ?? go.AddComponent(t));
                }
                else if (IsArtAsset(t))
                {
                    var asset = (Object)Activator.CreateInstance(t);
                    asset.name = f.Name;
                    f.SetValue(target, asset);
                }
                else if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
                else if (Cloner.IsPlainSerializable(t) && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    object inner = Activator.CreateInstance(t);
                    f.SetValue(target, inner);
                    Fill(inner, owner);
                }
            }
        }
    }
}
