// Stand-in for FishNet (FishNet.Serializing): the writer and reader of each type, registered or built in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using FishNet.Connection;
using FishNet.Object;
using UnityEngine;

namespace FishNet.Serializing
{
    /// <summary>
    /// Keeps one writer and reader per type in a shared table under a lock: primitives, strings and
    /// network references have fixed entries, any other type gets its pair from Build on first
    /// lookup, and GenericWriter or GenericReader replaces only the half it is given.
    /// </summary>
    public static class GenericWriter<T>
    {
        public static void SetWrite(Action<Writer, T> write) => Serializers.Set(typeof(T), (w, o) => write(w, (T)o), null);
    }

    public static class GenericReader<T>
    {
        public static void SetRead(Func<Reader, T> read) => Serializers.Set(typeof(T), null, r => read(r));
    }

    /// <summary>
    /// One writer and reader per type: a registered one, else a built-in one (primitives, strings, enums as their
    /// underlying type, arrays, lists, object, behaviour, connection and GameObject references), else the type's
    /// public instance fields in declaration order, after a null flag for classes (vectors, quaternions, colours...).
    /// </summary>
    internal static class Serializers
    {
        internal sealed class Entry
        {
            public Action<Writer, object> Write;
            public Func<Reader, object> Read;
        }

        static Entry E<T>(Action<Writer, T> write, Func<Reader, T> read) => new Entry { Write = (w, o) => write(w, (T)o), Read = r => read(r) };

        static readonly Dictionary<Type, Entry> Entries = new Dictionary<Type, Entry>
        {
            [typeof(bool)] = E<bool>((w, v) => w.Bin.Write(v), r => r.Bin.ReadBoolean()),
            [typeof(byte)] = E<byte>((w, v) => w.Bin.Write(v), r => r.Bin.ReadByte()),
            [typeof(sbyte)] = E<sbyte>((w, v) => w.Bin.Write(v), r => r.Bin.ReadSByte()),
            [typeof(short)] = E<short>((w, v) => w.Bin.Write(v), r => r.Bin.ReadInt16()),
            [typeof(ushort)] = E<ushort>((w, v) => w.Bin.Write(v), r => r.Bin.ReadUInt16()),
            [typeof(int)] = E<int>((w, v) => w.Bin.Write(v), r => r.Bin.ReadInt32()),
            [typeof(uint)] = E<uint>((w, v) => w.Bin.Write(v), r => r.Bin.ReadUInt32()),
            [typeof(long)] = E<long>((w, v) => w.Bin.Write(v), r => r.Bin.ReadInt64()),
            [typeof(ulong)] = E<ulong>((w, v) => w.Bin.Write(v), r => r.Bin.ReadUInt64()),
            [typeof(float)] = E<float>((w, v) => w.Bin.Write(v), r => r.Bin.ReadSingle()),
            [typeof(double)] = E<double>((w, v) => w.Bin.Write(v), r => r.Bin.ReadDouble()),
            [typeof(char)] = E<char>((w, v) => w.Bin.Write((ushort)v), r => (char)r.Bin.ReadUInt16()),
            [typeof(string)] = E<string>((w, v) => w.WriteString(v), r => r.ReadStringAllocated()),
            [typeof(NetworkObject)] = E<NetworkObject>((w, v) => w.WriteNetworkObject(v), r => r.ReadNetworkObject()),
            [typeof(NetworkConnection)] = E<NetworkConnection>((w, v) => w.Bin.Write(v == null ? -1 : v.ClientId), r => NetworkConnection.Get(r.Bin.ReadInt32())),
            [typeof(GameObject)] = E<GameObject>((w, v) => w.WriteNetworkObject(v == null ? null : v.GetComponent<NetworkObject>()), r =>
            {
                NetworkObject nob = r.ReadNetworkObject();
                return nob == null ? null : nob.gameObject;
            }),
        };

        internal static Entry Get(Type type)
        {
            lock (Entries)
            {
                if (!Entries.TryGetValue(type, out Entry e))
                {
                    Entries[type] = e = new Entry();
                    (e.Write, e.Read) = Build(type);
                }
                return e;
            }
        }

        internal static void Set(Type type, Action<Writer, object> write, Func<Reader, object> read)
        {
            lock (Entries)
            {
                Entry e = Get(type);
                if (write != null) e.Write = write;
                if (read != null) e.Read = read;
            }
        }

        /// <summary>
        /// Here the pair for enums, arrays, lists, behaviours and plain types is built by
        /// reflection when the type is first looked up; FishNet instead generates serializers for
        /// such types by code generation when the assembly is compiled.
        /// </summary>
        static (Action<Writer, object>, Func<Reader, object>) Build(Type t)
        {
            if (t.IsEnum)
            {
                Type u = Enum.GetUnderlyingType(t);
                return ((w, o) => w.WriteObject(Convert.ChangeType(o, u), u), r => Enum.ToObject(t, r.ReadObject(u)));
            }
            if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type item = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                return ((w, o) => WriteList(w, (IList)o, item), r => ReadList(r, t, item));
            }
            if (typeof(NetworkBehaviour).IsAssignableFrom(t))
                return ((w, o) => w.WriteNetworkBehaviour((NetworkBehaviour)o), r => r.ReadNetworkBehaviour());

            FieldInfo[] fields = t.GetFields(BindingFlags.Public | BindingFlags.Instance);
            bool nullable = !t.IsValueType;
            return ((w, o) =>
            {
                if (nullable)
                {
                    w.Bin.Write(o == null);
                    if (o == null) return;
                }
                foreach (FieldInfo f in fields) w.WriteObject(f.GetValue(o), f.FieldType);
            }, r =>
            {
                if (nullable && r.Bin.ReadBoolean()) return null;
                object o = Activator.CreateInstance(t, true);
                foreach (FieldInfo f in fields) f.SetValue(o, r.ReadObject(f.FieldType));
                return o;
            });
        }

        internal static void WriteList(Writer w, IList list, Type item)
        {
            w.Bin.Write(list == null ? -1 : list.Count);
            if (list is byte[] bytes) w.Bin.Write(bytes);
            else if (list != null)
                foreach (object o in list) w.WriteObject(o, item);
        }

        internal static IList ReadList(Reader r, Type type, Type item)
        {
            int count = r.Bin.ReadInt32();
            if (count < 0) return null;
            if (type == typeof(byte[])) return r.Bin.ReadBytes(count);
            IList list = type.IsArray ? Array.CreateInstance(item, count) : (IList)Activator.CreateInstance(type);
            for (int i = 0; i < count; i++)
            {
                object o = r.ReadObject(item);
                if (type.IsArray) list[i] = o;
                else list.Add(o);
            }
            return list;
        }
    }
}
