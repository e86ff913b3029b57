// Stand-in for FishNet: what the code generator's rewritten RPC methods call. The body of an RPC lives in its
// RpcLogic___ method; a call sends its arguments as bytes and the body runs on the peers the attribute names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Serializing;
using FishNet.Transporting;

namespace FishNet.Object
{
    internal enum RpcKind { Server, Observers, Target }

    internal sealed class Rpc
    {
        static readonly Dictionary<(Type, string), Rpc> Cache = new Dictionary<(Type, string), Rpc>();
        internal RpcKind Kind;
        internal MethodInfo Logic;
        internal ServerRpcAttribute Server;
        internal ObserversRpcAttribute Observers;
        internal TargetRpcAttribute Target;
        ParameterInfo[] _parameters;
        bool _callerParameter;

        internal static Rpc Find(NetworkBehaviour nb, string key)
        {
            if (Cache.TryGetValue((nb.GetType(), key), out Rpc rpc)) return rpc;
            string[] parts = key.Split(new[] { "::" }, StringSplitOptions.None);
            Type type = nb.GetType();
            while (type != null && type.FullName != parts[0]) type = type.BaseType;
            MethodInfo logic = type?.GetMethod(parts[1], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                ?? throw new MissingMethodException(key);
            rpc = new Rpc
            {
                Logic = logic,
                Server = logic.GetCustomAttribute<ServerRpcAttribute>(),
                Observers = logic.GetCustomAttribute<ObserversRpcAttribute>(),
                Target = logic.GetCustomAttribute<TargetRpcAttribute>(),
                _parameters = logic.GetParameters(),
            };
            rpc.Kind = rpc.Server != null ? RpcKind.Server : rpc.Target != null ? RpcKind.Target : RpcKind.Observers;
            rpc._callerParameter = rpc.Kind == RpcKind.Server && rpc._parameters.Length > 0
                && rpc._parameters[^1].ParameterType == typeof(NetworkConnection);
            return Cache[(nb.GetType(), key)] = rpc;
        }

        bool RunLocally => Server?.RunLocally ?? Observers?.RunLocally ?? Target.RunLocally;

        internal void Call(NetworkBehaviour nb, string key, object[] args)
        {
            bool server = Kind == RpcKind.Server;
            bool ready = server ? nb.IsClientInitialized : nb.IsServerInitialized;
            if (!ready)
            {
                nb.NetworkManager.LogWarning($"Cannot complete action because {(server ? "client" : "server")} is not active. This may also occur if the object is not yet initialized, has deinitialized, or if it does not contain a NetworkObject component.");
                return;
            }
            if (server && Server.RequireOwnership && !nb.IsOwner)
            {
                nb.NetworkManager.LogWarning($"Cannot complete action because you are not the owner of this object. .");
                return;
            }
            var w = new Writer();
            int count = _callerParameter ? args.Length - 1 : args.Length;
            for (int i = Kind == RpcKind.Target ? 1 : 0; i < count; i++) w.WriteObject(args[i], _parameters[i].ParameterType);
            Net.SendRpc(nb, key, w.ToArray(), this, Kind == RpcKind.Target ? (NetworkConnection)args[0] : null);
            if (RunLocally) Invoke(nb, args);
        }

        internal void Invoke(NetworkBehaviour nb, Reader r, NetworkConnection caller)
        {
            var args = new object[_parameters.Length];
            int count = _callerParameter ? args.Length - 1 : args.Length;
            if (Kind == RpcKind.Target) args[0] = nb.LocalConnection;
            for (int i = Kind == RpcKind.Target ? 1 : 0; i < count; i++) args[i] = r.ReadObject(_parameters[i].ParameterType);
            if (_callerParameter) args[^1] = caller;
            Invoke(nb, args);
        }

        void Invoke(NetworkBehaviour nb, object[] args)
        {
            try
            {
                // An exception thrown by the body is only logged here, and a RunLocally caller
                // carries on. In FishNet the rewritten method calls the body directly, so the
                // exception reaches the caller.
                Logic.Invoke(nb, args);
            }
            catch (TargetInvocationException e)
            {
                UnityEngine.Debug.LogException(e.InnerException);
            }
        }
    }
}
