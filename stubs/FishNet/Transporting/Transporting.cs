// Stand-in for FishNet: channels and connection states.
namespace FishNet.Transporting
{
    public enum Channel : byte { Reliable, Unreliable }
    public enum LocalConnectionState { Stopped, Starting, Started, Stopping }
    public enum RemoteConnectionState { Stopped, Started }

    /// <summary>
    /// Unlike FishNet's, which also carries a TransportIndex, these stub arguments hold only the
    /// state and, here, the connection id.
    /// </summary>
    public struct RemoteConnectionStateArgs
    {
        public RemoteConnectionState ConnectionState;
        public int ConnectionId;
        public RemoteConnectionStateArgs(RemoteConnectionState state, int connectionId)
        {
            ConnectionState = state;
            ConnectionId = connectionId;
        }
    }

    public struct ClientConnectionStateArgs
    {
        public LocalConnectionState ConnectionState;
        public ClientConnectionStateArgs(LocalConnectionState state) => ConnectionState = state;
    }

    public struct ServerConnectionStateArgs
    {
        public LocalConnectionState ConnectionState;
        public ServerConnectionStateArgs(LocalConnectionState state) => ConnectionState = state;
    }
}

namespace FishNet.Broadcast
{
    /// <summary>Marks a struct that goes through ServerManager/ClientManager broadcasts.</summary>
    public interface IBroadcast { }
}
