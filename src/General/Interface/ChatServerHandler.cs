using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Transporting;
using UnityEngine;
using YG;

namespace General.Interface
{
    public class ChatServerHandler : MonoBehaviour
    {
        private void OnEnable()
        {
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
            if (string.IsNullOrWhiteSpace(msg.Message)) return;
            
            InstanceFinder.ServerManager.Broadcast(msg);
        }
    }
}
