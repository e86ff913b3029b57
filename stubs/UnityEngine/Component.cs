// Stand-in for Unity (UnityEngine): Component, Behaviour and MonoBehaviour with coroutines and invokes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject gameObjectField;
        [NonSerialized] internal bool awoken, started, enabledCalled;

        public GameObject gameObject { get => gameObjectField; internal set => gameObjectField = value; }
        public Transform transform => gameObjectField.transform;
        public override string name { get => gameObjectField ? gameObjectField.name : base.name; set => gameObjectField.name = value; }
        public string tag { get => gameObjectField.tag; set => gameObjectField.tag = value; }
        public bool CompareTag(string t) => gameObjectField.CompareTag(t);

        public T GetComponent<T>() => gameObjectField.GetComponent<T>();
        public Component GetComponent(Type type) => gameObjectField.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObjectField.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObjectField.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => gameObjectField.GetComponents(results);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObjectField.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObjectField.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObjectField.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObjectField.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => gameObjectField.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                EngineLoop.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled => _enabled && gameObject && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)EngineLoop.Send(this, methodName, null));
        public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutine(this, routine, null);
        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutine(this, null, routine);
        public void StopAllCoroutines() => EngineLoop.StopCoroutine(this, null, null);

        /// <summary>
        /// A method that does not exist is skipped silently here, while Unity logs an error saying
        /// it could not be called.
        /// </summary>
        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => EngineLoop.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => EngineLoop.CancelInvoke(this, methodName);
        public bool IsInvoking(string methodName) => EngineLoop.IsInvoking(this, methodName);
        public bool IsInvoking() => EngineLoop.IsInvoking(this, null);

        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float _until;
        /// <summary>
        /// The deadline is fixed when the object is built, so a cached instance never waits again,
        /// while Unity's version starts timing at its first check and resets once the time has
        /// passed.
        /// </summary>
        public WaitForSecondsRealtime(float time) => _until = Time.realtimeSinceStartup + time;
        public override bool keepWaiting => Time.realtimeSinceStartup < _until;
    }

    /// <summary>
    /// Both resume a coroutine in the next coroutine pass, which runs after Update, while Unity
    /// resumes WaitForEndOfFrame at the end of the frame and WaitForFixedUpdate after the next
    /// physics step.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) => _predicate = predicate;
        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) => _predicate = predicate;
        public override bool keepWaiting => _predicate();
    }
}
