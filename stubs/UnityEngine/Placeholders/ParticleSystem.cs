// Stand-in for Unity (UnityEngine): ParticleSystem with no particles: whether it plays, its loop and duration,
// and the stop action taken when it stops; ParticleSystemForceField.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }

    public sealed class ParticleSystem : Component
    {
        public struct MainModule
        {
            readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) => _system = system;
            public ParticleSystemStopAction stopAction { get => _system._stopAction; set => _system._stopAction = value; }
            public bool loop { get => _system._loop; set => _system._loop = value; }
            public float duration { get => _system._duration; set => _system._duration = value; }
        }

        ParticleSystemStopAction _stopAction;
        bool _loop = true;
        float _duration = 5f;
        [NonSerialized] float _startTime;
        [NonSerialized] bool _playing;

        public MainModule main => new MainModule(this);
        public bool isPlaying => _playing;

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem s in Systems(withChildren))
            {
                s._playing = true;
                s._startTime = Time.time;
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem s in Systems(withChildren)) s.Halt();
        }

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        /// <summary>
        /// Stop runs the stop action at once, because this stub has no particles to wait for; Unity
        /// runs the stop action only after the last particle has died.
        /// </summary>
        void Halt()
        {
            if (!_playing) return;
            _playing = false;
            if (_stopAction == ParticleSystemStopAction.Disable) gameObject.SetActive(false);
            else if (_stopAction == ParticleSystemStopAction.Destroy) Destroy(gameObject);
            else if (_stopAction == ParticleSystemStopAction.Callback) gameObject.SendMessage("OnParticleSystemStopped");
        }

        void Update()
        {
            if (_playing && !_loop && Time.time >= _startTime + _duration) Halt();
        }

        void OnDisable() => _playing = false;
    }

    public sealed class ParticleSystemForceField : Behaviour { }
}
