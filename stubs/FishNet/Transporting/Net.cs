// Stand-in for FishNet: the network runtime of one peer (a room server or a client). Messages are bytes written with
// the stand-in's Writer and sent through the host's in-memory queues; the host delivers them at frame boundaries.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Serializing;
using UnityEngine;
using UnitySceneManager = UnityEngine.SceneManagement.SceneManager;

namespace FishNet.Transporting
{
    /// <summary>
    /// Runs one peer's networking as byte messages whose first byte is a Msg kind, sent through the
    /// delegates given to Attach and fed back in through Receive. When ServerStarted is set,
    /// messages go to ServerReceive. It gives out client ids on Connect and sends a client that
    /// reports Loaded every spawned object, each first object, each buffered RPC and then
    /// SpawnsDone. It also relays an owner's transform to the other ready clients. Otherwise
    /// ClientReceive applies the messages, while Spawned, Connections and Ready are shared by both
    /// sides. Client spawns wait in Starting and get their start callbacks from Delivered, which
    /// Receive runs before any message that is not a spawn.
    /// </summary>
    internal enum Msg : byte { Connect, Welcome, Disconnect, Loaded, Spawn, Despawn, Rpc, Sync, Broadcast, Transform, FirstObject, SpawnsDone, Ownership }

    internal static class Net
    {
        internal static string PeerName = "";
        internal static bool IsServerPeer;
        static Action<int, byte[]> _send;
        static Func<string, int> _findServer;
        internal static Action<string, int> OnClientCount;
        internal static string Address = "";
        static int _serverPeer = -1, _nextObjectId = 1, _nextClientId;
        internal static bool ServerStarted, ClientStarted;
        internal static int LocalClientId = -1;
        internal static int TickOffset;
        internal static readonly Dictionary<int, int> ClientPeers = new Dictionary<int, int>();
        internal static readonly Dictionary<int, NetworkObject> Spawned = new Dictionary<int, NetworkObject>();
        internal static readonly Dictionary<int, NetworkConnection> Connections = new Dictionary<int, NetworkConnection>();
        internal static readonly HashSet<int> Ready = new HashSet<int>();
        static readonly List<NetworkObject> PendingScene = new List<NetworkObject>();
        /// <summary>Objects spawned by a run of spawn messages: as FishNet starts a packet's objects once all of them exist, they start when the run ends.</summary>
        static readonly List<(NetworkObject nob, List<Object.Synchronizing.SyncBase> changed)> Starting = new List<(NetworkObject, List<Object.Synchronizing.SyncBase>)>();
        static readonly Dictionary<(int, string), byte[]> Buffered = new Dictionary<(int, string), byte[]>();
        static readonly Dictionary<NetworkObject, (Vector3, Quaternion)> SentTransforms = new Dictionary<NetworkObject, (Vector3, Quaternion)>();

        /// <summary>Called by the host's loader when the peer starts, with plain .NET delegates into the shared queues.</summary>
        internal static void Attach(string name, bool server, string address, Action<int, byte[]> send, Func<string, int> findServer,
            Action<string, int> clientCount, Action<string> log)
        {
            PeerName = name;
            Address = address;
            OnClientCount = clientCount;
            IsServerPeer = server;
            _send = send;
            _findServer = findServer;
            UnityEngine.Debug.Output = (type, text) => log(type == LogType.Log ? text : $"[{type}] {text}");
            UnitySceneManager.sceneLoaded += (scene, mode) => SceneLoaded(scene);
        }

        /// <summary>
        /// The tick here is the frame count plus the offset set from the server's Welcome, so it
        /// advances once per frame, unlike FishNet, whose TimeManager advances ticks at its
        /// configured tick rate.
        /// </summary>
        internal static uint Tick => (uint)(Time.frameCount + TickOffset);
        static NetworkManager Manager => InstanceFinder.NetworkManager;

        static Writer Begin(Msg kind)
        {
            var w = new Writer();
            w.WriteUInt8Unpacked((byte)kind);
            return w;
        }

        static void SendToServer(Writer w)
        {
            if (_serverPeer >= 0) _send(_serverPeer, w.ToArray());
        }

        static void SendToClient(int clientId, byte[] data)
        {
            if (ClientPeers.TryGetValue(clientId, out int peer)) _send(peer, data);
        }

        /// <summary>
        /// Sends to every client that has loaded the scene, which this stub uses for spawns,
        /// despawns, syncs, observer RPCs and relayed transforms; FishNet instead sends object
        /// messages only to the object's observers, chosen by its observer conditions.
        /// </summary>
        static void SendToReady(byte[] data, int except = -1)
        {
            foreach (int id in Ready.ToArray())
                if (id != except) SendToClient(id, data);
        }

