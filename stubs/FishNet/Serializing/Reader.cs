// Stand-in for FishNet (FishNet.Serializing): Reader, which reads back what a Writer wrote.
using System;
using System.Collections.Generic;
using System.IO;
using FishNet.Object;

namespace FishNet.Serializing
{
    public class Reader
    {
        internal readonly BinaryReader Bin;

        public Reader(byte[] bytes) => Bin = new BinaryReader(new MemoryStream(bytes));

        public bool ReadBoolean() => Bin.ReadBoolean();
        public byte ReadUInt8Unpacked() => Bin.ReadByte();
        public int ReadInt32() => Bin.ReadInt32();
        public uint ReadUInt32() => Bin.ReadUInt32();
        public float ReadSingle() => Bin.ReadSingle();
        public double ReadDouble() => Bin.ReadDouble();
        public string ReadStringAllocated() => Bin.ReadBoolean() ? Bin.ReadString() : null;

        public T[] ReadArrayAllocated<T>() => (T[])Serializers.ReadList(this, typeof(T[]), typeof(T));
        public List<T> ReadList<T>() => (List<T>)Serializers.ReadList(this, typeof(List<T>), typeof(T));

        /// <summary>The spawned object with the written id on this peer; null for -1 or an object not spawned here.</summary>
        public NetworkObject ReadNetworkObject()
        {
            int id = Bin.ReadInt32();
            return id == -2 ? FishNet.InstanceFinder.NetworkManager.SpawnablePrefabs[Bin.ReadInt32()] : id < 0 ? null : NetworkObject.FindSpawned(id);
        }

        public NetworkBehaviour ReadNetworkBehaviour()
        {
            NetworkObject nob = ReadNetworkObject();
            if (nob == null) return null;
            byte index = Bin.ReadByte();
            if (!nob.IsSpawned) nob.Initialize();
            return nob.NetworkBehaviours[index];
        }

        public T Read<T>() => (T)ReadObject(typeof(T));
        public object ReadObject(Type type) => Serializers.Get(type).Read(this);
    }
}
