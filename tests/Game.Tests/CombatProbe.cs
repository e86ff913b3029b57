using System.Linq;
using Game.Enemy.Effects;
using Game.Loop;
using Game.Weapons;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>Runs inside a peer: finds players ("1", "2": by their client's order) and dummies by name, and reads or places them.</summary>
    public static class CombatProbe
    {
        static Enemy.Enemy Find(string who) => int.TryParse(who, out int n)
            ? Object.FindObjectsOfType<Enemy.Enemy>().Where(e => e.name.StartsWith("Player")).OrderBy(e => e.Owner.ClientId).ElementAt(n - 1)
            : GameObject.Find(who).GetComponent<Enemy.Enemy>();

        static Enemy.Enemy Mine() => Object.FindObjectsOfType<Enemy.Enemy>().First(e => e.IsOwner);

        public static int Health(string who) => Find(who).CurrentHealth.Value;

        public static string Held(string who) => Find(who).GetComponentsInChildren<Weapon>().FirstOrDefault(w => w.gameObject.activeInHierarchy)?.name;

        public static int Burning(string who) => Find(who).GetComponent<EffectHandler>().EffectsList.Count;

        public static int Score(string who) => GameDataManager.Instance.GetPlayerData(Find(who).Owner).Score;

        public static string Position(string who) => Find(who).transform.position.ToString();

        /// <summary>The server's damage with no attacker (as a fall would), to make a player hurt.</summary>
        public static void Hurt(string who, int damage) => Find(who).ApplyDamage(new DamageData(damage, null));

        public static string Playing(string who) => string.Join(",", Find(who).GetComponentsInChildren<ParticleSystem>().Where(p => p.isPlaying).Select(p => p.name));

        /// <summary>Where the scene's orbit camera stands (over a camera point, or behind the player it follows).</summary>
        public static string Watching() => OrbitalCamera.Instance.transform.position.ToString();

        public static bool Shown(string pickup) => GameObject.Find(pickup).transform.Find("Mesh").gameObject.activeSelf;

        public static bool CanJump() => Mine().GetComponent<Enemy.StateHandler>().CanJump;

        public static float Fov() => Camera.main.fieldOfView;

        public static int Pooled(string name) => Object.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith(name) && t.gameObject.activeInHierarchy);

        /// <summary>Puts the owner's player at x, z (a test's shortcut for walking there).</summary>
        public static void Place(float x, float z) => Mine().transform.position = new Vector3(x, 0.58f, z);

        /// <summary>The "Mouse X" that turns the owner's player to face who (2 degrees a unit for one frame).</summary>
        public static float TurnTo(string who)
        {
            Transform me = Mine().transform;
            Vector3 to = Find(who).transform.position - me.position;
            return Vector3.SignedAngle(me.forward, new Vector3(to.x, 0f, to.z), Vector3.up) / 2f;
        }
    }
}
