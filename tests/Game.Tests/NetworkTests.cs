/*
 * Checks that state crosses the network between the clients and the room server. The tests cover a
 * chat message relayed to both clients, damage applied on the room reaching the owner's health
 * display, and shoot input raised only on the client. OnRoom calls a probe on the room, and Call
 * calls one on a client.
 */
using Xunit;

namespace Game.Tests
{
    public class NetworkTests
    {
        [Fact]
        public void ChatMessageIsRelayedByTheServerToBothClients()
        {
            var s = new Session();
            s.Run(Session.ToRoom + "\n" + Session.Spawn);
            s.Run("client 2\nclick _buttonStart\nwait 1\nclick _buttonJoin\nwait 3\n" + Session.Spawn + "\nclient 1");
            string sent = s.Run("key T\nwait 0.2\ntype _messageInput hello team\nkey Return\nwait 0.5\nscreen\nclient 2\nscreen");
            // Splitting gives one more piece than there are matches, so the message must appear
            // exactly twice across the two screens.
            Assert.Equal(2, sent.Split("hello team").Length - 1);
        }

        /// <summary>
        /// The health value is the first line after the MainGame panel header.
        /// </summary>
        static int HealthShown(string screen) => int.Parse(screen.Split("== InterfaceManager/MainGame\n")[1].Split('\n')[0]);

        [Fact]
        public void ServerDamageReachesTheOwnersHealthDisplay()
        {
            var s = new Session();
            s.Run(Session.ToRoom + "\n" + Session.Spawn);
            Assert.Equal(150, HealthShown(s.Run("screen")));
            s.OnRoom("DamagePlayers", 40);
            // 150 minus 40 is 110; the upper bound of 115 tolerates a small change before the
            // screen is read.
            Assert.InRange(HealthShown(s.Run("wait 0.1\nscreen")), 110, 115);
        }

        [Fact]
        public void HeldMouseButtonShootsOnTheClientButNotOnTheServer()
        {
            var s = new Session();
            s.Run(Session.ToRoom + "\n" + Session.Spawn);
            Assert.Equal(1, s.Call(0, "ListenForShots"));
            // The room also has one InputHandler, and listening there lets the test show that the
            // held button raises no shot event on the room.
            Assert.Equal(1, s.OnRoom("ListenForShots"));
            s.Run("mouse 0 0.5\nwait 1");
            Assert.True((int)s.Call(0, "Shots") > 0);
            Assert.Equal(0, s.OnRoom("Shots"));
        }
    }
}
