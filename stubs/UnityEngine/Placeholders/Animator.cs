// Stand-in for Unity (UnityEngine): Animator with no state machine: it stores its parameters (a trigger
// reads as a set bool) and the state last played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        [NonSerialized] string _state = "";
        List<(string trigger, float time, string function)> _events = new List<(string, float, string)>();
        [NonSerialized] readonly List<(float at, string function)> _due = new List<(float, string)>();

        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out float v) ? v : 0f;
        public void SetBool(string name, bool value) => _bools[name] = value;
        public bool GetBool(string name) => _bools.TryGetValue(name, out bool v) && v;
        public void SetTrigger(string name)
        {
            _bools[name] = true;
            foreach (var e in _events)
                if (e.trigger == name) _due.Add((Time.time + e.time, e.function));
        }

        /// <summary>The clip's animation event (asset data the host sets): after a trigger, a function is called on this object.</summary>
        public void AddEvent(string trigger, float time, string function) => _events.Add((trigger, time, function));

        void Update()
        {
            foreach (var due in _due.ToArray())
                if (Time.time >= due.at - 1e-5f)
                {
                    _due.Remove(due);
                    gameObject.SendMessage(due.function, null, SendMessageOptions.DontRequireReceiver);
                }
        }
        public void ResetTrigger(string name) => _bools[name] = false;
        public void Play(string stateName) => _state = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(_state);
    }

    public struct AnimatorStateInfo
    {
        readonly string _name;
        internal AnimatorStateInfo(string name) => _name = name;
        public bool IsName(string name) => name == _name;
    }
}
