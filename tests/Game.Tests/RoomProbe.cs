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
        static Enemy.Enemy[] Players() => Object.FindObjectsOfType<Enemy.Enemy>().Where(e => !Scene.Get<bool>(e, "_isTerpila")).OrderBy(e => e.Owner.ClientId).ToArray();
        static Enemy.Enemy Mine() => Players().First(e => e.IsOwner);

        static string Icon(Sprite sprite) => sprite == GeneralFunc.Instance.Const.EnemyIcon ? "enemy"
            : GeneralFunc.Instance.Hero.Configs.FirstOrDefault(h => h.IconFullEnable == sprite)?.name ?? "none";

        static string TeamOf(Color color) => color == GeneralFunc.Instance.Const.ColorBlueTeam ? "Blue" : color == GeneralFunc.Instance.Const.ColorRedTeam ? "Red" : color.ToString();

        /// <summary>One line per player: owner, ownership, team, place, skin, body or arms, nickname, speed, input.</summary>
        public static string Characters() => string.Join("\n", Players().Select(e =>
        {
            var boot = e.GetComponent<BootstrapPlayer>();
            object pants = Scene.Get<object>(boot, "_pants");
            Vector3 p = e.transform.position;
            return $"{e.Owner.ClientId} owner={e.IsOwner} team={e.GetTeam()} at={p.x:0.#},{p.y:0.#},{p.z:0.#} "
                + $"shorts={(Scene.Get<SkinnedMeshRenderer>(pants, "_skinShorts").material is var m && m == Scene.Get<Material>(pants, "_blue") ? "Blue" : m == Scene.Get<Material>(pants, "_red") ? "Red" : "none")} "
                + $"body={Scene.Get<SkinnedMeshRenderer>(boot, "_mainRenderer").enabled} arms={Scene.Get<SkinnedMeshRenderer>(boot, "_armRenderer").enabled} "
                + $"nick={e.GetComponentInChildren<NicknameView>().Nickname.Value} speed={e.GetComponent<ExampleCharacterControllerNetworked>().MaxStableMoveSpeed} input={e.GetComponent<InputHandler>().enabled}";
        }));

        /// <summary>The enabled cameras, the cursor, and the HUD's team panel and hero icon.</summary>
        public static string View()
        {
            Interface_MainGame hud = InterfaceManager.Instance.MainGame;
            object health = Scene.Get<object>(hud, "_health");
            Sprite panel = Scene.Get<Image>(health, "_healthPanel").sprite;
            return string.Join(",", Object.FindObjectsOfType<Camera>().Where(c => c.enabled).Select(c => c.name)) + $" cursor={Cursor.lockState} "
                + $"panel={(panel == Scene.Get<Sprite>(health, "_spriteBlue") ? "Blue" : panel == Scene.Get<Sprite>(health, "_spriteRed") ? "Red" : "none")} "
                + $"icon={Icon(Scene.Get<Image>(hud, "_iconCharacter").sprite)}";
        }

        /// <summary>The owner's yaw, the animator's forward value and the footsteps played.</summary>
        public static string Motion()
        {
            Enemy.Enemy e = Mine();
            Animator animator = Scene.Get<NetworkAnimator>(e.GetComponent<AnimationHandler>(), "_animator").Animator;
            return $"yaw={e.transform.rotation.eulerAngles.y:0} forward={animator.GetFloat("VelocityZ")} steps={Scene.Get<AudioSource>(e.GetComponent<CharacterSoundEffects>(), "_audioSource").played.Count}";
        }

        public static string Place(int clientId)
        {
            Vector3 p = Players().First(e => e.Owner.ClientId == clientId).transform.position;
            return $"{p.x:0.0},{p.y:0.0},{p.z:0.0}";
        }

        /// <summary>The hero cards' selection, one letter each (S selected, - not), then the shown weapon sprites.</summary>
        public static string Cards()
        {
            object weapons = Scene.Get<object>(InterfaceManager.Instance.Character.Hero, "_imageWeaponView");
            return string.Concat(Object.FindObjectsOfType<HeroCollectorPreview>().OrderBy(c => c.GetHeroIndex()).Select(c => c.IsSelected ? "S" : "-"))
                + " " + string.Join(",", new[] { "_imageMain", "_imageSecondary", "_imageMelee" }.Select(f => Scene.Get<Image>(weapons, f).sprite.name));
        }

        /// <summary>Scoreboard rows, left column then right, in their order: name score icon.</summary>
        public static string Rows()
        {
            Interface_PlayerList list = InterfaceManager.Instance.PlayerList;
            return string.Join(" | ", new[] { "_parentLeft", "_parentRight" }.Select(side => string.Join(", ", Scene.Get<Transform>(list, side).GetComponentsInChildren<PlayerInfoTabCollector>()
                .OrderBy(r => r.transform.GetSiblingIndex()).Select(r => $"{Scene.Get<Text>(r, "_textName").text} {r.Score} {Icon(Scene.Get<Image>(r, "_imageHero").sprite)}"))));
        }

        /// <summary>Portraits of my team and the other (icon and alive or dead colour), and the left banner's team.</summary>
        public static string Portraits()
        {
            PlayerViewManager view = InterfaceManager.Instance.PlayerView;
            string Side(string field) => string.Join(",", Scene.Get<Transform>(view, field).GetComponentsInChildren<PlayerViewCollector>()
                .Select(p => Icon(Scene.Get<Image>(p, "_imagePreview").sprite) + (Scene.Get<Image>(p, "_imagePreview").color == GeneralFunc.Instance.Const.ColorDead ? ":dead" : "")));
            return $"mine={Side("_parentSetMyTeam")} other={Side("_parentSetEnemyTeam")} left={TeamOf(Scene.Get<Image>(view, "_imageLeft").color)}";
        }

        /// <summary>Chat history rows (sender's team colour) and whether the unread mark shows.</summary>
        public static string Chat()
        {
            Interface_Chat chat = InterfaceManager.Instance.Chat;
            return string.Join(",", Scene.Get<Transform>(chat, "_messageContainer").GetComponentsInChildren<ChatMessageCollector>()
                .Select(c => Scene.Get<Text>(c, "_usernameText").text + TeamOf(Scene.Get<Text>(c, "_usernameText").color))) + $" unread={Scene.Get<GameObject>(chat, "_warningIcon").activeSelf}";
        }

        public static int Experience() => YG.YG2.saves.PlayerXP;

        /// <summary>Room side: a kill scored for that client.</summary>
        public static void AddScore(int clientId) => GameDataManager.Instance.AddScore(GameDataManager.Instance._playerData.Keys.First(c => c.ClientId == clientId));
    }
}