        internal static NetworkConnection Connection(int clientId)
        {
            if (clientId < 0) return NetworkConnection.Invalid;
            if (!Connections.TryGetValue(clientId, out NetworkConnection c)) Connections[clientId] = c = new NetworkConnection(clientId);
            return c;
        }

        // ---- server ----

        internal static void StartServer()
        {
            if (ServerStarted) return;
            ServerStarted = true;
            Manager.ServerManager.RaiseServerState(LocalConnectionState.Started);
            SpawnSceneObjects();
        }

        static void SceneLoaded(UnityEngine.SceneManagement.Scene scene)
        {
            PendingScene.Clear();
            PendingScene.AddRange(SceneObjects());
            if (ServerStarted) SpawnSceneObjects();
            else if (ClientStarted)
            {
                SendToServer(Begin(Msg.Loaded));
                Manager.SceneManager.loadedLocally = true;
            }
        }

        static IEnumerable<NetworkObject> SceneObjects()
            => UnityEngine.Object.FindObjectsOfType<NetworkObject>(true).Where(n => n.gameObject.scene.IsValid() && n.gameObject.scene.name == UnitySceneManager.GetActiveScene().name);

        static void SpawnSceneObjects()
        {
            for (int i = 0; i < PendingScene.Count; i++)
            {
                NetworkObject nob = PendingScene[i];
                if (!nob || nob.objectId >= 0) continue;
                // The scene id here is the object's position in PendingScene, and ClientSpawn
                // looks it up by that index, so server and client must find their scene objects in
                // the same order; FishNet instead gives each scene object a scene id stored with
                // the scene.
                nob.sceneId = i;
                Spawn(nob, NetworkConnection.Invalid);
            }
        }

        internal static void Spawn(NetworkObject nob, NetworkConnection owner)
        {
            if (!ServerStarted)
            {
                NetworkManagerExtensions.LogWarning($"Cannot spawn {nob.name} because the server is not active.");
                return;
            }
            if (nob.objectId >= 0) return;
            nob.objectId = _nextObjectId++;
            Spawned[nob.objectId] = nob;
            nob.Initialize();
            nob.SetOwnerQuiet(owner ?? NetworkConnection.Invalid);
            nob.serverInitialized = true;
            nob.StartCallbacks(true);
            byte[] spawn = SpawnMessage(nob);
            SendToReady(spawn);
        }

        static byte[] SpawnMessage(NetworkObject nob)
        {
            Writer w = Begin(Msg.Spawn);
            w.WriteInt32(nob.objectId);
            w.WriteInt32(nob.sceneId);
            w.WriteInt32(nob.sceneId >= 0 ? -1 : Manager.PrefabIdOf(nob));
            w.WriteInt32(nob.Owner.ClientId);
            NetworkBehaviour parent = nob.parentBehaviour;
            w.WriteInt32(parent ? parent.NetworkObject.objectId : -1);
            w.WriteUInt8Unpacked(parent ? parent.ComponentIndex : (byte)0);
            Transform t = nob.transform;
            w.Write(t.localPosition);
            w.Write(t.localRotation);
            w.Write(t.localScale);
            w.WriteBoolean(nob.gameObject.activeSelf);
            foreach (NetworkBehaviour nb in nob.behaviours)
                foreach (var sync in nb.syncTypes) sync.WriteFull(w);
            return w.ToArray();
        }

        internal static void Despawn(NetworkObject nob, DespawnType type, bool destroy)
        {
            if (!ServerStarted || nob.objectId < 0 || !nob.serverInitialized) return;
            Writer w = Begin(Msg.Despawn);
            w.WriteInt32(nob.objectId);
            SendToReady(w.ToArray());
            foreach (var key in Buffered.Keys.Where(k => k.Item1 == nob.objectId).ToArray()) Buffered.Remove(key);
            Forget(nob, true);
            if (!destroy) return;
            if (type == DespawnType.Pool) nob.gameObject.SetActive(false);
            else UnityEngine.Object.Destroy(nob.gameObject);
        }

        static void Forget(NetworkObject nob, bool asServer)
        {
            nob.StopCallbacks(asServer);
            Spawned.Remove(nob.objectId);
            nob.Owner.objects.Remove(nob);
            SentTransforms.Remove(nob);
            nob.objectId = -1;
            nob.serverInitialized = nob.clientInitialized = false;
        }

