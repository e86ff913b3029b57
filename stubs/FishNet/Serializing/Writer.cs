// Stand-in for FishNet (FishNet.Serializing): Writer, the growable byte buffer messages are written into.
using System;
using System.Collections.Generic;
using System.IO;
using FishNet.Object;

namespace FishNet.Serializing
{
    public class Writer
    {
        readonly MemoryStream _stream = new MemoryStream();
        internal readonly BinaryWriter Bin;

        public Writer() => Bin = new BinaryWriter(_stream);

        public byte[] ToArray() => _stream.ToArray();

        public void WriteBoolean(bool value) => Bin.Write(value);
        public void WriteUInt8Unpacked(byte value) => Bin.Write(value);
        public void WriteInt32(int value) => Bin.Write(value);
        public void WriteUInt32(uint value) => Bin.Write(value);
        public void WriteSingle(float value) => Bin.Write(value);
        public void WriteDouble(double value) => Bin.Write(value);

        /// <summary>A presence flag, then the length-prefixed UTF-8 text.</summary>
        public void WriteString(string value)
        {
            Bin.Write(value != null);
            if (value != null) Bin.Write(value);
        }

        /// <summary>The count (-1 for null), then each item through <see cref="Write{T}"/>.</summary>
        public void WriteArray<T>(T[] value) => Serializers.WriteList(this, value, typeof(T));
        public void WriteList<T>(List<T> value) => Serializers.WriteList(this, value, typeof(T));

        /// <summary>The object's id, -1 for null; a prefab that is not spawned goes as -2 and its prefab id.</summary>
        public void WriteNetworkObject(NetworkObject value)
        {
            bool prefab = value != null && !value.IsSpawned && value.PrefabId >= 0;
            Bin.Write(value == null ? -1 : prefab ? -2 : value.ObjectId);
            if (prefab) Bin.Write(value.PrefabId);
        }

        /// <summary>The object's id (-1 for null) and the behaviour's index on it.</summary>
        public void WriteNetworkBehaviour(NetworkBehaviour value)
        {
            NetworkObject nob = value == null ? null : value.NetworkObject;
            WriteNetworkObject(nob);
            if (nob == null) return;
            if (!nob.IsSpawned) nob.Initialize();
            Bin.Write(value.ComponentIndex);
        }

        /// <summary>Through the writer registered with <see cref="GenericWriter{T}"/>, else the built-in one for the type.</summary>
        public void Write<T>(T value) => WriteObject(value, typeof(T));
        public void WriteObject(object value, Type type) => Serializers.Get(type).Write(this, value);
    }
}
