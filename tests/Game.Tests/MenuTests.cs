/*
 * Drives the game's menus through scripted sessions and checks the printed screen, the log, or
 * values read back from a peer. Each test builds its own Session and feeds it newline-separated
 * commands such as click, wait, slide, type and client. It then reads either the returned text or
 * the result of Call on peer 0. One test builds a second session on the first one's SaveDir to
 * read back what the first saved.
 */
using Xunit;

namespace Game.Tests
{
    public class MenuTests
    {
        [Fact]
        public void CreatingAMatchEndsOnTheTeamScreenAndTheSecondClientListsTheRoom()
        {
            var s = new Session();
            // The ToRoom script ends on the team screen, and the screen command lists the visible
            // panels under lines that start with ==.
            Assert.Contains("== InterfaceManager/ChoseTeam", s.Run(Session.ToRoom + "\nscreen"));
            // Client 2 presses start and waits a second to reach the room list. The pattern
            // expects the created room's name, map, mode, player count 1/6, a 1.0 value and a join
            // button, each on its own indented line.
            string lobby = s.Run("client 2\nclick _buttonStart\nwait 1\nscreen");
            Assert.Matches(@"Room_\d+\n  Terminal\n  Point Capture\n  1/6\n  1\.0\n  \[_buttonJoin\]", lobby);
        }

        [Fact]
        public void RoomServerReadsTheMapAndModeTheRoomWasCreatedWith()
        {
            var s = new Session();
            // The suffixed buttons select mode and map cards other than the ones ToRoom clicks, so
            // the room must report DeathMatch on Building instead.
            string log = s.Run(Session.ToRoom.Replace("Modes/MatchViewInfo(Clone)/_button", "Modes/MatchViewInfo(Clone)/_button#3")
                .Replace("Maps/MatchViewInfo(Clone)/_button", "Maps/MatchViewInfo(Clone)/_button#2"));
            // The [room1] lines come from the room server, and asServer True shows that these
            // values were applied on that side.
            Assert.Contains("[room1] Map type changed from None to Building (asServer: True)", log);
            Assert.Contains("[room1] Match type changed from None to DeathMatch (asServer: True)", log);
        }

        [Fact]
        public void NoListedGameShowsTheErrorPopupWhileAnUnmatchedOneOnlyHidesTheLoadingScreen()
        {
            var s = new Session();
            s.Run("click _buttonStart\nwait 1");
            // With no games in the list, the menu must show the error popup and drop the loading
            // screen.
            s.Call(0, "FindRooms", false);
            string none = s.Run("screen");
            Assert.Contains("== InterfaceManager/ErrorPopup", none);
            Assert.DoesNotContain("InterfaceManager/Load", none);

            var t = new Session();
            // This session goes through the create-room choices up to Players6, and is then handed
            // one game that does not match the wanted hash. Only the loading screen goes away, and
            // no error popup appears.
            t.Run("click _buttonStart\nwait 1\nclick _buttonCreateRoom\nclick Modes/MatchViewInfo(Clone)/_button\nclick Maps/MatchViewInfo(Clone)/_button\nclick Players6");
            t.Call(0, "FindRooms", true);
            string other = t.Run("screen");
            Assert.DoesNotContain("InterfaceManager/Load", other);
            Assert.DoesNotContain("ErrorPopup", other);
        }

        [Fact]
        public void SettingsAreSavedOnBackAndReadByANewClient()
        {
            var s = new Session();
            s.Run("click ButtonSettings\nslide _musicVolumeSlider 0.25\nslide _soundVolumeSlider 0.75\nslide _sensitivitySlider 2\ntype _inputFieldNickname Ranger\nclick Setting/_buttonBack\nwait 0.2");
            // A new Session on the same SaveDir starts from the saved settings. The short wait
            // lets it load them before Settings reads volumes, sensitivity and nickname.
            var again = new Session(s.SaveDir);
            again.Run("wait 0.1");
            Assert.Equal("0.25 0.75 2 Ranger", again.Call(0, "Settings"));
        }

        [Fact]
        public void LastMatchScoreBecomesExperienceAcrossALevel()
        {
            var s = new Session();
            // A last score of 40 yields level 2 with 800 experience, and the last score reads 0
            // afterwards.
            Assert.Equal("2 800 0", s.Call(0, "AwardLastScore", 40));
            // The wait lets the rank panel update before the screen is read.
            Assert.Contains("Level 2", s.Run("wait 1.5\nscreen"));
        }
    }
}
