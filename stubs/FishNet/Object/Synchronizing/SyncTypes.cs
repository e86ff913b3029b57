// Stand-in for FishNet: SyncVar, SyncDictionary and SyncTimer. The server's changes reach the clients that have the
// object; OnChange runs on each peer, with asServer true on the server and false on a client.
using System;
using System.Collections;
using System.Collections.Generic;
using FishNet.Object;
using FishNet.Serializing;
using FishNet.Transporting;
using UnityEngine;

namespace FishNet.Object.Synchronizing
{
    public enum SyncDictionaryOperation : byte { Add, Clear, Remove, Set, Complete }
    public enum SyncTimerOperation : byte { Start, Pause, PauseUpdated, Unpause, Stop, StopUpdated, Finished, Complete }

    public abstract class SyncBase
    {
        [NonSerialized] internal NetworkBehaviour behaviour;
        [NonSerialized] internal int index;

        internal void Bind(NetworkBehaviour nb, int i)
        {
            behaviour = nb;
            index = i;
        }

        /// <summary>True on the server peer: changes made here are the ones that count and are sent.</summary>
        protected static bool AsServer => Net.ServerStarted;

        protected void Send(Action<Writer> write)
        {
            if (!AsServer || behaviour == null || !behaviour.IsServerInitialized) return;
            var w = new Writer();
            write(w);
            Net.SendSync(behaviour, index, w.ToArray());
        }

        internal abstract void WriteFull(Writer w);
        /// <summary>Reads the state sent with a spawn; true when callbacks are owed once the object has started.</summary>
        internal abstract bool ReadFull(Reader r);
        internal abstract void InvokeInitial();
        internal abstract void ReadChange(Reader r);
    }

    /// <summary>Serializable, as a mutable [SerializeField] SyncVar holds its value in the scene file.</summary>
    [Serializable]
    public class SyncVar<T> : SyncBase
    {
        T _value;
        [NonSerialized] T _initial;
        public event Action<T, T, bool> OnChange;

