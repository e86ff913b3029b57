/*
 * Drives the room's match flow through console scripts with one, two or three clients, and checks
 * printed screens and RoomProbe readings taken on each peer. Get calls a RoomProbe method by name
 * on a peer and turns the result into text. Named builds a settings script that sets a nickname.
 * Two sets up the usual two-player match and hands control back to Alpha, so later keys act on
 * Alpha.
 */
using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>The room's jobs driven through the host's console: team, hero, spawn, movement, keys, scoreboard, portraits, hover, chat, quit.</summary>
    public class RoomJobTests
    {
        /// <summary>
        /// A null result stays null instead of throwing.
        /// </summary>
        static string Get(Session s, int peer, string method, params object[] args) => s.Host.Peers.All[peer].Call("Game.Tests:Game.Tests.RoomProbe", method, args)?.ToString();
        /// <summary>
        /// Ends with a newline so the next command can follow directly.
        /// </summary>
        static string Named(string name) => $"click ButtonSettings\ntype _inputFieldNickname {name}\nclick Setting/_buttonBack\n";

        /// <summary>Alpha makes the room and spawns blue, Bravo joins and spawns on the given side with the given card; peers: 0 Alpha, 1 room, 2 Bravo.</summary>
        static Session Two(string team = "_red", int card = 1)
        {
            var s = new Session();
            s.Run(Named("Alpha") + Session.ToRoom + "\n" + Session.Spawn);
            // Replacing _blue sets Bravo's team, and the numbered button picks his card. By
            // default he is red with card 1, which reads as Soldier, the same hero as the plain
            // button.
            s.Run("client 2\n" + Named("Bravo") + "click _buttonStart\nwait 1\nclick _buttonJoin\nwait 3\n" + Session.Spawn.Replace("_blue", team).Replace("_button\n", $"_button#{card}\n") + "\nclient 1");
            return s;
        }

        [Fact]
        public void TeamScreenCountsPlayersLocksTheTeamTwoAheadAndMovesAPlayerOnEveryClient()
        {
            var s = new Session();
            s.Run(Named("Alpha") + Session.ToRoom + "\n" + Session.Spawn);
            // Before Bravo spawns, the team screen shows one player and zero on the other side.
            Assert.Contains("1\n  PLAYER\n  0\n  PLAYERS", s.Run("client 2\n" + Named("Bravo") + "click _buttonStart\nwait 1\nclick _buttonJoin\nwait 3\nscreen"));
            s.Run(Session.Spawn);
            string locked = s.Run("key M\nwait 0.1\nclick _blue\nscreen");
            Assert.Contains("no active button '_blue'", locked);
            // With two players on blue and none on red, blue is locked, so clicking it reports no
            // active button and only _red is offered.
            Assert.Contains("== InterfaceManager/ChoseTeam\n  [_red]\n  2\n  PLAYERS\n  0\n  PLAYERS", locked);

            s.Run("click _red\nwait 0.5\nclick HeroCard(Clone)/_button\nclick _buttonGo\nwait 1\nclient 1");
            // After Bravo moves to red, both buttons return at one player each.
            Assert.Contains("[_blue]\n  [_red]\n  1\n  PLAYER\n  1\n  PLAYER", s.Run("key M\nwait 0.1\nscreen"));
            Assert.Equal("Alpha 0 Soldier | Bravo 0 enemy", Get(s, 0, "Rows"));
            // Each client sees its own hero and sees the other side's player as enemy, and Rows
            // separates the sides with |.
            Assert.Equal("Alpha 0 enemy | Bravo 0 Soldier", Get(s, 2, "Rows"));
            Assert.Contains("1 owner=True team=Red at=", Get(s, 2, "Characters"));
        }

        [Fact]
        public void HeroCardSelectsAloneGoSpawnsThatHeroAndChangingHeroNeedsTheOwnSpawnPlace()
        {
            var s = new Session();
            s.Run(Session.ToRoom + "\nclick _blue\nwait 0.5");
            string picked = s.Run("click _buttonGo\nclick HeroCard(Clone)/_button\nclick HeroCard(Clone)/_button#3\nscreen");
            Assert.Contains("no active button '_buttonGo'", picked);
            // Go is inactive until a card is picked. Picking the first card and then the third
            // leaves only the third one, Heavy, selected.
            Assert.Contains("Heavy\n  Heavy-A minigun and a flamethrower, slow but tough.\n  [_buttonGo]", picked);
            // S in the third of five places marks the selected card, followed by its weapons.
            Assert.Equal("--S-- Minigun,Flamethrower,Knife", Get(s, 0, "Cards"));
            s.Run("click _buttonGo\nwait 1");
            Assert.Contains("speed=7", Get(s, 0, "Characters"));

            s.Run("key Comma\nwait 0.1\nclick HeroCard(Clone)/_button#4\nclick _buttonGo\nwait 1");
            // Comma reopens the hero screen at the spawn, and the fourth card spawns with speed 11
            // where Heavy had 7.
            Assert.Contains("speed=11", Get(s, 0, "Characters"));
            // After walking backwards for 1.5 seconds the player is away from its spawn place, so
            // Comma no longer opens the hero screen.
            Assert.DoesNotContain("InterfaceManager/Character", s.Run("key S 1.5\nwait 1.6\nkey Comma\nwait 0.1\nscreen"));
        }

        [Fact]
        public void SpawnedPlayersStandOnTheirSideWithSkinNicknameAndHeroOnEveryPeer()
        {
            var s = Two();
            for (int peer = 0; peer < 3; peer++)
            {
                string all = Get(s, peer, "Characters");
                Assert.Matches(@"0 owner=\w+ team=Blue at=-?\d,0\.6,-24 shorts=Blue .* nick=Alpha speed=10", all);
                // On every peer Alpha stands on blue at z -24 and Bravo on red at z 24, both at
                // speed 10, and -?\d allows a single-digit x on either side.
                Assert.Matches(@"1 owner=\w+ team=Red at=-?\d,0\.6,24 shorts=Red .* nick=Bravo speed=10", all);
            }
            // On the owner's peer, its own character hides the body, shows the arms and takes
            // input, while the other character shows its body and takes none.
            Assert.Matches("0 owner=True .* body=False arms=True .* input=True\n1 owner=False .* body=True .* input=False", Get(s, 0, "Characters"));
            Assert.Equal("PlayerCamera(Clone),WeaponCamera cursor=Locked panel=Blue icon=Soldier", Get(s, 0, "View"));
            Assert.Equal("PlayerCamera(Clone),WeaponCamera cursor=Locked panel=Red icon=Soldier", Get(s, 2, "View"));
            // The HUD shows health 150 and a 40 ms ping.
            Assert.Contains("== InterfaceManager/MainGame\n  150\n  Ping: 40ms", s.Run("screen"));
        }

        [Fact]
        public void MoveLookAndJumpKeysMoveTheOwnersCharacterOnEveryPeer()
        {
            var s = Two();
            s.Run("key W 0.6\nwait 0.3");
            // Read while W is still held, the motion reports forward input.
            Assert.Contains("forward=1", Get(s, 0, "Motion"));
            s.Run("wait 0.5");
            string place = Get(s, 0, "Place", 0);
            Assert.True(float.Parse(place.Split(',')[2]) > -20f, place);
            Assert.Equal(place, Get(s, 1, "Place", 0));
            // Alpha has passed z -20, and the room and Bravo report the exact same place text.
            Assert.Equal(place, Get(s, 2, "Place", 0));
            s.Run("axis Mouse X 1 0.9\nwait 1\nkey Space\nwait 0.2");
            Assert.Matches(@"yaw=[1-9]\d* forward=0 steps=[1-9]", Get(s, 0, "Motion"));
            // Mouse X raised the yaw, forward fell back to 0 after W was released, steps were
            // counted, and Space lifted Alpha above y 1 as Bravo sees it.
            Assert.True(float.Parse(Get(s, 2, "Place", 0).Split(',')[1]) > 1f);
        }

        [Fact]
        public void MatchKeysOpenTheirPanelOnlyWhenTheOthersAndTheChatAreClosedAndFreeTheCursor()
        {
            var s = new Session();
            s.Run(Session.ToRoom + "\n" + Session.Spawn);
            Assert.Contains("== InterfaceManager/PlayerList", s.Run("key Tab 0.3\nwait 0.1\nscreen"));
            // The list shows only while Tab is held.
            Assert.DoesNotContain("PlayerList", s.Run("wait 0.3\nscreen"));

            string settings = s.Run("key Period\nwait 0.1\nkey P\nwait 0.1\nscreen");
            Assert.Contains("== InterfaceManager/Setting", settings);
            Assert.DoesNotContain("InterfaceManager/Quit", settings);
            // Period opens the settings, P is ignored while they are open, and the cursor is
            // freed.
            Assert.Contains("cursor=None", Get(s, 0, "View"));
            Assert.Contains("== InterfaceManager/Quit", s.Run("click Setting/_buttonBack\nwait 0.1\nkey P\nwait 0.1\nscreen"));
            s.Run("click ButtonStay\nwait 0.1");
            // Quit opens once the settings close, and Stay closes it and locks the cursor again.
            Assert.Contains("cursor=Locked", Get(s, 0, "View"));

            string team = s.Run("key M\nwait 0.1\nkey Comma\nwait 0.1\nscreen");
            Assert.Contains("== InterfaceManager/ChoseTeam", team);
            // M opens the team screen, and Comma is ignored while it is open.
            Assert.DoesNotContain("InterfaceManager/Character", team);
            s.Run("click _blue\nwait 0.1");
            Assert.Contains("cursor=Locked", Get(s, 0, "View"));
            // Picking blue locks the cursor again, and Comma now opens the hero screen.
            Assert.Contains("== InterfaceManager/Character", s.Run("key Comma\nwait 0.1\nscreen"));
            s.Run("click _buttonGo\nwait 1");

            string chat = s.Run("key T\nwait 0.1\nkey Period\nwait 0.1\nkey M\nwait 0.1\nkey P\nwait 0.1\nscreen");
            Assert.Contains("== InterfaceManager/Chat", chat);
            Assert.DoesNotContain("InterfaceManager/Setting", chat);
            Assert.DoesNotContain("InterfaceManager/ChoseTeam", chat);
            // While the chat opened by T is showing, Period, M and P open nothing.
            Assert.DoesNotContain("InterfaceManager/Quit", chat);
        }

        [Fact]
        public void ScoreboardListsEachSideSortedByScoreAndDropsALeavingPlayer()
        {
            var s = Two("_blue", 2);
            // Both players are on blue, so the other side is empty, hence the trailing separator.
            Assert.Equal("Alpha 0 Soldier, Bravo 0 Sniper | ", Get(s, 0, "Rows"));
            s.Room.Call("Game.Tests:Game.Tests.RoomProbe", "AddScore", 1);
            s.Run("wait 0.1");
            // After AddScore with 1 the room gives Bravo a point, and he is sorted ahead of Alpha.
            Assert.Equal("Bravo 1 Sniper, Alpha 0 Soldier | ", Get(s, 0, "Rows"));
            // The Tab list shows two players on one side and none on the other.
            Assert.Contains("2 PLAYERS\n  0 PLAYERS", s.Run("key Tab 0.2\nwait 0.1\nscreen"));
            // Bravo changes hero at the spawn; Alpha goes red and back: Bravo's row keeps Bravo's new hero.
            s.Run("client 2\nkey Comma\nwait 0.1\nclick HeroCard(Clone)/_button#3\nclick _buttonGo\nwait 1\nclient 1");
            Assert.Equal("Bravo 1 Heavy, Alpha 0 Soldier | ", Get(s, 0, "Rows"));
            s.Run("key M\nwait 0.1\nclick _red\nwait 0.1");
            // From red, Alpha sees Bravo as enemy and lists itself on the other side.
            Assert.Equal("Bravo 1 enemy | Alpha 0 Soldier", Get(s, 0, "Rows"));
            s.Run("click ButtonBackToTeam\nwait 0.1\nclick _blue\nwait 0.1");
            // Back on blue, Bravo's row again shows Heavy.
            Assert.Equal("Bravo 1 Heavy, Alpha 0 Soldier | ", Get(s, 0, "Rows"));
            s.Run("client 2\nkey P\nwait 0.1\nclick ButtonQuit\nwait 0.5\nclient 1");
            // Bravo's row disappears once he quits.
            Assert.Equal("Alpha 0 Soldier | ", Get(s, 0, "Rows"));
        }

        [Fact]
        public void PortraitsShowBothTeamsAndTheDeadWhileTheTimerFollowsThePhase()
        {
            var s = Two();
            Assert.Equal("mine=Soldier other=enemy left=Blue", Get(s, 0, "Portraits"));
            // left= follows each viewer's own team.
            Assert.Equal("mine=Soldier other=enemy left=Red", Get(s, 2, "Portraits"));
            // Each call waits a second and takes the first mm:ss line under MainGame, so two calls
            // a second apart must differ.
            string Timer() => System.Text.RegularExpressions.Regex.Match(s.Run("wait 1\nscreen"), @"MainGame\n(.*\n)*?  (\d\d:\d\d)\n").Groups[2].Value;
            Assert.NotEqual(Timer(), Timer());
            s.OnRoom("DamagePlayers", 1000);
            s.Run("wait 0.2");
            // 1000 damage kills the players, and Alpha's own portrait is marked dead.
            Assert.Equal("mine=Soldier:dead other=enemy left=Blue", Get(s, 0, "Portraits"));
        }

        [Fact]
        public void LookingAtATeammateShowsItsNameAndHealthAndLookingAwayHidesIt()
        {
            var s = Two("_blue");
            // Bravo stands at x -2 and Alpha at x 2, both at z -24.
            Assert.Equal("-2.0,0.6,-24.0 2.0,0.6,-24.0", Get(s, 2, "Place", 1) + " " + Get(s, 2, "Place", 0));
            // Bravo turns right to face Alpha (yaw 90), then to the training dummy of no team (yaw 18.4), then to the sky.
            float rate = float.Parse(System.Text.RegularExpressions.Regex.Match(s.Run("client 2\naxis Mouse X 1\nwait 0.1") + Get(s, 2, "Motion"), @"yaw=(\d+)").Groups[1].Value);
            string Turn(float yaw, string axis = "Mouse X") => s.Run($"axis {axis} {yaw / rate}\nwait 0.1\nscreen");
            // One unit already turned rate degrees, so adding 90 - rate brings the yaw to 90.
            Assert.Contains("\n  Alpha\n  150/150\n", Turn(90f - rate));
            Assert.DoesNotContain("Alpha", Turn(18.4f - 90f));
            Assert.Contains("\n  Alpha\n  150/150\n", Turn(90f - 18.4f));
            // -60 on Mouse Y turns the view so Alpha's label is gone.
            Assert.DoesNotContain("Alpha", Turn(-60f, "Mouse Y"));
        }

        [Fact]
        public void ChatOpensWithTSendsByEnterOrButtonAndMarksUnreadWhileClosed()
        {
            var s = Two();
            s.Run("key T\nwait 0.1\ntype _messageInput one\nkey Return\nwait 0.1\ntype _messageInput two\nclick _sendButton\nwait 0.1\nclick _closeChatButton");
            // Enter and the send button each send one message, and closing the chat afterwards
            // leaves nothing unread.
            Assert.Equal("Alpha:Blue,Alpha:Blue unread=False", Get(s, 0, "Chat"));
            s.Run("client 2\nkey T\nwait 0.1\ntype _messageInput three\nkey Return\nwait 0.1\ntype _messageInput four\nkey Return\nwait 0.1\ntype _messageInput five\nkey Return\nwait 0.2\nclient 1");
            // Bravo's three messages arrive while Alpha's chat is closed, so unread becomes true.
            Assert.Equal("Alpha:Blue,Alpha:Blue,Bravo:Red,Bravo:Red,Bravo:Red unread=True", Get(s, 0, "Chat"));
            // The fading panel lists the last four messages, each text followed by its sender, so
            // one is gone.
            Assert.Contains("== InterfaceManager/_chatPanelFade\n  two\n  Alpha:\n  three\n  Bravo:\n  four\n  Bravo:\n  five\n  Bravo:", s.Run("screen"));
        }

        [Fact]
        public void QuitLeavesTheRoomForTheStartScreenClearsTheListsAndTurnsTheScoreIntoExperience()
        {
            var s = new Session();
            s.Run(Session.ToRoom + "\n" + Session.Spawn);
            s.Room.Call("Game.Tests:Game.Tests.RoomProbe", "AddScore", 0);
            // The score is added on the room before Alpha quits.
            string menu = s.Run("wait 0.1\nkey P\nwait 0.1\nclick ButtonQuit\nwait 1\nscreen");
            Assert.Contains("== InterfaceManager/Start", menu);
            Assert.DoesNotContain("MainGame", menu);
            Assert.Equal(" | ", Get(s, 0, "Rows"));
            Assert.Equal("mine= other= left=Blue", Get(s, 0, "Portraits"));
            // After quitting, the rows and portraits are empty, and the score has become
            // experience.
            Assert.True(int.Parse(Get(s, 0, "Experience")) > 0);
            // T no longer opens the chat outside a match.
            Assert.DoesNotContain("InterfaceManager/Chat", s.Run("key T\nwait 0.1\nscreen"));
        }

        [Fact]
        public void BackToTheTeamScreenThenEitherTeamLeadsToTheHeroScreenAndASpawn()
        {
            var s = new Session();
            s.Run(Session.ToRoom + "\nclick _blue\nwait 0.5\nclick ButtonBackToTeam");
            Assert.Contains("== InterfaceManager/Character", s.Run("click _blue\nwait 0.5\nscreen"));
            string log = s.Run("click ButtonBackToTeam\nclick _red\nwait 0.5\nscreen");
            Assert.Contains("== InterfaceManager/Character", log);
            log += s.Run("click HeroCard(Clone)/_button\nclick _buttonGo\nwait 1");
            Assert.Contains("0 owner=True team=Red", Get(s, 0, "Characters"));
            // Going back and choosing either team reaches the hero screen, and no [Error] line
            // appears across the steps.
            Assert.DoesNotContain("[Error]", log);
        }

        [Fact]
        public void APlayerWhoPicksItsTeamAfterOthersSpawnedShowsTheSameTeamsAsThey()
        {
            var s = new Session();
            s.Run(Session.ToRoom);
            s.Run("client 2\nclick _buttonStart\nwait 1\nclick _buttonJoin\nwait 3");
            s.Run("client 3\nclick _buttonStart\nwait 1\nclick _buttonJoin\nwait 3\n" + Session.Spawn.Replace("_blue", "_red"));
            s.Run("client 1\n" + Session.Spawn + "\nclient 2\n" + Session.Spawn + "\nclient 1");
            // Client 3 spawned red first, and client 2 still counts both blue Soldiers as its own.
            Assert.Equal("mine=Soldier,Soldier other=enemy left=Blue", Get(s, 2, "Portraits"));
            // Each side's rows are sorted, so only membership is compared and not arrival order.
            string Rows(int peer) => string.Join(" | ", Get(s, peer, "Rows").Split(" | ").Select(side => string.Join(", ", side.Split(", ").OrderBy(r => r))));
            Assert.Equal(Rows(0), Rows(2));
        }

        [Fact]
        public void MouseSensitivityScalesTheLook()
        {
            var s = Two();
            s.Run("client 2\nkey Period\nwait 0.1\nslide _sensitivitySlider 2\nclick Setting/_buttonBack\nwait 0.1\nclient 1");
            float Yaw(int peer) => float.Parse(System.Text.RegularExpressions.Regex.Match(Get(s, peer, "Motion"), @"yaw=(\d+)").Groups[1].Value);
            float[] before = { Yaw(0), Yaw(2) };
            s.Run("axis Mouse X 10\nwait 0.1\nclient 2\naxis Mouse X 10\nwait 0.1\nclient 1");
            // Bravo's sensitivity is 2, so the same 10 units of Mouse X turn Alpha 20 degrees and
            // Bravo 40, twice as far.
            Assert.Equal(new[] { 20f, 40f }, new[] { Yaw(0) - before[0], Yaw(2) - before[1] });
        }
    }
}
