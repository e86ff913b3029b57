using Example;
using System.Linq;
using Game.Loop;
using General;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>Runs inside a peer: reads the active map, walls, doors, players, capture points and voices there; a kill on the room.</summary>
    public static class MatchProbe
    {
        static Enemy.Enemy[] Players() => Object.FindObjectsOfType<Enemy.Enemy>().Where(e => !Build.Get<bool>(e, "_isTerpila")).ToArray();

        public static string Where() => string.Join(" ", Players().OrderBy(e => e.GetTeam()).Select(e => $"{e.GetTeam()}:{e.transform.position.z:0}"));

        public static string Moves() => Players().First(e => e.IsOwner).GetComponent<Enemy.StateHandler>().CanMove.ToString();

        /// <summary>The active map and mode objects, and the team walls and doors shown on it.</summary>
        public static string Map() => string.Join(" ", Object.FindObjectsOfType<LocationCollector>().Where(l => l.gameObject.activeInHierarchy)
            .Select(l => l.transform.parent.name + "/" + l.name)
            .Concat(Object.FindObjectsOfType<BlockingWall>().Where(w => w.gameObject.activeInHierarchy).Select(w => w.name))
            .Concat(Object.FindObjectsOfType<Door>().Where(d => d.gameObject.activeInHierarchy && Build.Get<Animator>(d, "_animator").GetBool("isOpen")).Select(d => d.name + ":open")));

        public static string Points() => string.Join(" ", Object.FindObjectsOfType<CapturePoint>().Where(p => p.gameObject.activeInHierarchy)
            .OrderBy(p => p.name).Select(p => $"{p.name}:{p.ControllingTeam.Value}{(p.IsBlocked.Value ? "!" : "")}:{p._captureProgress.Value:0.0}"));

        /// <summary>The particles playing on the active capture point here.</summary>
        public static string Paw()
        {
            CapturePoint point = Object.FindObjectsOfType<CapturePoint>().First(p => p.gameObject.activeInHierarchy);
            return string.Join(" ", new[] { "_blueParticles", "_redParticles", "_neutralParticles" }.SelectMany(f =>
            {
                object set = Build.Get<object>(point, f);
                return set.GetType().GetFields().Where(x => ((ParticleSystem)x.GetValue(set)).isPlaying).Select(x => f + "." + x.Name);
            }));
        }

        public static string Sounds() => string.Join(" ", SoundInvoker.Instance.GetComponentsInChildren<AudioSource>().SelectMany(a => a.played).Select(p => p.clip.name));

        /// <summary>The player of the killer's team kills the other team's player, as a hit from it would.</summary>
        public static void Kill(int killerTeam)
        {
            Enemy.Enemy killer = Players().First(e => e.GetTeam() == (TeamType)killerTeam), victim = Players().First(e => e.GetTeam() != (TeamType)killerTeam);
            victim.ApplyDamage(new DamageData(10000, killer.NetworkObject));
        }

        /// <summary>The server credits the team's player with kills, as the kills themselves do.</summary>
        public static void Score(int team, int kills)
        {
            for (int i = 0; i < kills; i++) GameDataManager.Instance.AddScore(Players().First(e => e.GetTeam() == (TeamType)team).Owner);
        }

        /// <summary>The match ends on the server as the last round's win ends it.</summary>
        public static void EndMatch() => GameLoop_Timer.Instance.EndGame();

        public static string Vote() => string.Join(" ", Object.FindObjectsOfType<General.Interface.MatchViewVoteInfo>().Select(v => ((MatchMapInfo)v.MatchInfo).Type + ":" + v.Count));
    }
}
