// Stand-in for FishNet: the attributes the game marks its network methods and sync types with.
// The stand-in's code generator (FishNet.CodeGenerating.Weaver) reads them when it rewrites the game assembly.
using System;

namespace FishNet.Object
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
        public bool RunLocally;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ObserversRpcAttribute : Attribute
    {
        public bool ExcludeOwner;
        public bool ExcludeServer;
        public bool RunLocally;
        public bool BufferLast;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TargetRpcAttribute : Attribute
    {
        public bool RunLocally;
        public bool ExcludeServer;
    }

    /// <summary>The method returns at once (with its default) unless the server is running.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerAttribute : Attribute { }

    /// <summary>The method returns at once (with its default) unless the client is running.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ClientAttribute : Attribute { }
}

namespace FishNet.CodeGenerating
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class AllowMutableSyncTypeAttribute : Attribute { }
}
