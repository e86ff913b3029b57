/*
 * End-to-end combat tests that drive a Session with text command scripts (client switches, clicks,
 * keys, mouse holds, axis moves, waits and screen dumps), then check the outcome through
 * CombatProbe calls made on the server room (peer 0) or on a numbered client. Start picks a hero
 * and a team and enters the room; Join brings another client in the same way and then hands the
 * commands back to client 1. Damage is read from the log's [DamageNumber] lines, HUD text from
 * screen dumps, and health, score or held weapon from probes, so several tests compare the
 * server's view with a client's.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    public class CombatTests
    {
        /// <summary>
        /// The blue dummy, found by name through GameObject.Find in CombatProbe; its health starts
        /// at 1000, which the damage assertions subtract from.
        /// </summary>
        const string Dummy = "TrainingDummy_Blue";

        /// <summary>
        /// Rewrites Session.Spawn so that "_blue" becomes the team and the "_button" line gets
        /// "#hero" appended, turning the one spawn script into a pick of hero and side; it only
        /// works if Spawn contains those exact substrings.
        /// </summary>
        static string Hero(int hero, string team) => Session.Spawn.Replace("_blue", team).Replace("_button\n", $"_button#{hero}\n");

        /// <summary>
        /// Client 1 enters the room and spawns, so every test starts with client 1 as the commands'
        /// current client.
        /// </summary>
        static Session Start(int hero, string team = "_blue")
        {
            var s = new Session();
            s.Run(Session.ToRoom + "\n" + Hero(hero, team));
            return s;
        }

        static void Join(Session s, int hero, string team) => Join(s, 2, hero, team);

        /// <summary>
        /// Switches to the given client, starts, waits, joins, spawns and ends with "client 1", so
        /// commands after a Join again act for client 1.
        /// </summary>
        static void Join(Session s, int client, int hero, string team) => s.Run($"client {client}\nclick _buttonStart\nwait 1\nclick _buttonJoin\nwait 3\n" + Hero(hero, team) + "\nclient 1");

        /// <summary>
        /// Peer 0 is the server room and any other number is that client; the probe method is
        /// looked up by name in the test assembly and runs inside that peer, returning a boxed
        /// value that callers cast.
        /// </summary>
        static object On(Session s, int client, string method, params object[] args)
            => (client == 0 ? s.Room : s.Host.Client(client)).Call("Game.Tests:Game.Tests.CombatProbe", method, args);

        /// <summary>Turns client's player (the commands' current client) to face who.</summary>
        static string Turn(Session s, int client, string who) => $"axis Mouse X {((float)On(s, client, "TurnTo", who)).ToString(CultureInfo.InvariantCulture)}\nwait 0.1";

        /// <summary>
        /// Collects every damage or heal number the log prints, e.g. "[DamageNumber] 15" gives 15;
        /// the order follows the log.
        /// </summary>
        static int[] Numbers(string log) => Regex.Matches(log, @"\[DamageNumber\] (\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();

        [Fact]
        public void RifleDamagesTheDummyOnTheServerAndReloadsFromTheReserve()
        {
            var s = Start(1);
            Assert.Contains("30 / 120", s.Run("key R\nwait 0.2\nscreen"));
            string log = s.Run(Turn(s, 1, Dummy) + "\nmouse 0 1\nwait 1\nscreen");
            int[] hits = Numbers(log);
            // The rifle is held for one second, so about ten shots land, each of 12 to 18.
            Assert.InRange(hits.Length, 9, 11);
            Assert.All(hits, h => Assert.InRange(h, 12, 18));
            Assert.Equal(1000 - hits.Sum(), On(s, 0, "Health", Dummy));
            // The same health on the server and on client 1 shows the damage is applied on the
            // server and replicated.
            Assert.Equal(1000 - hits.Sum(), On(s, 1, "Health", Dummy));
            // Each hit used one round, e.g. ten hits leave "20 / 120"; the reload then moves ten
            // from the reserve, giving "30 / 110".
            Assert.Contains($"{30 - hits.Length} / 120", log);
            Assert.Contains($"30 / {120 - hits.Length}", s.Run("key R\nwait 0.2\nscreen"));
        }

        [Fact]
        public void MinigunSpinsUpBeforeItFiresAndTheFlamethrowerFiresWhileHeld()
        {
            var s = Start(3);
            string spin = s.Run(Turn(s, 1, Dummy) + "\nmouse 0 0.3\nwait 0.2");
            // While the minigun spins up the player cannot jump and no damage is dealt during the
            // first 0.4 seconds.
            Assert.False((bool)On(s, 1, "CanJump"));
            Assert.Empty(Numbers(spin + s.Run("wait 0.2")));
            Assert.True((bool)On(s, 1, "CanJump"));
            Assert.NotEmpty(Numbers(s.Run("mouse 0 1\nwait 1")));
            int fire = Numbers(s.Run("key Alpha2\nwait 0.6\nmouse 0 0.5\nwait 1")).Length;
            // Alpha2 switches to the flamethrower, which deals 4 to 6 hits over a half-second
            // hold.
            Assert.InRange(fire, 4, 6);
        }

        [Fact]
        public void PistolCountsDownOneCounterWithoutReloading()
        {
            var s = Start(2);
            string log = s.Run("key Alpha2\nwait 0.6\n" + Turn(s, 1, Dummy) + "\nmouse 0 0.3\nwait 0.5\nkey R\nwait 0.2\nscreen");
            Assert.Single(Numbers(log));
            // One shot and a press of R leave a single counter of 119: the pistol has no magazine
            // to refill.
            Assert.Contains("\n  119\n", log);
        }

        [Fact]
        public void ScopeZoomsAndItsChargeRaisesTheShotsDamage()
        {
            var s = Start(2);
            string log = s.Run(Turn(s, 1, Dummy) + "\nmouse 1 1\nwait 1\nscreen");
            Assert.Contains("== InterfaceManager/ScopeOverlay", log);
            // Holding the right button for a second shows the scope overlay and narrows the field
            // of view to 20; firing leaves the scope.
            Assert.Equal(20f, On(s, 1, "Fov"));
            Assert.InRange(Numbers(s.Run("mouse 0\nwait 0.1")).Single(), 145, 155);
            Assert.NotEqual(20f, On(s, 1, "Fov"));
        }

        [Fact]
        public void ScopeChargeGoesFromItsMinimumWithoutAimToItsMaximumWhenFull()
        {
            var s = Start(2);
            // A shot without aiming deals the charge's minimum of 50; three seconds of aim deal
            // its maximum of 250.
            Assert.Equal(50, Numbers(s.Run(Turn(s, 1, Dummy) + "\nmouse 0\nwait 1.1")).Single());
            Assert.Equal(250, Numbers(s.Run("mouse 1 3\nwait 2.5\nmouse 0\nwait 0.1")).Single());
        }

        [Fact]
        public void HealingRayHealsATeammateBehindAnEnemyAtItsInterval()
        {
            var s = Start(4);
            Join(s, 1, "_blue");
            On(s, 1, "Place", 0f, -21f);
            On(s, 2, "Place", 0f, -15f);
            s.Run("wait 0.2");
            string log = s.Run(Turn(s, 1, "2") + "\nmouse 0 3.1\nwait 3.1");
            // Three heals in 3.1 seconds mean one every second or so.
            Assert.Equal(new[] { 10, 10, 10 }, Numbers(log));
            // Three heals of 10 over the maximum of 150, less the decay of the extra health (75 over 15 s).
            Assert.Equal(165, On(s, 0, "Health", "2"));
        }

        [Fact]
        public void ProjectilesHurtTheDummyButNotATeammate()
        {
            var s = Start(5, "_red");
            Join(s, 1, "_red");
            int[] nail = Numbers(s.Run(Turn(s, 1, "TrainingDummy_Red") + "\nmouse 0\nwait 1"));
            Assert.Equal(1000 - nail.Single(), On(s, 0, "Health", "TrainingDummy_Red"));
            s.Run(Turn(s, 1, "2") + "\naxis Mouse Y -6.2\nwait 0.1\nmouse 0\nwait 1");
            // The nail hits the red dummy, but a shot aimed down at a red teammate leaves them at
            // the full 150.
            Assert.Equal(150, On(s, 0, "Health", "2"));
        }

        [Fact]
        public void RocketDamageFallsOffWithDistanceAndHurtsItsShooterInPartOnlyWhenNear()
        {
            var s = Start(1);
            int hit = Numbers(s.Run(Turn(s, 1, Dummy) + "\nkey Alpha2\nwait 0.6\nmouse 0\nwait 0.5")).Single();
            // From the spawn the rocket reaches the dummy with falloff, and the shooter stays
            // unhurt at 150.
            Assert.InRange(hit, 13, 89);
            Assert.Equal(1000 - hit, On(s, 0, "Health", Dummy));
            Assert.Equal(150, On(s, 0, "Health", "1"));
            On(s, 1, "Place", 0f, -20f);
            s.Run(Turn(s, 1, Dummy) + "\nmouse 0\nwait 0.5");
            // Placed near the dummy, the shooter takes part of the blast: between 1 and 54 damage.
            Assert.InRange((int)On(s, 0, "Health", "1"), 150 - 54, 149);
        }

        [Fact]
        public void KnifeHurtsTheDummyInReachAndAMissLeavesAPooledDecal()
        {
            var s = Start(1);
            On(s, 1, "Place", 0f, -19.3f);
            int hit = Numbers(s.Run("key Alpha3\nwait 0.6\n" + Turn(s, 1, Dummy) + "\nmouse 0\nwait 0.7")).Single();
            // Placed within reach, the knife hits once for 35 to 45.
            Assert.InRange(hit, 35, 45);
            Assert.Equal(1000 - hit, On(s, 0, "Health", Dummy));
            Assert.Empty(Numbers(s.Run("axis Mouse X 90\naxis Mouse Y -20\nwait 0.1\nmouse 0\nwait 0.2")));
            // Turning 90 right and down makes a miss that leaves one active HitDecal from the
            // pool, gone again after a second.
            Assert.Equal(1, On(s, 1, "Pooled", "HitDecal"));
            s.Run("wait 1");
            Assert.Equal(0, On(s, 1, "Pooled", "HitDecal"));
        }

        [Fact]
        public void NumberKeysAndTheWheelSwitchWeaponsSeenOnEveryPeer()
        {
            var s = Start(1);
            Join(s, 1, "_red");
            // Alpha2 then Alpha1 quickly shows the rocket launcher's "4 / 16", and the other
            // client sees it held; the waits of 0.5 let a switch finish.
            Assert.Contains("4 / 16", s.Run("key Alpha2\nwait 0.1\nkey Alpha1\nwait 0.1\nscreen"));
            Assert.Equal("RocketLauncher(Clone)", On(s, 2, "Held", "1"));
            // The wheel selects the knife, which puts no ammo counter in the HUD ahead of the
            // tips.
            Assert.DoesNotContain(" / ", s.Run("wait 0.5\naxis Mouse ScrollWheel 1\nwait 0.1\nscreen").Split("== InterfaceManager/Tips")[0]);
            Assert.Equal("Knife(Clone)", On(s, 0, "Held", "1"));
            Assert.Contains("30 / 120", s.Run("wait 0.5\nkey Alpha1\nwait 0.1\nscreen"));
            Assert.Equal("Rifle(Clone)", On(s, 2, "Held", "1"));
        }

        [Fact]
        public void HealthRegeneratesBelowTheMaximumUpToIt()
        {
            var s = Start(1);
            s.Run("wait 1");
            int full = (int)On(s, 0, "Health", "1");
            On(s, 0, "Hurt", "1", 40);
            s.Run("wait 2");
            // Hurt by 40 from 150, the player regenerates from 110 to 114 in two seconds.
            Assert.Equal(new[] { 150, 114 }, new[] { full, (int)On(s, 0, "Health", "1") });
            Assert.Contains("  114\n", s.Run("screen"));
            s.Run("wait 20");
            // Twenty seconds later health has stopped at the maximum of 150 rather than going
            // over.
            Assert.Equal(150, On(s, 0, "Health", "1"));
        }

        [Fact]
        public void AKillScoresShowsInTheFeedAndTheVictimRespawnsAtItsSide()
        {
            var s = Start(1);
            Join(s, 1, "_red");
            s.Run("client 2");
            On(s, 2, "Place", 2f, -18f);
            s.Run("wait 0.2");
            string log = s.Run("client 1\n" + Turn(s, 1, "2") + "\nmouse 0 1.5\nwait 1.5\nscreen\nclient 2\nscreen\nclient 1");
            Assert.Equal(1, On(s, 0, "Score", "1"));
            string[] feed = log.Split("== InterfaceManager/KillFeed\n").Skip(1).Select(f => string.Join("\n", f.Split('\n').Take(2))).ToArray();
            Assert.Equal(2, feed.Length);
            // Both clients' screens show the same first two kill feed lines.
            Assert.Equal(feed[0], feed[1]);
            // The victim's kill info names the killer from the feed's first line and shows 150.
            Assert.Contains("== InterfaceManager/InfoKill\n  " + feed[0].Split('\n')[0].Trim() + "\n  150", log);
            Assert.Contains("[client2] [YG2] An interstitial ad", s.Run("wait 3.5"));
            s.Run("wait 3");
            Assert.Equal(150, On(s, 0, "Health", "2"));
            // After the ad and the respawn delay the victim is back at 150 with z at 24.00, its
            // side's spawn.
            Assert.EndsWith(" 24.00)", (string)On(s, 0, "Position", "2"));
        }

        [Fact]
        public void AFlameSetsAPlayerBurningUntilItEndsAndABurnKillCreditsTheShooter()
        {
            var s = Start(3);
            Join(s, 1, "_red");
            On(s, 2, "Place", 2f, -20f);
            s.Run("wait 0.5");
            s.Run("key Alpha2\nwait 0.6\n" + Turn(s, 1, "2") + "\nmouse 0\nwait 0.1");
            Assert.Equal(1, On(s, 0, "Burning", "2"));
            On(s, 0, "Hurt", "2", (int)On(s, 0, "Health", "2") - 1);
            s.Run("wait 1");
            // The flame leaves one effect on the victim; brought to 1 health, the burn kills it
            // within a second and credits client 1.
            Assert.Equal(1, On(s, 0, "Score", "1"));
        }

        [Fact]
        public void PickupsAreTakenOnlyWhenNeededHideAndComeBack()
        {
            var s = Start(1);
            s.Run("key Alpha2\nwait 0.6");
            On(s, 1, "Place", 2f, -21f);
            s.Run("wait 0.2");
            On(s, 1, "Place", -2f, -21f);
            s.Run("wait 0.2");
            // At full health, walking over both pickups leaves them shown.
            Assert.True((bool)On(s, 1, "Shown", "HealthPickup_Blue") && (bool)On(s, 1, "Shown", "AmmoPickup_Blue"));
            On(s, 0, "Hurt", "1", 100);
            On(s, 1, "Place", 2f, -24f);
            s.Run("wait 0.2");
            On(s, 1, "Place", 2f, -21f);
            s.Run("wait 0.2");
            // At 50 health the health pickup heals to 125 to 127 and hides until twenty seconds
            // later.
            Assert.InRange((int)On(s, 0, "Health", "1"), 125, 127);
            Assert.False((bool)On(s, 1, "Shown", "HealthPickup_Blue"));
            s.Run("wait 20");
            Assert.True((bool)On(s, 1, "Shown", "HealthPickup_Blue"));
        }

        [Fact]
        public void TheClosetHealsAHurtPlayerAndRefillsItsAmmo()
        {
            var s = Start(1);
            s.Run("mouse 0 0.5\nwait 0.6\nkey R\nwait 0.2");
            On(s, 0, "Hurt", "1", 100);
            On(s, 1, "Place", -4.5f, -24f);
            // After shooting and reloading, standing in the closet restores both 150 health and
            // the full "30 / 120".
            Assert.Contains("  150\n  Ping: 40ms\n  30 / 120\n", s.Run("wait 0.3\nscreen"));
        }

        [Fact]
        public void TheHeavysMinigunTakesAmmoFromThePickupAndTheCloset()
        {
            var s = Start(3);
            // The minigun's one-second burst leaves a counter from 100 to 119, which the pickup
            // refills to 120 and then hides.
            Assert.Matches(@"\n  1[01]\d\n", s.Run(Turn(s, 1, Dummy) + "\nmouse 0 1\nwait 1\nscreen"));
            On(s, 1, "Place", -2f, -21f);
            Assert.Contains("\n  120\n", s.Run("wait 0.3\nscreen"));
            Assert.False((bool)On(s, 1, "Shown", "AmmoPickup_Blue"));
            Assert.DoesNotContain("\n  120\n", s.Run(Turn(s, 1, Dummy) + "\nmouse 0 1\nwait 1\nscreen"));
            On(s, 1, "Place", -4.5f, -24f);
            // The closet refills the minigun even while the ammo pickup is hidden.
            Assert.Contains("\n  120\n", s.Run("wait 0.3\nscreen"));
        }

        [Fact]
        public void ALateJoinerSeesTheRayAndTheFlameStartAndStop()
        {
            var s = Start(4);
            Join(s, 3, "_blue");
            On(s, 1, "Place", 0f, -21f);
            On(s, 2, "Place", 3f, -18f);
            On(s, 0, "Hurt", "2", 100);
            string log = s.Run("client 3\nclick _buttonStart\nwait 1\nclick _buttonJoin\nwait 3\nclient 1");
            log += s.Run(Turn(s, 1, "2") + "\nmouse 0 1\nwait 0.5");
            // Client 3 joins after both players spawned and still sees the healing ray's particle
            // while held and not after.
            Assert.Contains("_healingParticle", (string)On(s, 3, "Playing", "1"));
            log += s.Run("wait 1");
            Assert.DoesNotContain("_healingParticle", (string)On(s, 3, "Playing", "1"));
            log += s.Run("client 2\nkey Alpha2\nwait 0.6\nmouse 0 0.5\nwait 0.3");
            Assert.Equal("_muzzleParticle", On(s, 3, "Playing", "2"));
            log += s.Run("wait 0.5\nclient 1");
            // The flame's muzzle particle plays only while fired; no exception is logged on the
            // way.
            Assert.Equal("", On(s, 3, "Playing", "2"));
            Assert.DoesNotContain("Exception", log);
        }

        [Fact]
        public void TheHealingShellHealsATeammateAndAnEnemyHitHealsTheHurtShooter()
        {
            var s = Start(4);
            Join(s, 1, "_blue");
            On(s, 1, "Place", 5f, -21f);
            On(s, 2, "Place", 5f, -17f);
            On(s, 0, "Hurt", "2", 100);
            On(s, 0, "Hurt", "1", 50);
            s.Run("wait 0.2");
            s.Run(Turn(s, 1, "2") + "\nkey Alpha2\nwait 0.6");
            int before = (int)On(s, 0, "Health", "2");
            Assert.Equal(new[] { 15 }, Numbers(s.Run("mouse 0\nwait 1")));
            // The shell heals the teammate by 15, seen alike on all three peers; the two extra
            // allow for regeneration.
            Assert.All(new[] { 0, 1, 2 }, peer => Assert.InRange((int)On(s, peer, "Health", "2"), before + 15, before + 17));
            before = (int)On(s, 0, "Health", "1");
            int hit = Numbers(s.Run(Turn(s, 1, Dummy) + "\nwait 0.5\nmouse 0\nwait 1")).Single();
            Assert.Equal(1000 - hit, On(s, 0, "Health", Dummy));
            // Hitting the dummy heals the hurt shooter by the same 15 to 17.
            Assert.InRange((int)On(s, 0, "Health", "1"), before + 15, before + 17);
        }

        [Fact]
        public void ADeadPlayerCyclesTheViewThroughTeammatesAndCameraPointsBeforeTheRespawn()
        {
            var s = Start(1);
            Join(s, 1, "_red");
            Join(s, 3, 1, "_red");
            s.Run("client 2");
            On(s, 2, "Place", 2f, -18f);
            string Shown(string log) => log.Split("== InterfaceManager/InfoKill\n").Last().Split('\n')[0];
            s.Run("wait 0.2");
            string killer = Shown(s.Run("client 1\n" + Turn(s, 1, "2") + "\nmouse 0 1.5\nwait 1.5\nclient 2\nscreen"));
            // The dead player's kill info first names the killer, then after 3.2 seconds a
            // teammate.
            string teammate = Shown(s.Run("wait 3.2\nscreen"));
            Assert.NotEqual(killer, teammate);
            string[] views = Enumerable.Range(0, 3).Select(_ => s.Run("mouse 0\nwait 0.1") + (string)On(s, 2, "Watching")).ToArray();
            Assert.EndsWith("16.00, -34.47)", views[0]);
            // Each click moves the view: to the camera points at z -34.47 and 34.47, and the third
            // click back to the teammate.
            Assert.EndsWith("16.00, 34.47)", views[1]);
            Assert.Equal(teammate, Shown(s.Run("screen")));
            // After the respawn the kill info is gone.
            Assert.DoesNotContain("== InterfaceManager/InfoKill", s.Run("wait 3\nscreen\nclient 1"));
        }

        [Fact]
        public void TheHealingRayShowsNoAmmoCounterFromTheSpawn()
        {
            var s = Start(4);
            string Hud(string commands) => s.Run(commands + "\nscreen").Split("== InterfaceManager/MainGame").Last().Split("== ")[0];
            Assert.DoesNotContain(" / ", Hud("wait 0.5"));
            Assert.Contains("6 / 24", Hud("key Alpha2\nwait 0.6"));
            // The healing ray shows no counter; Alpha2's "6 / 24" shows, and switching back hides
            // it again.
            Assert.DoesNotContain(" / ", Hud("key Alpha1\nwait 0.6"));
        }
    }
}
