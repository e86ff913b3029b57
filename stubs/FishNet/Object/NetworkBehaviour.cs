// Stand-in for FishNet: NetworkBehaviour, the base of the game's networked components.
using System;
using System.Collections.Generic;
using System.Reflection;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using FishNet.Managing.Timing;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using UnityEngine;

namespace FishNet.Object
{
    public enum DespawnType : byte { Destroy, Pool }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        [NonSerialized] internal NetworkObject networkObject;
        [NonSerialized] internal byte componentIndex;
        [NonSerialized] internal readonly List<SyncBase> syncTypes = new List<SyncBase>();

        public virtual void Awake() { }

        public NetworkObject NetworkObject => networkObject ? networkObject : networkObject = GetComponentInParent<NetworkObject>(true);
        public byte ComponentIndex => componentIndex;
        public NetworkObject GetNetworkObject() => NetworkObject;
        public NetworkManager NetworkManager => InstanceFinder.NetworkManager;
        public TimeManager TimeManager => NetworkManager.TimeManager;
        public ServerManager ServerManager => NetworkManager.ServerManager;
        public ClientManager ClientManager => NetworkManager.ClientManager;
        public Managing.Scened.SceneManager SceneManager => NetworkManager.SceneManager;
        public RollbackManager RollbackManager => NetworkManager.RollbackManager;

        public bool IsServerInitialized => NetworkObject && NetworkObject.serverInitialized;
        public bool IsClientInitialized => NetworkObject && NetworkObject.clientInitialized;
        public bool IsServerStarted => Net.ServerStarted;
        public bool IsClientStarted => Net.ClientStarted;
        public bool IsSpawned => NetworkObject && NetworkObject.IsSpawned;
        public bool IsOwner => NetworkObject && NetworkObject.IsOwner;
        public NetworkConnection Owner => NetworkObject ? NetworkObject.Owner : NetworkConnection.Invalid;
        public int OwnerId => Owner.ClientId;
        public NetworkConnection LocalConnection => NetworkManager.ClientManager.Connection;

        public virtual void OnStartNetwork() { }
        public virtual void OnStopNetwork() { }
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnOwnershipServer(NetworkConnection prevOwner) { }
        public virtual void OnOwnershipClient(NetworkConnection prevOwner) { }

        public void Spawn(GameObject go, NetworkConnection ownerConnection = null) => Spawn(go.GetComponent<NetworkObject>(), ownerConnection);
        public void Spawn(NetworkObject nob, NetworkConnection ownerConnection = null) => ServerManager.Spawn(nob, ownerConnection);
        public void Despawn(DespawnType despawnType = DespawnType.Destroy) => ServerManager.Despawn(NetworkObject, despawnType);
        public void Despawn(GameObject go, DespawnType despawnType = DespawnType.Destroy) => ServerManager.Despawn(go, despawnType);
        public void Despawn(NetworkObject nob, DespawnType despawnType = DespawnType.Destroy) => ServerManager.Despawn(nob, despawnType);

        /// <summary>Finds this behaviour's sync types (fields of SyncVar, SyncDictionary, SyncTimer...) in declaration order, as both peers see them.</summary>
        internal void InitializeSyncTypes(byte index)
        {
            componentIndex = index;
            syncTypes.Clear();
            var chain = new List<Type>();
            for (Type t = GetType(); t != typeof(NetworkBehaviour); t = t.BaseType) chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(SyncBase).IsAssignableFrom(f.FieldType) && f.GetValue(this) is SyncBase sync)
                    {
                        sync.Bind(this, syncTypes.Count);
                        syncTypes.Add(sync);
                    }
        }

        /// <summary>Called by the code generator's rewritten RPC methods: sends the call and runs its body where the attribute says.</summary>
        public static void SendRpc___(NetworkBehaviour self, string key, object[] args) => Rpc.Find(self, key).Call(self, key, args);

        /// <summary>Called first by a rewritten [Server] method: false (return at once) unless the server runs.</summary>
        public static bool ServerCheck___(NetworkBehaviour self)
        {
            if (self == null ? Net.ServerStarted : self.IsServerInitialized) return true;
            NetworkManagerExtensions.LogWarning("Cannot complete action because server is not active. This may also occur if the object is not yet initialized, has deinitialized, or if it does not contain a NetworkObject component.");
            return false;
        }

        /// <summary>Called first by a rewritten [Client] method: false (return at once) unless the client runs.</summary>
        public static bool ClientCheck___(NetworkBehaviour self)
        {
            if (self == null ? Net.ClientStarted : self.IsClientInitialized) return true;
            NetworkManagerExtensions.LogWarning("Cannot complete action because client is not active. This may also occur if the object is not yet initialized, has deinitialized, or if it does not contain a NetworkObject component.");
            return false;
        }
    }
}
