using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Builds objects as the host's scene code does: components added, serialized references set, frames run.</summary>
    public static class Scene
    {
        public static T Add<T>(string name = null) where T : Component => new GameObject(name ?? typeof(T).Name).AddComponent<T>();

        static FieldInfo Field(object target, string name)
        {
            for (System.Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new System.MissingFieldException(target.GetType().Name, name);
        }

        public static void Set(object target, string field, object value) => Field(target, field).SetValue(target, value);
        public static T Get<T>(object target, string field) => (T)Field(target, field).GetValue(target);

        public static void Frames(int count = 1)
        {
            for (int i = 0; i < count; i++) EngineLoop.Step();
        }
    }
}
