/*
 * Holds one value, Global, which ChatBroadcast carries in its MessageType field.
 */
namespace General.Interface
{
    public enum ChatMessageType
    {
        Global
    }
}
