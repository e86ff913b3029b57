using FishNet.Broadcast;

namespace General.Interface
{
    /// <summary>
    /// One chat message, sent as its fields in declaration order.
    /// </summary>
    public struct ChatBroadcast : IBroadcast
    {
        public string Username;
        public string Message;
        public ChatMessageType MessageType;
        public TeamType TeamType;
    }
}
