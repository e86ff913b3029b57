/*
 * Runs the menu flow end to end: sign-in, lobby list and join, match creation, popups, loading,
 * settings, promo codes, rank panel and language. Each test drives a Session with scripts and
 * reads the screen dump or the log, and calls MenuProbe inside a peer through Menu to feed or read
 * state the scripts can't reach. A Session given an earlier SaveDir starts from that run's saved
 * progress, which is how once-only rewards are checked across runs.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    public class MenuJobTests
    {
        /// <summary>
        /// The steps from the start screen into the lobby; the waits let sign-in and the lobby
        /// screen finish first.
        /// </summary>
        const string Lobby = "wait 0.1\nclick _buttonStart\nwait 1";

        /// <summary>
        /// peer indexes Host.Peers.All as it stands when called, so it follows the order in which
        /// the peers were created.
        /// </summary>
        static object Menu(Session s, int peer, string method, params object[] args) => s.Host.Peers.All[peer].Call("Game.Tests:Game.Tests.MenuProbe", method, args);
        /// <summary>
        /// The part is escaped, so it is counted as literal text.
        /// </summary>
        static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

        [Fact]
        public void StartSignsInOnceAndShowsTheLobbyOrThePopupWhenTheMasterIsDown()
        {
            string log = new Session().Run(Lobby + "\nscreen");
            Assert.Equal(1, Count(log, "Signed in as guest"));
            Assert.Contains("== InterfaceManager/Lobby", log);
            // With the master off, pressing start shows the error popup in place of the lobby.
            Assert.Contains("== InterfaceManager/ErrorPopup\n  Unknown error occurred", new Session().Run("wait 0.1\nmaster off\nclick _buttonStart\nscreen"));
        }

        [Fact]
        public void CommunityButtonGivesItsExperienceOnceAcrossRunsAndOpensTheLinkEachTime()
        {
            var s = new Session();
            string log = s.Run("wait 0.1\nclick _buttonTelegram\nclick _buttonTelegram") + new Session(s.SaveDir).Run("wait 0.1\nclick _buttonTelegram\nscreen");
            Assert.Equal(3, Count(log, "OpenURL https://community.example/invite"));
            // Three clicks over two runs open the link three times, yet the saved progress gets
            // its 1000 experience once, giving Level 2.
            Assert.Contains("Level 2\n  1000\n", log);
        }

        [Fact]
        public void LobbyShowsARoomMadeWhileItIsOpenAndJoinEntersIt()
        {
            var s = new Session();
            s.Run("client 2\n" + Lobby + "\nclient 1\n" + Session.ToRoom + "\nclient 2");
            // The room client 1 made after client 2 opened the lobby appears there with its mode
            // and 1 of 6 players.
            Assert.Contains("Point Capture\n  1/6", s.Run("screen"));
            Assert.Contains("== InterfaceManager/ChoseTeam", s.Run("click _buttonJoin\nwait 2\nscreen"));
        }

        [Fact]
        public void LobbySortsByPlayersAndItsButtonsCheckVersionAndFreePlaces()
        {
            var s = new Session();
            s.Run(Session.ToRoom + "\nclient 2\n" + Lobby);
            // The master's room is listed first, so the made-up room is named Made1.
            Menu(s, 2, "ListRooms", true, new[] { "3/8 1.0" });
            // Made1 with 3 players is listed above the real room with 1.
            Assert.Matches(@"Made1\n  Terminal\n  Free\n  3/8\n  1\.0\n  \[_buttonJoin\]\n  Room_\d+", s.Run("screen"));
            Menu(s, 2, "SetVersion", "0.9");
            // Once the local version is 0.9, joining a 1.0 room fails with the mismatch message.
            Assert.Contains("Application version mismatch", s.Run("click _buttonJoin\nscreen"));
            Menu(s, 2, "ListRooms", false, new[] { "6/6 1.0", "6/6 1.0", "6/6 1.0", "6/6 1.0", "1/8 0.9" });
            // With only full rooms and a 0.9 room listed, the create-room button finds no room to
            // enter.
            Assert.Contains("There are no rooms available to connect.", s.Run("click _buttonCreateRoom\nscreen"));
            Menu(s, 2, "ListRooms", true, new[] { "6/6 1.0", "6/6 1.0", "6/6 1.0", "6/6 1.0" });
            // With the master's room back in the list beside the full ones, the same button enters
            // it.
            Assert.Contains("== InterfaceManager/ChoseTeam", s.Run("click _buttonCreateRoom\nwait 2\nscreen"));
        }

        [Fact]
        public void ADeniedJoinShowsThePopupEachTime()
        {
            var s = new Session();
            s.Run("wait 0.1");
            // Set on client 1 before it creates its room, so client 2's join is refused.
            Menu(s, 0, "SetPassword", "secret");
            s.Run(Session.ToRoom + "\nclient 2\n" + Lobby);
            Assert.Contains("== InterfaceManager/ErrorPopup\n  Unknown error occurred", s.Run("click _buttonJoin\nscreen"));
            // A second try after 4 s shows the popup again.
            Assert.Contains("== InterfaceManager/ErrorPopup\n  Unknown error occurred", s.Run("wait 4\nclick _buttonJoin\nscreen"));
        }

        [Fact]
        public void BackOnTheMenuADeniedJoinByHashShowsOnePopupAndTheNextCreatedRoomIsEntered()
        {
            var s = new Session();
            s.Run("wait 0.1");
            Menu(s, 0, "SetPassword", "secret");
            s.Run(Session.ToRoom + "\nclient 2\n" + Session.ToRoom + "\n" + Session.Spawn + "\nkey P\nwait 0.1\nclick ButtonQuit\nwait 1\nclick _buttonStart\nwait 1");
            // Only log lines after this point are counted.
            int from = s.Log.Count;
            Menu(s, 2, "JoinByHash");
            // The refused join by hash, made back on the menu after quitting a room, logs exactly
            // one ShowError.
            Assert.Equal(1, Count(string.Join("\n", s.Log.Skip(from)), "ShowError"));
            // The lobby is already open, so the start step is dropped from ToRoom.
            Assert.Contains("== InterfaceManager/ChoseTeam", s.Run("wait 4\n" + Session.ToRoom.Replace("click _buttonStart\nwait 1\n", "") + "\nscreen"));
        }

        [Fact]
        public void CreateMatchNamesEachMissingChoiceAndAFailedStartHidesTheLoadingScreen()
        {
            var s = new Session();
            s.Run(Lobby + "\nclick _buttonCreateRoom");
            Assert.Contains("Match type is not selected", s.Run("click _buttonCreateMatch\nscreen"));
            Assert.Contains("Map is not selected", s.Run("click Modes/MatchViewInfo(Clone)/_button\nclick _buttonCreateMatch\nscreen"));
            // Each missing choice is named in the order mode, map, players count.
            Assert.Contains("Players count is not selected", s.Run("click Maps/MatchViewInfo(Clone)/_button\nclick _buttonCreateMatch\nscreen"));
            string failed = s.Run("click Players6\nmaster off\nclick _buttonCreateMatch\nscreen");
            Assert.Contains("Room start failed", failed);
            // A failed start reports it and leaves no loading screen behind.
            Assert.DoesNotContain("InterfaceManager/Load", failed);
        }

        [Fact]
        public void ErrorPopupStaysItsTimeThenHides()
        {
            var s = new Session();
            s.Run(Lobby + "\nclick _buttonCreateRoom\nclick _buttonCreateMatch");
            Assert.Contains("ErrorPopup", s.Run("wait 3.4\nscreen"));
            // The popup is still up at 3.4 s and gone by 3.9 s.
            Assert.DoesNotContain("ErrorPopup", s.Run("wait 0.5\nscreen"));
        }

        [Fact]
        public void LoadingScreenCyclesItsDotsAndHidesAfterItsTimeOut()
        {
            var s = new Session();
            Assert.Contains("== InterfaceManager/Load\n  Loading.\n", s.Run(Lobby + "\nclick ButtonConnect\nscreen"));
            // One dot at first, two after 0.3 s.
            Assert.Contains("Loading..\n", s.Run("wait 0.3\nscreen"));
            // After 30 s the loading screen has hidden itself.
            Assert.DoesNotContain("Loading", s.Run("wait 30\nscreen"));
        }

        [Fact]
        public void MusicFollowsTheSliderInBothScenesAndTheNicknameIsHiddenInARoom()
        {
            var s = new Session();
            s.Run("wait 0.1\nclick ButtonSettings\nslide _musicVolumeSlider 0.2");
            // The slider at 0.2 gives 0.1 in the menu.
            Assert.Equal("0.1", Menu(s, 0, "Music"));
            Assert.True((bool)Menu(s, 0, "NicknameShown"));
            s.Run("click Setting/_buttonBack\n" + Session.ToRoom + "\n" + Session.Spawn);
            // In the room the same 0.2 gives 0.01, and 0.8 gives 0.04.
            Assert.Equal("0.01", Menu(s, 0, "Music"));
            s.Run("click Tips/_settings/_settings\nslide _musicVolumeSlider 0.8");
            Assert.Equal("0.04", Menu(s, 0, "Music"));
            // In the room the nickname field is hidden.
            Assert.False((bool)Menu(s, 0, "NicknameShown"));
        }

        [Fact]
        public void TheRankPanelOpensAtTheVoteWithTheScoreAsExperienceAcrossATier()
        {
            var s = new Session();
            s.Run(Session.ToRoom);
            Menu(s, 0, "SetLastScore", 1000);
            s.Room.Call("Game.Tests:Game.Tests.MenuProbe", "Vote", true);
            // With a last score of 1000, the vote's rank panel shows Level 27 with 20000 and
            // 21250.
            Assert.Contains("Level 27\n  20000\n  21250", s.Run("wait 1\nscreen"));
            Assert.True((bool)Menu(s, 0, "RankPanelShown"));
            s.Room.Call("Game.Tests:Game.Tests.MenuProbe", "Vote", false);
            s.Run("wait 0.2");
            // Ending the vote hides the panel within 0.2 s.
            Assert.False((bool)Menu(s, 0, "RankPanelShown"));
        }

        [Fact]
        public void APromoCodeRewardsOnceAndUsedUnknownOrEmptyCodesShowTheirErrors()
        {
            var s = new Session();
            Assert.Matches(@"Level 3\n[\s\S]*Promo code activated!", s.Run("wait 0.1\ntype promoCodeInput LEVELUP\nclick redeemButton\nscreen"));
            var again = new Session(s.SaveDir);
            // A new run on the same save, with the code in lower case, shows it as used and the
            // level unchanged at 3.
            string used = again.Run("wait 0.1\ntype promoCodeInput levelup\nclick redeemButton\nscreen");
            Assert.Contains("Level 3", used);
            Assert.Contains("This promo code has already been used!", used);
            Assert.Contains("Promo code not found!", again.Run("type promoCodeInput nope\nclick redeemButton\nscreen"));
            // Typing nothing leaves the field empty, which gives its own message.
            Assert.Contains("Enter promo code!", again.Run("type promoCodeInput\nclick redeemButton\nscreen"));
        }

        [Fact]
        public void TipButtonsOpenTheirScreensAndTheControlsShowTheEnglishImage()
        {
            var s = new Session();
            s.Run(Session.ToRoom + "\n" + Session.Spawn);
            Assert.Contains("== InterfaceManager/Character", s.Run("click Tips/_choseCharatcer/_choseCharatcer\nscreen"));
            Assert.Contains("== InterfaceManager/ChoseTeam", s.Run("click Tips/_choseTeam/_choseTeam\nscreen"));
            Assert.Contains("== InterfaceManager/Quit", s.Run("click Tips/_exit/_exit\nscreen"));
            Assert.Contains("== InterfaceManager/Setting", s.Run("click Tips/_settings/_settings\nclick ButtonControls\nscreen"));
            // The controls screen shows the English image by default.
            Assert.Equal("en", Menu(s, 0, "ControlImage"));
        }

        [Fact]
        public void WithRussianTheMenuShowsItsRussianTexts()
        {
            var s = new Session();
            string start = s.Run("lang ru\nclient 2\nwait 0.1\nclick ButtonSettings\nclick ButtonControls\nscreen");
            Assert.Contains("Уровень 1", start);
            // The language was set before client 2 was created, so that client shows the Russian
            // level text and controls image.
            Assert.Equal("ru", Menu(s, 1, "ControlImage"));
            s.Run("click ButtonControls\nclick Setting/_buttonBack\n" + Lobby + "\nclick _buttonCreateRoom\nclick ButtonConnect");
            string screen = s.Run("click Modes/MatchViewInfo(Clone)/_button\nclick _buttonCreateMatch\nscreen");
            // Each of these Russian texts must appear on the create-match screen or its error.
            foreach (string text in new[] { "Создать комнату", "Захват точек", "Стройка", "Загрузка", "Карта не выбрана" }) Assert.Contains(text, screen);
        }
    }
}
