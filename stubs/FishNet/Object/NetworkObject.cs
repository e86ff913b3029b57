// Stand-in for FishNet: NetworkObject, the identity, owner, parent and behaviours of a networked object.
using System;
using System.Linq;
using FishNet.Connection;
using FishNet.Transporting;
using UnityEngine;

namespace FishNet.Object
{
    public sealed class NetworkObject : MonoBehaviour
    {
        /// <summary>Index in the NetworkManager's spawnable prefabs; copied with the prefab.</summary>
        public int PrefabId = -1;
        [NonSerialized] internal int objectId = -1, sceneId = -1;
        [NonSerialized] internal bool serverInitialized, clientInitialized;
        [NonSerialized] internal NetworkBehaviour[] behaviours = Array.Empty<NetworkBehaviour>();
        [NonSerialized] internal NetworkBehaviour parentBehaviour;
        [NonSerialized] NetworkConnection _owner = NetworkConnection.Invalid;

        public int ObjectId => objectId;
        public NetworkBehaviour[] NetworkBehaviours => behaviours;
        public NetworkConnection Owner => _owner;
        public int OwnerId => _owner.ClientId;
        public bool IsSpawned => objectId >= 0;
        public bool IsOwner => Net.ClientStarted && _owner.IsValid() && _owner.ClientId == Net.LocalClientId;
        public bool IsServerInitialized => serverInitialized;
        public bool IsClientInitialized => clientInitialized;

        /// <summary>The spawned object with that id on this peer, or null.</summary>
        internal static NetworkObject FindSpawned(int objectId) => Net.Spawned.TryGetValue(objectId, out NetworkObject nob) ? nob : null;

        internal void Initialize()
        {
            behaviours = GetComponentsInChildren<NetworkBehaviour>(true).Where(b => b.GetComponentInParent<NetworkObject>(true) == this).ToArray();
            for (int i = 0; i < behaviours.Length; i++)
            {
                behaviours[i].networkObject = this;
                behaviours[i].InitializeSyncTypes((byte)i);
            }
        }

        internal void SetOwnerQuiet(NetworkConnection owner)
        {
            _owner.objects.Remove(this);
            _owner = owner ?? NetworkConnection.Invalid;
            if (_owner.IsValid()) _owner.objects.Add(this);
        }

        internal void StartCallbacks(bool asServer)
        {
            foreach (NetworkBehaviour nb in behaviours.ToArray())
            {
                if (!asServer || !Net.ClientStarted) nb.OnStartNetwork();
                if (asServer) nb.OnStartServer();
                else nb.OnStartClient();
            }
            foreach (NetworkBehaviour nb in behaviours.ToArray())
                if (asServer) nb.OnOwnershipServer(NetworkConnection.Invalid);
                else nb.OnOwnershipClient(NetworkConnection.Invalid);
        }

        internal void StopCallbacks(bool asServer)
        {
            foreach (NetworkBehaviour nb in behaviours.ToArray())
            {
                if (!nb) continue;
                if (asServer) nb.OnStopServer();
                else nb.OnStopClient();
                // On a host whose server and client sides both stop, this runs once for each side,
                // so twice in all. FishNet calls OnStopNetwork only once on a host.
                nb.OnStopNetwork();
            }
        }

        /// <summary>Parents this object under a behaviour's transform on every peer (sent with the spawn).</summary>
        public void SetParent(NetworkBehaviour parent)
        {
            parentBehaviour = parent;
            transform.SetParent(parent ? parent.transform : null);
        }
        /// <summary>
        /// This stub parents under the parent's first NetworkBehaviour, using that behaviour's
        /// transform, which may sit below the object's own. If the parent has no NetworkBehaviour,
        /// the result is null and this object is unparented. FishNet parents under the
        /// NetworkObject itself.
        /// </summary>
        public void SetParent(NetworkObject parent) => SetParent(parent ? parent.behaviours.FirstOrDefault() : null);
        public void UnsetParent() => SetParent((NetworkBehaviour)null);

        public void GiveOwnership(NetworkConnection newOwner) => Net.GiveOwnership(this, newOwner);
        public void RemoveOwnership() => Net.GiveOwnership(this, NetworkConnection.Invalid);
        public void Despawn(DespawnType despawnType = DespawnType.Destroy) => Net.Despawn(this, despawnType, true);

        void OnDestroy()
        {
            if (objectId < 0) return;
            if (serverInitialized) Net.Despawn(this, DespawnType.Destroy, false);
            else if (clientInitialized)
            {
                StopCallbacks(false);
                Net.Spawned.Remove(objectId);
            }
        }
    }
}