        public SyncVar() { }
        public SyncVar(T initialValue) => _value = initialValue;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                T prev = _value;
                _value = value;
                OnChange?.Invoke(prev, value, AsServer);
                Send(w => w.Write(value));
            }
        }

        internal override void WriteFull(Writer w) => w.Write(_value);
        internal override bool ReadFull(Reader r)
        {
            _initial = _value;
            _value = r.Read<T>();
            return !EqualityComparer<T>.Default.Equals(_initial, _value);
        }
        internal override void InvokeInitial() => OnChange?.Invoke(_initial, _value, false);
        internal override void ReadChange(Reader r)
        {
            T prev = _value;
            _value = r.Read<T>();
            OnChange?.Invoke(prev, _value, false);
        }
    }

    public class SyncDictionary<TKey, TValue> : SyncBase, IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>
    {
        readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();
        public event Action<SyncDictionaryOperation, TKey, TValue, bool> OnChange;

        public Dictionary<TKey, TValue> Collection => _items;
        public int Count => _items.Count;
        public bool IsReadOnly => false;
        public ICollection<TKey> Keys => _items.Keys;
        public ICollection<TValue> Values => _items.Values;
        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => _items.Keys;
        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => _items.Values;

        public TValue this[TKey key]
        {
            get => _items[key];
            set => Change(_items.ContainsKey(key) ? SyncDictionaryOperation.Set : SyncDictionaryOperation.Add, key, value);
        }

        void Change(SyncDictionaryOperation op, TKey key, TValue value)
        {
            if (op == SyncDictionaryOperation.Remove) _items.Remove(key);
            else if (op == SyncDictionaryOperation.Clear) _items.Clear();
            else _items[key] = value;
            OnChange?.Invoke(op, key, value, AsServer);
            Send(w =>
            {
                w.WriteUInt8Unpacked((byte)op);
                w.Write(key);
                w.Write(value);
            });
        }

        public void Add(TKey key, TValue value)
        {
            if (_items.ContainsKey(key)) throw new ArgumentException($"An item with the same key has already been added: {key}");
            Change(SyncDictionaryOperation.Add, key, value);
        }
        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
        public bool Remove(TKey key)
        {
            if (!_items.TryGetValue(key, out TValue value)) return false;
            Change(SyncDictionaryOperation.Remove, key, value);
            return true;
        }
        public bool Remove(KeyValuePair<TKey, TValue> item) => Remove(item.Key);
        public void Clear() => Change(SyncDictionaryOperation.Clear, default, default);
        public bool ContainsKey(TKey key) => _items.ContainsKey(key);
        public bool Contains(KeyValuePair<TKey, TValue> item) => _items.ContainsKey(item.Key);
        public bool TryGetValue(TKey key, out TValue value) => _items.TryGetValue(key, out value);
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)_items).CopyTo(array, arrayIndex);
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Sends the key's current value again (its value object changed in place).</summary>
        public void Dirty(TKey key)
        {
            if (_items.TryGetValue(key, out TValue value)) Change(SyncDictionaryOperation.Set, key, value);
        }
        public void DirtyAll()
        {
            foreach (var pair in new List<KeyValuePair<TKey, TValue>>(_items)) Change(SyncDictionaryOperation.Set, pair.Key, pair.Value);
        }

        internal override void WriteFull(Writer w)
        {
            w.WriteInt32(_items.Count);
            foreach (var pair in _items)
            {
                w.Write(pair.Key);
                w.Write(pair.Value);
            }
        }
        internal override bool ReadFull(Reader r)
        {
            _items.Clear();
            int count = r.ReadInt32();
            for (int i = 0; i < count; i++) _items[r.Read<TKey>()] = r.Read<TValue>();
            return count > 0;
        }
        internal override void InvokeInitial()
        {
            foreach (var pair in new List<KeyValuePair<TKey, TValue>>(_items)) OnChange?.Invoke(SyncDictionaryOperation.Add, pair.Key, pair.Value, false);
            OnChange?.Invoke(SyncDictionaryOperation.Complete, default, default, false);
        }
        internal override void ReadChange(Reader r)
        {
            var op = (SyncDictionaryOperation)r.ReadUInt8Unpacked();
            TKey key = r.Read<TKey>();
            TValue value = r.Read<TValue>();
            if (op == SyncDictionaryOperation.Remove) _items.Remove(key);
            else if (op == SyncDictionaryOperation.Clear) _items.Clear();
            else _items[key] = value;
            OnChange?.Invoke(op, key, value, false);
            OnChange?.Invoke(SyncDictionaryOperation.Complete, default, default, false);
        }
    }

    /// <summary>A countdown that each peer runs with Update; starts, pauses and stops made on the server reach the clients.</summary>
    public class SyncTimer : SyncBase
    {
        public event Action<SyncTimerOperation, float, float, bool> OnChange;
        public float Remaining { get; private set; }
        public float Duration { get; private set; }
        public float Elapsed => Duration - Remaining;
        public bool Paused { get; private set; }

        void Apply(SyncTimerOperation op, float value, bool asServer)
        {
            float prev = Remaining;
            switch (op)
            {
                case SyncTimerOperation.Start:
                    Duration = Remaining = value;
                    Paused = false;
                    OnChange?.Invoke(op, -1f, value, asServer);
                    return;
                case SyncTimerOperation.Pause:
                    Paused = true;
                    break;
                case SyncTimerOperation.Unpause:
                    Paused = false;
                    break;
                case SyncTimerOperation.Stop:
                    Remaining = 0f;
                    break;
            }
            OnChange?.Invoke(op, prev, Remaining, asServer);
        }

        void Change(SyncTimerOperation op, float value)
        {
            Apply(op, value, AsServer);
            Send(w =>
            {
                w.WriteUInt8Unpacked((byte)op);
                w.WriteSingle(value);
            });
        }

        /// <summary>
        /// sendElapsedOnStop is ignored in this stub, so starting a timer never affects what a
        /// later stop sends. In FishNet this flag decides whether the time is sent along when the
        /// timer stops.
        /// </summary>
        public void StartTimer(float remaining, bool sendElapsedOnStop = true) => Change(SyncTimerOperation.Start, remaining);
        /// <summary>
        /// sendRemaining is ignored in this stub, so a stop always sends plain Stop with 0, and
        /// StopUpdated is never sent. In FishNet, a true value sends StopUpdated with the remaining
        /// time.
        /// </summary>
        public void StopTimer(bool sendRemaining = false) => Change(SyncTimerOperation.Stop, 0f);
        /// <summary>
        /// sendElapsed is ignored in this stub, so a pause always sends plain Pause, and
        /// PauseUpdated is never sent. In FishNet, a true value sends PauseUpdated carrying the
        /// remaining time, so clients line up with the server's countdown.
        /// </summary>
        public void PauseTimer(bool sendElapsed = false) => Change(SyncTimerOperation.Pause, 0f);
        public void UnpauseTimer() => Change(SyncTimerOperation.Unpause, 0f);

        public void Update() => Update(Time.deltaTime);
        public void Update(float delta)
        {
            if (Paused || Remaining <= 0f) return;
            float prev = Remaining;
            Remaining = Mathf.Max(0f, Remaining - delta);
            if (Remaining <= 0f) OnChange?.Invoke(SyncTimerOperation.Finished, prev, 0f, AsServer);
        }

        internal override void WriteFull(Writer w)
        {
            w.WriteSingle(Duration);
            w.WriteSingle(Remaining);
            w.WriteBoolean(Paused);
        }
        internal override bool ReadFull(Reader r)
        {
            Duration = r.ReadSingle();
            Remaining = r.ReadSingle();
            Paused = r.ReadBoolean();
            return Remaining > 0f;
        }
        internal override void InvokeInitial() => OnChange?.Invoke(SyncTimerOperation.Start, -1f, Remaining, false);
        internal override void ReadChange(Reader r)
        {
            var op = (SyncTimerOperation)r.ReadUInt8Unpacked();
            Apply(op, r.ReadSingle(), false);
        }
    }
}