        internal static void SetFirstObject(NetworkConnection conn, NetworkObject nob)
        {
            conn.firstObject = nob;
            if (!ServerStarted) return;
            Writer w = Begin(Msg.FirstObject);
            w.WriteInt32(conn.ClientId);
            w.WriteInt32(nob ? nob.objectId : -1);
            SendToReady(w.ToArray());
        }

        internal static void GiveOwnership(NetworkObject nob, NetworkConnection owner)
        {
            nob.SetOwnerQuiet(owner);
            foreach (NetworkBehaviour nb in nob.behaviours) nb.OnOwnershipServer(owner);
            Writer w = Begin(Msg.Ownership);
            w.WriteInt32(nob.objectId);
            w.WriteInt32(owner.ClientId);
            SendToReady(w.ToArray());
        }

        // ---- client ----

        internal static bool Connect()
        {
            _serverPeer = _findServer(Address);
            if (_serverPeer < 0)
            {
                UnityEngine.Debug.LogWarning($"No server listens at '{Address}'.");
                return false;
            }
            SendToServer(Begin(Msg.Connect));
            return true;
        }

        internal static void Disconnect()
        {
            if (_serverPeer < 0) return;
            SendToServer(Begin(Msg.Disconnect));
            _serverPeer = -1;
            ClientStopped();
        }

        static void ClientStopped()
        {
            foreach (NetworkObject nob in Spawned.Values.ToArray()) Forget(nob, false);
            ClientStarted = false;
            LocalClientId = -1;
            Connections.Clear();
            Manager.SceneManager.loadedLocally = false;
            Manager.ClientManager.RaiseClientState(LocalConnectionState.Stopped);
        }

        /// <summary>At the end of a frame: the owner's moved transforms go to the server.</summary>
        internal static void AfterFrame()
        {
            if (!ClientStarted) return;
            // Every owned root object whose position or rotation changed since the last send goes
            // to the server, whatever components it has; in FishNet a transform is synchronised
            // only by a NetworkTransform component on the object.
            foreach (NetworkObject nob in Spawned.Values.ToArray())
            {
                if (!nob || !nob.IsOwner || nob.parentBehaviour) continue;
                Transform t = nob.transform;
                var now = (t.position, t.rotation);
                if (SentTransforms.TryGetValue(nob, out var sent) && sent.Item1 == now.position && sent.Item2 == now.rotation) continue;
                SentTransforms[nob] = now;
                Writer w = Begin(Msg.Transform);
                w.WriteInt32(nob.objectId);
                w.Write(now.position);
                w.Write(now.rotation);
                SendToServer(w);
            }
        }

        // ---- RPCs and broadcasts ----

        internal static void SendRpc(NetworkBehaviour nb, string key, byte[] args, Rpc rpc, NetworkConnection target)
        {
            Writer w = Begin(Msg.Rpc);
            w.WriteInt32(nb.NetworkObject.objectId);
            w.WriteUInt8Unpacked(nb.ComponentIndex);
            w.WriteString(key);
            w.WriteArray(args);
            byte[] data = w.ToArray();
            switch (rpc.Kind)
            {
                case RpcKind.Server:
                    SendToServer(w);
                    break;
                case RpcKind.Target:
                    if (target != null && Ready.Contains(target.ClientId)) SendToClient(target.ClientId, data);
                    break;
                default:
                    if (rpc.Observers.BufferLast) Buffered[(nb.NetworkObject.objectId, key)] = data;
                    SendToReady(data, rpc.Observers.ExcludeOwner ? nb.Owner.ClientId : -1);
                    break;
            }
        }

        internal static void SendSync(NetworkBehaviour nb, int index, byte[] change)
        {
            Writer w = Begin(Msg.Sync);
            w.WriteInt32(nb.NetworkObject.objectId);
            w.WriteUInt8Unpacked(nb.ComponentIndex);
            w.WriteInt32(index);
            w.WriteArray(change);
            SendToReady(w.ToArray());
        }

        internal static void Broadcast(object message, Type type, int toClient, bool toServer)
        {
            Writer w = Begin(Msg.Broadcast);
            w.WriteString(type.FullName);
            w.WriteObject(message, type);
            if (toServer) SendToServer(w);
            else if (toClient >= 0) SendToClient(toClient, w.ToArray());
            else SendToReady(w.ToArray());
        }

        // ---- receiving ----

