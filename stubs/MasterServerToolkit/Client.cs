// Stand-in for MasterServerToolkit: the client's behaviours in the menu scene (connecting to the master, signing in,
// creating and joining rooms) and leaving a room.
using System;
using FishNet;
using MasterServerToolkit.MasterServer;
using MasterServerToolkit.Networking;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace MasterServerToolkit.MasterServer
{
    public class ClientToMasterConnector : MonoBehaviour
    {
        public static ClientToMasterConnector Instance { get; private set; }
        public UnityEvent OnConnectedEvent = new UnityEvent();
        public UnityEvent OnFailedConnectEvent = new UnityEvent();

        void Awake() => Instance = this;

        public void Connect()
        {
            MstLink.Connected = MstLink.Reachable;
            if (MstLink.Connected)
            {
                OnConnectedEvent.Invoke();
                return;
            }
            Debug.LogError("Failed to connect to the master server");
            OnFailedConnectEvent.Invoke();
        }
    }

    public class RoomClient<T>
    {
        /// <summary>Leaves the room: the network stops and the "Client" scene loads.</summary>
        public static void Disconnect()
        {
            InstanceFinder.ClientManager?.StopConnection();
            Mst.Client.Rooms.ReceivedAccess = null;
            SceneManager.LoadScene("Client");
        }
    }
}

namespace MasterServerToolkit.Bridges.FishNetworking
{
    public sealed class RoomClientManager : RoomClient<RoomClientManager> { }
}

namespace MasterServerToolkit.Bridges
{
    public class AuthBehaviour : MonoBehaviour
    {
        public static AuthBehaviour Instance { get; private set; }

        void Awake() => Instance = this;

        public void SignInAsGuest()
        {
            Mst.Client.Auth.IsSignedIn = MstLink.Connected && MstLink.Reachable;
            Debug.Log(Mst.Client.Auth.IsSignedIn ? "Signed in as guest" : "Guest sign-in failed: not connected to the master server");
        }
    }

    public class MatchmakingBehaviour : MonoBehaviour
    {
        /// <summary>How long a new room has to register.</summary>
        const float RoomStartTimeout = 10f;

        public static MatchmakingBehaviour Instance { get; private set; }
        public UnityEvent OnRoomStartedEvent = new UnityEvent();
        public UnityEvent OnRoomStartFailedEvent = new UnityEvent();
        public UnityEvent OnAccessDeniedEvent = new UnityEvent();
        /// <summary>The password of the room this client created last: the one it knows.</summary>
        string _password = "";

        void Awake() => Instance = this;

        /// <summary>Asks the master to spawn a room server with these options; the room started event follows its registration.</summary>
        public void CreateNewRoom(string regionName, MstProperties options, Action failCallback)
        {
            string address = MstLink.CreateRoom(options);
            if (address == null)
            {
                Debug.LogError("The master server could not start a room");
                failCallback?.Invoke();
                return;
            }
            _password = options.AsString(Mst.Args.Names.RoomPassword);
            MstTimer.WaitUntil(() => MstLink.Rooms().Exists(g => g.Address == address), registered =>
            {
                if (registered) OnRoomStartedEvent.Invoke();
                else OnRoomStartFailedEvent.Invoke();
            }, RoomStartTimeout);
        }

        /// <summary>Gets access to the room from the master and connects this client to its server.</summary>
        public void StartMatch(GameInfoPacket gameInfo)
        {
            string denied = MstLink.Access(gameInfo.Id, _password);
            if (denied != null)
            {
                Debug.LogError($"Access to room '{gameInfo.Name}' denied: {denied}");
                OnAccessDeniedEvent.Invoke();
                return;
            }
            Mst.Client.Rooms.ReceivedAccess = new RoomAccessPacket { CustomOptions = gameInfo.Properties };
            InstanceFinder.ClientManager.StartConnection(gameInfo.Address);
        }
    }
}
