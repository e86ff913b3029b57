/*
 * Exercises single game components that the menu and match scripts do not reach, by calling
 * PartsProbe methods by name inside a peer and comparing the strings they return. Tests that need
 * a spawned player share one session built lazily by Match. Their probes therefore act on the same
 * character and camera and can see each other's effects. The other tests build their own Session.
 * Probe forwards a method name and arguments to a chosen peer, peer 0 when none is given.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    public class PartsTests
    {
        /// <summary>
        /// Shared by every test in the class; null until Match first runs.
        /// </summary>
        static Session _match;

        /// <summary>One client spawned as the first hero in a match, shared by the tests that need a player.</summary>
        static Session Match()
        {
            // Later callers get the same spawned player instead of spawning another one.
            if (_match != null) return _match;
            _match = new Session();
            _match.Run(Session.ToRoom + "\n" + Session.Spawn);
            return _match;
        }

        static string Probe(Session s, string method, params object[] args) => Probe(s, 0, method, args);
        /// <summary>
        /// The type is named as assembly:type so the peer can find PartsProbe, and the result is
        /// cast to string.
        /// </summary>
        static string Probe(Session s, int peer, string method, params object[] args)
            => (string)s.Host.Peers.All[peer].Call("Game.Tests:Game.Tests.PartsProbe", method, args);

        [Fact]
        public void TouchDeviceShowsTheOverlayAndItsPadButtonsAndListDriveThePlayer()
        {
            var s = new Session();
            // The whole script runs as client 2, started as a touch device, and the changed hero
            // button picks a different card, whose weapons WeaponViews later reads as SniperRifle,
            // Pistol and Knife.
            string match = s.Run("client 2 touch\n" + Session.ToRoom + "\n" + Session.Spawn.Replace("_button\n", "_button#2\n") + "\nscreen");
            Assert.Contains("== InterfaceManager/MobileInput\n  [ButtonRightMouse]\n== InterfaceManager/Tips\n  [Tab] Players", match);
            Assert.DoesNotContain("[,] Hero", match);
            // A touch client leaves the cursor unlocked and visible.
            Assert.Equal("None True", Probe(s, 1, "Cursor"));
            Assert.Equal("SniperRifle Pistol Knife", Probe(s, 1, "WeaponViews"));

            s.Call(1, "ListenForShots");
            s.Run("touch SecondWeapon\nwait 0.5\ntouch TouchPad 1\nwait 1.5");
            int shots = (int)s.Call(1, "Shots");
            // The touch-pad press fires repeatedly, and 40 to 51 shots bounds the fire rate. An
            // unchanged count half a second later shows that firing stopped once the press ended.
            Assert.InRange(shots, 40, 51);
            s.Run("wait 0.5");
            Assert.Equal(shots, (int)s.Call(1, "Shots"));

            // With the first weapon selected, the right-mouse touch button opens the scope
            // overlay.
            string scoped = s.Run("touch FirstWeapon\nwait 0.5\ntouch RightMouse\nwait 0.2\nscreen");
            Assert.Contains("== InterfaceManager/ScopeOverlay", scoped);
            Assert.Contains("== InterfaceManager/PlayerList", s.Run("touch PlayerList 1\nwait 0.5\nscreen"));
            // The player list stays open only around its touch and is gone a second later.
            Assert.DoesNotContain("PlayerList", s.Run("wait 1\nscreen"));
        }

        [Fact]
        public void MatchmakerShowsLoadingReloadsTheBootSceneOnQuitAndOnShutdownUnlessSwitchingRegion()
        {
            var s = new Session();
            s.Run("click _buttonStart\nwait 1");
            // Connecting shows the loading panel, while the lobby call only adds its attempt
            // message to the log.
            Probe(s, "Matchmaker", "connect");
            Assert.Contains("== InterfaceManager/Load", s.Run("wait 0.1\nscreen"));
            Probe(s, "Matchmaker", "lobby");
            Assert.Contains("[client1] Попытка подключения к лобби", s.Log);

            Probe(s, "Matchmaker", "quit");
            string log = s.Run("wait 0.5");
            Assert.Contains("[client1] Loading progress: ", log);
            Assert.Contains("[client1] Back to main scene", log);
            // Each Matchmaker call returns the events gathered since the previous call. Here those
            // come from quit: the Client scene reload, then state False.
            Assert.Equal("loaded Client state False", Probe(s, "Matchmaker", "shutdown"));
            s.Run("wait 0.1\nclick _buttonStart\nwait 1\nclick Region_eu");
            // These are the events the first shutdown caused: state False, then a reload of the
            // Client scene.
            Assert.Equal("state False loaded Client", Probe(s, "Matchmaker", "shutdown"));
            s.Run("wait 0.1");
            // An empty call only collects events: the shutdown made after choosing a region
            // changed the state but loaded no scene.
            Assert.Equal("state False", Probe(s, "Matchmaker", ""));
        }

        [Fact]
        public void RagdollFallsWithTheImpactAndStandsAgain()
        {
            var s = Match();
            Probe(s, "Ragdoll", "fall");
            s.Run("wait 0.5");
            string[] fallen = Probe(s, "Ragdoll", "").Split(' ');
            // A falling ragdoll's hips stop being kinematic and, after half a second, sit with
            // local y between -2 and -0.5 and z between 1 and 2 (fields 3 and 4).
            Assert.Equal(new[] { "Falling", "False" }, fallen[..2]);
            Assert.InRange(float.Parse(fallen[3]), -2f, -0.5f);
            Assert.InRange(float.Parse(fallen[4]), 1f, 2f);
            // Standing restores kinematic hips at the local origin.
            Assert.Equal("Standing True 0.0 0.0 0.0", Probe(s, "Ragdoll", "stand"));
        }

        [Fact]
        public void SceneCameraOrbitsWithMouseLookAndZoomUntilTurnedOffAndASignFacesTheMainCamera()
        {
            var s = Match();
            Probe(s, "Orbit", "on");
            s.Run("wait 0.1");
            // Turning the orbit on puts the camera 6 units from the target at heading 0.
            Assert.Equal("6.0 0", Probe(s, "Orbit", ""));
            s.Run("axis Mouse X 45 0.04\nwait 0.1");
            // Mouse X at 45 for 0.04 seconds turns the heading to 90.
            Assert.Equal("6.0 90", Probe(s, "Orbit", ""));
            s.Run("axis Mouse ScrollWheel -0.2 0.02\nwait 1");
            // Scrolling down moves the camera out to 7 units, and the off call still reports that
            // state.
            Assert.Equal("7.0 90", Probe(s, "Orbit", "off"));
            s.Run("axis Mouse X 45 0.04\naxis Mouse ScrollWheel 0.2 0.02\nwait 0.5");
            // With orbiting off, further mouse and scroll input leave distance and heading
            // unchanged.
            Assert.Equal("7.0 90", Probe(s, "Orbit", ""));

            Assert.NotEqual("0", Probe(s, "Sign"));
            s.Run("wait 0.1");
            // The first call creates the sign, which only faces the camera after the frames that
            // follow.
            Assert.Equal("0", Probe(s, "Sign"));
        }

        [Fact]
        public void SkyboxDropdownSetsTheSkyAndTheRotatorTurnsIt()
        {
            var s = new Session();
            s.Run("pick Skybox 2\nclick RotateSky\nwait 1");
            // Each field pairs the sky's rotation with Time.time: 1.00 at one second, then 2.00 at
            // two seconds after the second click.
            Assert.Equal("SkyboxNight 1.00 1.00", Probe(s, "Sky"));
            s.Run("click RotateSky\nwait 1");
            Assert.Equal("SkyboxNight 1.00 2.00", Probe(s, "Sky"));
        }

        [Fact]
        public void MoversFollowTheirPathsTheExamplePlayerMovesAndTurnsAndTheLauncherFiresOnReturn()
        {
            var s = new Session();
            Probe(s, "BuildMovers");
            s.Run("axis Vertical 1 1\nkey Return\nwait 1\naxis Mouse X 45 0.02\nwait 0.02");
            // The lift's poses go from y 0 to y 8 over 4 seconds, so after about a second it is at
            // y 2. The launcher faces +x after its 90 degree turn, and the gravity-free shell has
            // moved from x 0 to 10. The other values are exact to one decimal, so any change in a
            // mover's path or the hero's controller shows here.
            Assert.Equal("platform 2.6 28.5 4.3 | lift 10.0 2.0 0.0 | hero -10.0 0.1 9.4 90 | shells 10.0 1.0 -10.0", Probe(s, "Movers"));
        }

        [Fact]
        public void SoundsPlayAtTheSoundVolumeDropOnesTooSoonAndStepFasterWithSpeed()
        {
            var s = Match();
            Assert.Equal("Click:0.45", Probe(s, "PlaySound"));
            Assert.Equal("Click:0.45", Probe(s, "PlaySound"));
            s.Run("wait 0.1");
            // The second immediate play is not recorded, while one made 0.1 seconds later is.
            Assert.Equal("Click:0.45 Click:0.45", Probe(s, "PlaySound"));

            // Reads the _runSound count from the Steps probe's name:count list.
            int Steps() => int.Parse(Regex.Match(Probe(s, "Steps"), @"_runSound:(\d+)").Groups[1].Value);
            int before = Steps();
            s.Run("axis Horizontal 1 1\nwait 1");
            int fast = Steps() - before;
            s.Run("axis Horizontal 0.3 1\nwait 1");
            Assert.InRange(fast, 15, 18);
            // Full input gives 15 to 18 run sounds in a second, and input 0.3 must give at least 5
            // but at least 3 fewer.
            Assert.InRange(Steps() - before - fast, 5, fast - 3);
            s.Run("key Space\nwait 1");
            // The single jump sound is grouped last because it was played last.
            Assert.EndsWith("_jumpSound:1", Probe(s, "Steps"));
        }

        [Fact]
        public void LorvoCharacterPlaysItsAnimationAndRotaterTurns()
        {
            var s = new Session();
            Assert.Equal("True", Probe(s, "Lorvo"));
            s.Run("wait 1");
            // Rotater was given 45 degrees per second, and after a second its yaw reads 315.
            Assert.Equal("315", Probe(s, "Rotater"));
        }

        [Fact]
        public void PlayerSkinCachesItsRenderersOwnMaterial()
        {
            Assert.Equal("0 True", Probe(Match(), "Skin"));
        }

        [Fact]
        public void EditorOnlyPartsDoNothingAtPlayTime()
        {
            var s = new Session();
            Probe(s, "BuildEditorParts");
            s.Run("wait 0.1");
            // At play time the drawer leaves the Gizmos color white and the matrix at identity.
            Assert.Equal("RGBA(1.000, 1.000, 1.000, 1.000) True", Probe(s, "Gizmos"));
        }
    }
}