        /// <summary>Called by the host for each message delivered to this peer, before its frame.</summary>
        internal static void Receive(int fromPeer, byte[] data)
        {
            var r = new Reader(data);
            var kind = (Msg)r.ReadUInt8Unpacked();
            try
            {
                if (ServerStarted) ServerReceive(fromPeer, kind, r);
                else
                {
                    if (kind != Msg.Spawn) Delivered();
                    ClientReceive(kind, r);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        static void ServerReceive(int fromPeer, Msg kind, Reader r)
        {
            int clientId = ClientPeers.FirstOrDefault(p => p.Value == fromPeer).Key;
            if (kind == Msg.Connect)
            {
                clientId = _nextClientId++;
                ClientPeers[clientId] = fromPeer;
                NetworkConnection conn = Connection(clientId);
                Writer w = Begin(Msg.Welcome);
                w.WriteInt32(clientId);
                w.WriteInt32((int)Tick);
                _send(fromPeer, w.ToArray());
                OnClientCount?.Invoke(Address, ClientPeers.Count);
                Manager.ServerManager.RaiseRemoteState(conn, RemoteConnectionState.Started);
                return;
            }
            if (!ClientPeers.ContainsKey(clientId)) return;
            NetworkConnection caller = Connection(clientId);
            switch (kind)
            {
                case Msg.Disconnect:
                    foreach (NetworkObject nob in Spawned.Values.Where(n => n.Owner == caller).ToArray()) Despawn(nob, DespawnType.Destroy, true);
                    Ready.Remove(clientId);
                    ClientPeers.Remove(clientId);
                    OnClientCount?.Invoke(Address, ClientPeers.Count);
                    Manager.ServerManager.RaiseRemoteState(caller, RemoteConnectionState.Stopped);
                    caller.active = false;
                    Connections.Remove(clientId);
                    break;
                case Msg.Loaded:
                    Ready.Add(clientId);
                    foreach (NetworkObject nob in Spawned.Values.OrderBy(n => n.objectId).ToArray()) SendToClient(clientId, SpawnMessage(nob));
                    foreach (NetworkConnection c in Connections.Values.Where(c => c.firstObject).ToArray())
                    {
                        Writer fo = Begin(Msg.FirstObject);
                        fo.WriteInt32(c.ClientId);
                        fo.WriteInt32(c.firstObject.objectId);
                        SendToClient(clientId, fo.ToArray());
                    }
                    foreach (byte[] rpc in Buffered.Values.ToArray()) SendToClient(clientId, rpc);
                    Manager.SceneManager.RaiseLoaded(caller, true);
                    SendToClient(clientId, Begin(Msg.SpawnsDone).ToArray());
                    break;
                case Msg.Rpc:
                    ReceiveRpc(r, caller);
                    break;
                case Msg.Broadcast:
                    ReceiveBroadcast(r, caller);
                    break;
                case Msg.Transform:
                    if (Spawned.TryGetValue(r.ReadInt32(), out NetworkObject moved) && moved.Owner == caller)
                    {
                        Vector3 p = r.Read<Vector3>();
                        Quaternion q = r.Read<Quaternion>();
                        moved.transform.SetPositionAndRotation(p, q);
                        Writer w = Begin(Msg.Transform);
                        w.WriteInt32(moved.objectId);
                        w.Write(p);
                        w.Write(q);
                        SendToReady(w.ToArray(), clientId);
                    }
                    break;
            }
        }

        static void ClientReceive(Msg kind, Reader r)
        {
            switch (kind)
            {
                case Msg.Welcome:
                    LocalClientId = r.ReadInt32();
                    TickOffset = r.ReadInt32() + 1 - Time.frameCount;
                    ClientStarted = true;
                    Connection(LocalClientId).active = true;
                    Manager.ClientManager.RaiseClientState(LocalConnectionState.Started);
                    Manager.SceneManager.LoadOnlineScene();
                    break;
                case Msg.Spawn:
                    ClientSpawn(r);
                    break;
                case Msg.Despawn:
                    if (Spawned.TryGetValue(r.ReadInt32(), out NetworkObject gone))
                    {
                        bool scene = gone.sceneId >= 0;
                        Forget(gone, false);
                        if (scene) gone.gameObject.SetActive(false);
                        else UnityEngine.Object.Destroy(gone.gameObject);
                    }
                    break;
                case Msg.Rpc:
                    ReceiveRpc(r, null);
                    break;
                case Msg.Sync:
                    if (Spawned.TryGetValue(r.ReadInt32(), out NetworkObject synced))
                    {
                        NetworkBehaviour nb = synced.behaviours[r.ReadUInt8Unpacked()];
                        int index = r.ReadInt32();
                        nb.syncTypes[index].ReadChange(new Reader(r.ReadArrayAllocated<byte>()));
                    }
                    break;
                case Msg.Broadcast:
                    ReceiveBroadcast(r, null);
                    break;
                case Msg.Transform:
                    if (Spawned.TryGetValue(r.ReadInt32(), out NetworkObject moved))
                        moved.transform.SetPositionAndRotation(r.Read<Vector3>(), r.Read<Quaternion>());
                    break;
                case Msg.FirstObject:
                    NetworkConnection conn = Connection(r.ReadInt32());
                    conn.firstObject = Spawned.TryGetValue(r.ReadInt32(), out NetworkObject first) ? first : null;
                    break;
                case Msg.Ownership:
                    if (Spawned.TryGetValue(r.ReadInt32(), out NetworkObject owned))
                    {
                        NetworkConnection prev = owned.Owner;
                        owned.SetOwnerQuiet(Connection(r.ReadInt32()));
                        foreach (NetworkBehaviour nb in owned.behaviours) nb.OnOwnershipClient(prev);
                    }
                    break;
                case Msg.SpawnsDone:
                    Manager.SceneManager.RaiseLoaded(Connection(LocalClientId), false);
                    break;
            }
        }

        static void ClientSpawn(Reader r)
        {
            int objectId = r.ReadInt32(), sceneId = r.ReadInt32(), prefabId = r.ReadInt32(), ownerId = r.ReadInt32(), parentId = r.ReadInt32();
            byte parentComp = r.ReadUInt8Unpacked();
            Vector3 pos = r.Read<Vector3>();
            Quaternion rot = r.Read<Quaternion>();
            Vector3 scale = r.Read<Vector3>();
            bool active = r.ReadBoolean();
            NetworkObject nob;
            if (sceneId >= 0)
            {
                if (sceneId >= PendingScene.Count || !PendingScene[sceneId])
                {
                    UnityEngine.Debug.LogWarning($"Scene object {sceneId} was not found on this client.");
                    return;
                }
                nob = PendingScene[sceneId];
            }
            else
            {
                Transform parent = parentId >= 0 && Spawned.TryGetValue(parentId, out NetworkObject pn) ? pn.behaviours[parentComp].transform : null;
                nob = UnityEngine.Object.Instantiate(Manager.SpawnablePrefabs[prefabId], parent);
                if (parent) nob.parentBehaviour = Spawned[parentId].behaviours[parentComp];
            }
            nob.transform.SetLocalPositionAndRotation(pos, rot);
            nob.transform.localScale = scale;
            nob.gameObject.SetActive(active);
            nob.objectId = objectId;
            Spawned[objectId] = nob;
            nob.Initialize();
            nob.SetOwnerQuiet(Connection(ownerId));
            var changed = new List<Object.Synchronizing.SyncBase>();
            foreach (NetworkBehaviour nb in nob.behaviours)
                foreach (var sync in nb.syncTypes)
                    if (sync.ReadFull(r)) changed.Add(sync);
            Starting.Add((nob, changed));
        }

        /// <summary>Starts the objects of the spawn messages received so far (called before other messages and once a frame's are delivered).</summary>
        internal static void Delivered()
        {
            var starting = Starting.ToArray();
            Starting.Clear();
            foreach (var (nob, changed) in starting)
            {
                if (!nob) continue;
                // The game's start callbacks throw into the log, as they did inside Receive, and the others still start.
                try
                {
                    nob.clientInitialized = true;
                    nob.StartCallbacks(false);
                    foreach (var sync in changed) sync.InvokeInitial();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }

        static void ReceiveRpc(Reader r, NetworkConnection caller)
        {
            int objectId = r.ReadInt32();
            byte comp = r.ReadUInt8Unpacked();
            string key = r.ReadStringAllocated();
            byte[] args = r.ReadArrayAllocated<byte>();
            if (!Spawned.TryGetValue(objectId, out NetworkObject nob) || !nob) return;
            NetworkBehaviour nb = nob.behaviours[comp];
            Rpc rpc = Rpc.Find(nb, key);
            if ((caller != null) != (rpc.Kind == RpcKind.Server)) return;
            if (caller != null && rpc.Server.RequireOwnership && nob.Owner != caller)
            {
                NetworkManagerExtensions.LogWarning($"ServerRpc {rpc.Logic.Name} on {nob.name} was sent by client {caller.ClientId}, who does not own it.");
                return;
            }
            if (!nb.isActiveAndEnabled && !nb.gameObject) return;
            rpc.Invoke(nb, new Reader(args), caller);
        }

        static void ReceiveBroadcast(Reader r, NetworkConnection caller)
        {
            string typeName = r.ReadStringAllocated();
            if (caller != null) Manager.ServerManager.Receive(typeName, r, caller);
            else Manager.ClientManager.Receive(typeName, r);
        }
    }
}
