// Stand-in for FishNet: NetworkConnection, one client as seen on this peer.
using System.Collections.Generic;
using FishNet.Object;
using FishNet.Transporting;

namespace FishNet.Connection
{
    public class NetworkConnection
    {
        internal static readonly NetworkConnection Invalid = new NetworkConnection(-1);
        internal readonly HashSet<NetworkObject> objects = new HashSet<NetworkObject>();
        internal NetworkObject firstObject;
        internal bool active = true;

        internal NetworkConnection(int clientId) => ClientId = clientId;

        public int ClientId { get; }
        public bool IsValid() => ClientId >= 0;
        public bool IsActive => IsValid() && active;
        public bool IsLocalClient => IsValid() && Net.ClientStarted && ClientId == Net.LocalClientId;
        public NetworkObject FirstObject => firstObject ? firstObject : null;
        public HashSet<NetworkObject> Objects => objects;
        public void SetFirstObject(NetworkObject nob) => Net.SetFirstObject(this, nob);
        public override string ToString() => $"Id [{ClientId}]";

        /// <summary>This peer's connection object for a client id; an invalid connection for -1.</summary>
        internal static NetworkConnection Get(int clientId) => Net.Connection(clientId);
    }
}
