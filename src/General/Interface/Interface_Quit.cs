/*
 * Quit button handler: leaves the room through the room client, switches the interface from the
 * game to the start screen, unregisters chat broadcasts, and applies any stored last-match score
 * to the rank.
 */
using MasterServerToolkit.Bridges.FishNetworking;
using MasterServerToolkit.MasterServer;

namespace General.Interface
{
    public class Interface_Quit : Interface_Base
    {
        private void Awake()
        {
            Disable();
        }

        public void OffCursor()
        {
            CursorHandler.Disable();
        }

        public void Quit()
        {
            RoomClient<RoomClientManager>.Disconnect();
            
            var interfaceManager = InterfaceManager.Instance;
            interfaceManager.Lobby.Disable();
            interfaceManager.Start.Enable();
            interfaceManager.MainGame.Disable(); 
            interfaceManager.Chat.UnregisterBroadcasts();
            interfaceManager.PlayerRank.OnPlayerScoreReceived();
        }
    }
}
