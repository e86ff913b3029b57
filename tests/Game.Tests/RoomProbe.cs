using Example;
using System.Linq;
using FishNet.Component.Animating;
using Game.Loop;
using General;
using General.Interface;
using KinematicCharacterControllerNetworked;
using Online.Boot;
using Online.Player;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>Runs inside a peer (a client or the room): reads what the room's jobs left on its players and screens.</summary>
    public static class RoomProbe
    {
        static Enemy.Enemy[] Players() => Object.FindObjectsOfType<Enemy.Enemy>().Where(e => !Build.Get<bool>(e, "_isTerpila")).OrderBy(e => e.Owner.ClientId).ToArray();
        static Enemy.Enemy Mine() => Players().First(e => e.IsOwner);

        static string Icon(Sprite sprite) => sprite == GeneralFunc.Instance.Const.EnemyIcon ? "enemy"
            : GeneralFunc.Instance.Hero.Configs.FirstOrDefault(h => h.IconFullEnable == sprite)?.name ?? "none";

        static string TeamOf(Color color) => color == GeneralFunc.Instance.Const.ColorBlueTeam ? "Blue" : color == GeneralFunc.Instance.Const.ColorRedTeam ? "Red" : color.ToString();

        /// <summary>One line per player: owner, ownership, team, place, skin, body or arms, nickname, speed, input.</summary>
        public static string Characters() => string.Join("\n", Players().Select(e =>
        {
            var boot = e.GetComponent<BootstrapPlayer>();
            object pants = Build.Get<object>(boot, "_pants");
            Vector3 p = e.transform.position;
            return $"{e.Owner.ClientId} owner={e.IsOwner} team={e.GetTeam()} at={p.x:0.#},{p.y:0.#},{p.z:0.#} "
                + $"shorts={(Build.Get<SkinnedMeshRenderer>(pants, "_skinShorts").material is var m && m == Build.Get<Material>(pants, "_blue") ? "Blue" : m == Build.Get<Material>(pants, "_red") ? "Red" : "none")} "
                + $"body={Build.Get<SkinnedMeshRenderer>(boot, "_mainRenderer").enabled} arms={Build.Get<SkinnedMeshRenderer>(boot, "_armRenderer").enabled} "
                + $"nick={e.GetComponentInChildren<NicknameView>().Nickname.Value} speed={e.GetComponent<ExampleCharacterControllerNetworked>().MaxStableMoveSpeed} input={e.GetComponent<InputHandler>().enabled}";
        }));

        /// <summary>The enabled cameras, the cursor, and the HUD's team panel and hero icon.</summary>
        public static string View()
        {
            Interface_MainGame hud = InterfaceManager.Instance.MainGame;
            object health = Build.Get<object>(hud, "_health");
            Sprite panel = Build.Get<Image>(health, "_healthPanel").sprite;
            return string.Join(",", Object.FindObjectsOfType<Camera>().Where(c => c.enabled).Select(c => c.name)) + $" cursor={Cursor.lockState} "
                + $"panel={(panel == Build.Get<Sprite>(health, "_spriteBlue") ? "Blue" : panel == Build.Get<Sprite>(health, "_spriteRed") ? "Red" : "none")} "
                + $"icon={Icon(Build.Get<Image>(hud, "_iconCharacter").sprite)}";
        }

        /// <summary>The owner's yaw, the animator's forward value and the footsteps played.</summary>
        public static string Motion()
        {
            Enemy.Enemy e = Mine();
            Animator animator = Build.Get<NetworkAnimator>(e.GetComponent<AnimationHandler>(), "_animator").Animator;
            return $"yaw={e.transform.rotation.eulerAngles.y:0} forward={animator.GetFloat("VelocityZ")} steps={Build.Get<AudioSource>(e.GetComponent<CharacterSoundEffects>(), "_audioSource").played.Count}";
        }

        public static string Place(int clientId)
        {
            Vector3 p = Players().First(e => e.Owner.ClientId == clientId).transform.position;
            return $"{p.x:0.0},{p.y:0.0},{p.z:0.0}";
        }

        /// <summary>The hero cards' selection, one letter each (S selected, - not), then the shown weapon sprites.</summary>
        public static string Cards()
        {
            object weapons = Build.Get<object>(InterfaceManager.Instance.Character.Hero, "_imageWeaponView");
            return string.Concat(Object.FindObjectsOfType<HeroCollectorPreview>().OrderBy(c => c.GetHeroIndex()).Select(c => c.IsSelected ? "S" : "-"))
                + " " + string.Join(",", new[] { "_imageMain", "_imageSecondary", "_imageMelee" }.Select(f => Build.Get<Image>(weapons, f).sprite.name));
        }

        /// <summary>Scoreboard rows, left column then right, in their order: name score icon.</summary>
        public static string Rows()
        {
            Interface_PlayerList list = InterfaceManager.Instance.PlayerList;
            return string.Join(" | ", new[] { "_parentLeft", "_parentRight" }.Select(side => string.Join(", ", Build.Get<Transform>(list, side).GetComponentsInChildren<PlayerInfoTabCollector>()
                .OrderBy(r => r.transform.GetSiblingIndex()).Select(r => $"{Build.Get<Text>(r, "_textName").text} {r.Score} {Icon(Build.Get<Image>(r, "_imageHero").sprite)}"))));
        }

        /// <summary>Portraits of my team and the other (icon and alive or dead colour), and the left banner's team.</summary>
        public static string Portraits()
        {
            PlayerViewManager view = InterfaceManager.Instance.PlayerView;
            string Side(string field) => string.Join(",", Build.Get<Transform>(view, field).GetComponentsInChildren<PlayerViewCollector>()
                .Select(p => Icon(Build.Get<Image>(p, "_imagePreview").sprite) + (Build.Get<Image>(p, "_imagePreview").color == GeneralFunc.Instance.Const.ColorDead ? ":dead" : "")));
            return $"mine={Side("_parentSetMyTeam")} other={Side("_parentSetEnemyTeam")} left={TeamOf(Build.Get<Image>(view, "_imageLeft").color)}";
        }

        /// <summary>Chat history rows (sender's team colour) and whether the unread mark shows.</summary>
        public static string Chat()
        {
            Interface_Chat chat = InterfaceManager.Instance.Chat;
            return string.Join(",", Build.Get<Transform>(chat, "_messageContainer").GetComponentsInChildren<ChatMessageCollector>()
                .Select(c => Build.Get<Text>(c, "_usernameText").text + TeamOf(Build.Get<Text>(c, "_usernameText").color))) + $" unread={Build.Get<GameObject>(chat, "_warningIcon").activeSelf}";
        }

        public static int Experience() => YG.YG2.saves.PlayerXP;

        /// <summary>Room side: a kill scored for that client.</summary>
        public static void AddScore(int clientId) => GameDataManager.Instance.AddScore(GameDataManager.Instance._playerData.Keys.First(c => c.ClientId == clientId));
    }
}
