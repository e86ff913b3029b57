/*
 * Plays whole matches across a room server and several client peers. Each test builds a Session,
 * runs scripts of client, lang, click, axis, wait and screen commands, and reads the result from
 * screen dumps, the log, or MatchProbe methods called inside a chosen peer. Match builds the
 * common start, a room of one mode and map with client 1 spawned on blue, and Red brings client 2
 * onto the red team. The commands after a client line act on that client, so the order of lines in
 * a script decides who acts.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    public class MatchTests
    {
        /// <summary>
        /// Assembly and type of the probe, in the form the peer's Call expects.
        /// </summary>
        const string Probe = "Game.Tests:Game.Tests.MatchProbe";
        /// <summary>
        /// Client 2 starts, joins the room, picks red and a hero card and presses Go; the waits
        /// give each screen time to appear.
        /// </summary>
        const string Red = "client 2\nlang en\nclick _buttonStart\nwait 1\nclick _buttonJoin\nwait 3\nclick _red\nwait 0.5\nclick HeroCard(Clone)/_button\nclick _buttonGo\nwait 1";

        /// <summary>A room of the Nth mode (1 point capture, 2 king of the hill, 3 deathmatch) and map with client1 spawned on blue.</summary>
        static Session Match(int mode, string before = "", int map = 1)
        {
            var s = new Session();
            // The "#N" suffix picks the Nth of several buttons on the same path, so the mode and
            // map buttons in ToRoom become the chosen mode and map.
            s.Run(Session.ToRoom.Replace("Modes/MatchViewInfo(Clone)/_button", "Modes/MatchViewInfo(Clone)/_button#" + mode)
                .Replace("Maps/MatchViewInfo(Clone)/_button", "Maps/MatchViewInfo(Clone)/_button#" + map) + "\n" + before + Session.Spawn);
            // before runs ahead of Session.Spawn, so a setting such as "lang ru" is in place when
            // client 1 spawns.
            return s;
        }

        /// <summary>Calls the probe in client N's peer, or in the room's for 0.</summary>
        static string On(Session s, int client, string method, params object[] args)
            => (string)(client == 0 ? s.Room : s.Host.Client(client)).Call(Probe, method, args);

        /// <summary>
        /// Takes the last colon-separated field of Points, the capture progress; this only reads
        /// the hill when a single point is active, as in mode 2.
        /// </summary>
        static float Hill(Session s) => float.Parse(On(s, 0, "Points").Split(':').Last(), System.Globalization.CultureInfo.InvariantCulture);

        [Fact]
        public void EveryClientShowsOnlyTheRoomsMapAndModeWithItsOwnWallOpenAndPlayersSpawnOnTheirSide()
        {
            var s = Match(3);
            s.Run(Red);
            // Each client shows the wall of the other team only, its own wall being open, and both
            // show just the deathmatch mode object of the Terminal map.
            Assert.Equal("Terminal/Mode_DeathMatch Wall_Red", On(s, 1, "Map"));
            Assert.Equal("Terminal/Mode_DeathMatch Wall_Blue", On(s, 2, "Map"));
            // Blue spawns at z = -24 and red at z = 24, each on its own side.
            Assert.Equal("Blue:-24 Red:24", On(s, 0, "Where"));
        }

        [Fact]
        public void PrepareCountsDownBehindClosedDoorsThenOpensThemWithTheStartVoiceInThePlayersLanguage()
        {
            var s = Match(2, "lang ru\n");
            // During prepare the screen shows the mode's hint and a countdown under ten seconds,
            // and no door is open yet.
            Assert.Matches(@"Hold the point in the middle until your team's timer runs out\.\n  00:0\d", s.Run("screen"));
            Assert.DoesNotContain("open", On(s, 0, "Map"));
            s.Run("wait 3");
            Assert.Contains("Door_Blue:open Door_Red:open", On(s, 0, "Map"));
            // Client 1 was set to Russian before spawning, so its start voice is the Ru clip.
            Assert.Contains("OnGameStartRu", On(s, 1, "Sounds"));
        }

        [Fact]
        public void AKillCountsForTheKillersTeamOnEveryClient()
        {
            var s = Match(3);
            s.Run(Red);
            // The room makes the red player kill the blue one.
            On(s, 0, "Kill", 2);
            Assert.Contains("1/10\n  0/10", s.Run("wait 0.5\nscreen"));
            // Each client lists its own team's score first: client 2 (red) sees 1 then 0, client 1
            // (blue) sees 0 then 1.
            Assert.Contains("0/10\n  1/10", s.Run("client 1\nwait 6.5\nscreen"));
        }

        [Fact]
        public void StandingOnTheHillCapturesItAndRunsDownTheHoldersTimerToTheRoundWin()
        {
            var s = Match(2);
            // Client 1 walks onto the hill alone and holds it until the screen is read.
            string shown = s.Run("axis Vertical 1 2.4\nwait 4.5\nscreen");
            Assert.StartsWith("Hill:Blue", On(s, 0, "Points"));
            // One timer still reads 00:05 while the other has run below it, with round scores 1
            // and 0.
            Assert.Matches(@"00:05\n  00:0[0-4]\n  1\n  0\n", shown);
            Assert.Contains("Your team holds the hill: keep it", shown);
            // Five more seconds run the holder's timer out and the round win for Blue is shown.
            Assert.Contains("Победила команда Blue", s.Run("wait 5"));
        }

        [Fact]
        public void TheHillDecaysWhenLeftStallsWithBothTeamsOnItAndTheOtherTeamPullsItBack()
        {
            var s = Match(2);
            s.Run(Red + "\naxis Vertical -1 2.6\nwait 2.6");
            // Red has stood on the hill long enough to get part way, between 0.2 and 1.
            Assert.InRange(Hill(s), 0.2f, 1f);
            s.Run("axis Vertical 1 1\nwait 1");
            float left = Hill(s);
            s.Run("wait 1.5");
            // Left alone, progress drops by 0.25 to 0.35 in 1.5 s, which is about 0.17 to 0.23 per
            // second.
            Assert.InRange(Hill(s), left - 0.35f, left - 0.25f);
            s.Run("client 1\naxis Vertical 1 2.4\nwait 1.2\nclient 2\naxis Vertical -1 1\nwait 1.5");
            string both = On(s, 0, "Points");
            // With both teams on the hill no team controls it.
            Assert.StartsWith("Hill:None", both);
            s.Run("wait 1");
            // A second later the whole point state is unchanged, so progress neither rises nor
            // falls while contested.
            Assert.Equal(both, On(s, 0, "Points"));
            float stalled = Hill(s);
            s.Run("axis Vertical 1 1\nwait 1");
            // Once red steps off, blue alone pulls progress down by at least 0.2 within one
            // second.
            Assert.InRange(Hill(s), 0.01f, stalled - 0.2f);
        }

        [Fact]
        public void CapturingTheCentreUnlocksTheNextPointSoHoldingAllWinsWhileTimeRunningOutIsADraw()
        {
            var s = Match(1, map: 2);
            s.Run("axis Vertical 1 2.4\nwait 4.5");
            // The centre taken, Point1 turns blue while Point0 stays blue but blocked (the "!"
            // mark); Point2 stays red.
            Assert.Equal("Point0:Blue!:0.0 Point1:Blue:0.0 Point2:Red:0.0", On(s, 0, "Points"));
            // Blue goes on to take the next point, which ends the round as a blue win.
            Assert.Contains("Победила команда Blue", s.Run("axis Vertical 1 0.8\nwait 3"));
            string draws = s.Run("wait 50");
            Assert.Equal(2, Regex.Matches(draws, "Ничья").Count);
            // No one moves for 50 s, so two rounds run out of time, each shown as a draw and as a
            // win for team None.
            Assert.Equal(2, Regex.Matches(draws, "Победила команда None").Count);
        }

        [Fact]
        public void APlayerJoiningDuringTheVoteAfterAPointCaptureMatchGetsNoErrorFromThePointScreen()
        {
            var s = Match(1, map: 2);
            // The room ends the match at once, which opens the map vote.
            On(s, 0, "EndMatch");
            string joined = s.Run("client 2\nclick _buttonStart\nwait 1\nclick _buttonJoin\nwait 3");
            Assert.DoesNotContain("Exception", joined);
            // The late joiner shows vote cards, so the vote reached it without the point screen
            // failing.
            Assert.NotEmpty(On(s, 2, "Vote"));
        }

        [Fact]
        public void CapturedAndLostPointsSpeakToEachTeamInItsLanguageAndShowTheOwnersColour()
        {
            var s = Match(2, "lang ru\n");
            s.Run(Red + "\nclient 1\naxis Vertical 1 2.4\nwait 5");
            Assert.Contains("OnMyTeamCapturedPointRu", On(s, 1, "Sounds"));
            Assert.Contains("OnMyTeamLostPointEn", On(s, 2, "Sounds"));
            // Client 2 sees the hill in blue, its owner's colour, with only the blue capture and
            // shield particles playing.
            Assert.Equal("_blueParticles.capture _blueParticles.shield", On(s, 2, "Paw"));
        }

        [Fact]
        public void ARoundWinShowsBothScoresWithTheLocalTeamLeftAndTheVoiceThenEveryoneRespawns()
        {
            var s = Match(3, "lang ru\n");
            s.Run(Red + "\nclient 1\naxis Vertical 1 1");
            // Ten kills credited to blue end the round for blue.
            On(s, 0, "Score", 1, 10);
            // Client 1 (Russian) lists blue first with 1 point; client 2 (English) lists red first
            // with 0.
            Assert.Contains("ПОБЕДИЛИ СИНИЕ\n  1\n  ГОЛУБАЯ\n  0\n  КРАСНАЯ", s.Run("wait 3.2\nscreen"));
            Assert.Contains("BLUE WINS\n  0\n  RED\n  1\n  BLUE", s.Run("client 2\nscreen"));
            Assert.Contains("VictoryRu", On(s, 1, "Sounds"));
            Assert.Contains("DefeatEn", On(s, 2, "Sounds"));
            Assert.Contains("[room1] Game prepare start", s.Run("wait 1"));
            // A second after the win a new prepare starts and both players are back at their spawn
            // positions.
            Assert.Equal("Blue:-24 Red:24", On(s, 0, "Where"));
        }

        [Fact]
        public void TheThirdRoundWinEndsTheMatchIntoAVoteWhoseMostVotedMapComesUpWithANewPrepare()
        {
            var s = Match(3);
            s.Run(Red);
            for (int round = 0; round < 3; round++)
            {
                // Each round red is credited with ten kills, then ten more after a second, and
                // given ten seconds before the next.
                On(s, 0, "Score", 2, 10);
                s.Run("wait 1");
                On(s, 0, "Score", 2, 10);
                s.Run("wait 10");
            }
            // All three round wins were followed by a new prepare in the log.
            Assert.Equal(3, Regex.Matches(string.Join("\n", s.Log), "Победила команда Red. Подготовка").Count);
            s.Run("client 3\nclick _buttonStart\nwait 1\nclick _buttonJoin\nwait 3");
            string offered = On(s, 1, "Vote");
            // The second entry of the vote output is taken to be the map behind the second card.
            string voted = offered.Split(' ')[1].Split(':')[0];
            s.Run("client 1\nclick MapCard(Clone)/_button#2\nclient 2\nclick MapCard(Clone)/_button#2\nwait 0.5");
            // Both clients vote for the second card, so its count reads 2.
            Assert.Contains(voted + ":2", On(s, 1, "Vote"));
            // During the vote client 1 can't move, and its screen shows the +1200 reward.
            Assert.Equal("False", On(s, 1, "Moves"));
            Assert.Contains("+1200", s.Run("screen"));
            string after = s.Run("wait 20\nscreen");
            Assert.Contains(voted + "/Mode_DeathMatch", On(s, 0, "Map"));
            Assert.Contains("[room1] Game prepare start", after);
            Assert.Contains("0/10", after);
            Assert.Equal("True", On(s, 1, "Moves"));
            // Once the vote ends the room moves to the winning map with a new prepare and reset
            // scores, client 1 can move again, and the late joiner is still choosing a team.
            Assert.Contains("== InterfaceManager/ChoseTeam", s.Run("client 3\nscreen"));
        }

        [Fact]
        public void APlayerJoiningDuringTheVoteGetsTheServersMapsAndTheServerDropsItsCardsAfterIt()
        {
            var s = Match(3);
            On(s, 0, "EndMatch");
            s.Run("wait 1\nclient 2\nclick _buttonStart\nwait 1\nclick _buttonJoin\nwait 3");
            // A client joining during the vote sees the same maps and counts as the room.
            Assert.Equal(On(s, 0, "Vote"), On(s, 2, "Vote"));
            s.Run("wait 20");
            // Twenty seconds later the vote is over and the room holds no cards.
            Assert.Equal("", On(s, 0, "Vote"));
        }

        [Fact]
        public void ATiedVoteGoesToOneOfTheTiedMapsAndNoVoteToOneOfTheOffered()
        {
            var s = Match(3);
            s.Run(Red);
            On(s, 0, "EndMatch");
            s.Run("wait 1");
            // The first two offered maps; each client votes for one, tying them.
            string[] tied = On(s, 1, "Vote").Split(' ').Take(2).Select(v => v.Split(':')[0]).ToArray();
            s.Run("client 1\nclick MapCard(Clone)/_button#1\nclient 2\nclick MapCard(Clone)/_button#2\nwait 20");
            // The tie is settled on one of the two tied maps.
            Assert.Contains(On(s, 0, "Map").Split('/')[0], tied);
            On(s, 0, "EndMatch");
            s.Run("wait 1");
            string[] offered = On(s, 1, "Vote").Split(' ').Select(v => v.Split(':')[0]).ToArray();
            s.Run("wait 20");
            // With no votes at all the next map is still one of those offered.
            Assert.Contains(On(s, 0, "Map").Split('/')[0], offered);
        }
    }
}
