/*
 * Relays chat on the server. While enabled on a running server, it receives each ChatBroadcast and
 * ignores text that is empty or whitespace-only, as well as connections with no player data. It
 * stamps sender details from server-side records, then broadcasts the message to the clients.
 */
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Transporting;
using Game.Loop;
using UnityEngine;
using YG;

namespace General.Interface
{
    public class ChatServerHandler : MonoBehaviour
    {
        private void OnEnable()
        {
            // Registration happens only if the server is already running when the component is
            // enabled. If the server starts later, the handler stays unregistered until the
            // component is re-enabled.
            if(InstanceFinder.IsServerStarted)
                InstanceFinder.ServerManager.RegisterBroadcast<ChatBroadcast>(OnChatBroadcastReceived);
        }

        private void OnDisable()
        {
            if(InstanceFinder.IsServerStarted)
                InstanceFinder.ServerManager.UnregisterBroadcast<ChatBroadcast>(OnChatBroadcastReceived);
        }

        private void OnChatBroadcastReceived(NetworkConnection conn, ChatBroadcast msg, Channel channel)
        {
            // The sender's name and team are the server's own for this connection, not the
            // message's.
            GamePlayerData sender = GameDataManager.Instance.GetPlayerData(conn);
            if (string.IsNullOrWhiteSpace(msg.Message) || sender == null) return;
            msg.Username = sender.Name;
            msg.TeamType = GameDataManager.Instance.GetPlayerTeam(conn);
            
            InstanceFinder.ServerManager.Broadcast(msg);
        }
    }
}
