// The "Client" scene (the menu), built in code: InterfaceManager with every screen it holds and their row and card
// prefabs, the kept singletons, the master server behaviours, the network manager, the matchmaker and the sky.
using System;
using System.Linq;
using General;
using General.Interface;
using MasterServerToolkit.Bridges;
using MasterServerToolkit.MasterServer;
using Online.Boot;
using SimpleInputNamespace;
using UnityEngine;
using UnityEngine.UI;
using Make = Example.Build;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Builds the menu scene in one Build call. The InterfaceManager receives each screen by name
    /// through Screen or Held, lists get their card prefabs through Card, and UI objects the fill
    /// made for fields are rearranged with Move, Nest and Group. _manager must be set before any
    /// Screen or Held call, which Build does first.
    /// </summary>
    public static class ClientScene
    {
        /// <summary>The one version of this build: shown in the lobby and sent with the rooms it creates.</summary>
        public const string Version = "1.0";

        static InterfaceManager _manager;

        public static void Build()
        {
            // Application.version and the manager's Version take the same constant.
            Application.version = Version;
            _manager = Make.Add<InterfaceManager>("InterfaceManager").Set("Version", Version)
                .Set("MatchTypes", Assets.MatchTypes).Set("MatchMaps", Assets.MatchMaps);
            Transform root = _manager.transform;

            var start = Screen<Interface_Start>("Start");
            // Eight spinner frames, named Spinner0 to Spinner7.
            Screen<Interface_Load>("Load").Set("_frames", Sprites("Spinner", 8));

            var lobby = Screen<InterfaceLobbyBrowser>("Lobby").Set("_prefabButtonRoom", Card<RoomCollector>("ButtonRoom").gameObject);
            Nest(lobby, "_buttonCreateRoom", "_textCreateRoom");
            // In C# each foreach iteration has its own variable, so the eu and ru buttons each
            // call OnClickRegion with their own code.
            foreach (string region in new[] { "eu", "ru" })
                Make.Button("Region_" + region, lobby.transform, region.ToUpper()).onClick.AddListener(() => lobby.OnClickRegion(region));
            Make.Button("ButtonConnect", lobby.transform).onClick.AddListener(lobby.OnStartConnectToLobby);

            var create = Screen<Interface_CreateMatch>("CreateMatch").Set("_prefabMatchType", Card<MatchViewInfo>("MatchViewInfo"));
            Make.Get<Transform>(create, "_parentMatchType").name = "Modes";
            Make.Get<Transform>(create, "_parentMatchMap").name = "Maps";
            // Enumerable.Range(3, 3) yields 3, 4 and 5. Doubled, these give buttons named
            // Players6, Players8 and Players10, labeled 6, 8 and 10.
            create.Set("_buttonsCountPlayer", Enumerable.Range(3, 3).Select(i =>
            {
                Button b = Make.Button($"Players{i * 2}", create.transform, (i * 2).ToString());
                b.gameObject.AddComponent<ButtonCountPlayer>();
                return b;
            }).ToArray());
            Make.Button("ButtonClose", create.transform).onClick.AddListener(create.Disable);

            var team = Screen<Interface_ChoseTeam>("ChoseTeam");
            // _buttonTeam is a plain object that holds the two team buttons; each one gets a hover
            // scale effect.
            object teamButtons = Make.Get<object>(team, "_buttonTeam");
            foreach (string side in new[] { "_blue", "_red" }) Make.Get<Button>(teamButtons, side).gameObject.AddComponent<HoverScaleEffect>();

            var character = Screen<Interface_ChoseCharacter>("Character");
            GameObject hero = Card<HeroCollectorPreview>("HeroCard").gameObject;
            hero.GetComponent<HeroCollectorPreview>().Set("_hoverScaleEffect", hero.AddComponent<HoverScaleEffect>());
            // The hero cards go under the hero part's existing _parentSet transform. It is renamed
            // Heroes and also gets the HeroCollectorManager.
            Transform heroes = Make.Get<Transform>(character.Hero, "_parentSet");
            heroes.name = "Heroes";
            character.Hero.Set("_prefab", hero).Set("_heroCollectorManager", heroes.gameObject.AddComponent<HeroCollectorManager>());
            Button back = Make.Button("ButtonBackToTeam", character.transform);
            character.Set("_buttonBack", back.gameObject);
            // The back button hides the hero screen and shows the team screen again.
            back.onClick.AddListener(() =>
            {
                character.Disable();
                team.Enable();
            });

            var hud = Screen<Interface_MainGame>("MainGame");
            // Group replaces _objectAmmo with a new object under the HUD and moves the ammo text
            // inside it.
            Group(hud.Ammo, "_objectAmmo", hud.transform, "_text");
            Group(hud.TipsForMode, "_main", hud.transform, "_textMain", "_objectMain");
            Screen<Interface_ScopeOverlay>("ScopeOverlay");

            var setting = Screen<Interface_Setting>("Setting");
            Slider sensitivity = Make.Get<Slider>(setting, "_sensitivitySlider");
            (sensitivity.minValue, sensitivity.maxValue) = (0.1f, 5f);
            var control = Screen<Interface_Control>("Control");
            // The Control screen is toggled from Settings, and Settings is opened from Start.
            Make.Button("ButtonControls", setting.transform).onClick.AddListener(control.SwitchEnable);
            Make.Button("ButtonSettings", start.transform).onClick.AddListener(setting.Enable);

            Screen<Interface_PlayerList>("PlayerList").Set("_prefab", Card<PlayerInfoTabCollector>("PlayerInfoTab").gameObject);

            // PlayerView is not a screen. It is a UI child of the HUD, registered with the manager
            // under its object name through Held.
            var view = Held(Ui<PlayerViewManager>("PlayerView", hud.transform)).Set("_prefab", Card<PlayerViewCollector>("PlayerView").gameObject);
            object timers = Make.Get<object>(view, "_timers");
            // Each mode's timer texts go under that mode's canvas group, so the group's alpha and
            // visibility apply to its texts.
            Nest(timers, "_canvasGroupPrepare", "_textTimerPrepare");
            Nest(timers, "_canvasGroupFree", "_textTimerFree");
            Nest(timers, "_canvasGroupKingOfTheHill", "_textTimerKingOfTheHillBlue", "_textTimerKingOfTheHillYellow");
            Nest(timers, "_canvasGroupMultiCapture", "_timerMultiCapture");
            Nest(timers, "_canvasGroupDeathmatch", "_textLeftDeathmatch", "_textRightDeathmatch");
            Nest(Make.Get<object>(view, "_interfaceKingOfTheHill"), "_canvasGroupTextPlayers", "_textCountPlayerBlue", "_textCountPlayerYellow");
            Transform round = Make.Get<CanvasGroup>(view.Round, "_canvasGroup").transform;
            foreach (string side in new[] { "_imageLeft", "_imageRight" })
                view.Round.Set(side, Enumerable.Range(0, 2).Select(i => Ui<Image>(side + i, round)).ToArray());

            var hover = Held(Ui<Interface_PlayerHover>("PlayerHover", hud.transform));
            Transform hoverPanel = Make.Get<CanvasGroup>(hover, "_panel").transform;
            // The hover panel takes the nickname text and a health group holding the health text
            // and bar.
            Move(hover.PlayerInfoComponent, hoverPanel, "_nicknameText");
            Group(hover.PlayerInfoComponent, "_healthContainer", hoverPanel, "_healthText", "_healthBar");

            Screen<Interface_InfoKill>("InfoKill");
            Screen<Boot.Interface_BootLoad>("BootLoad");

            var mobile = Screen<Interface_MobileInput>("MobileInput");
            var weapons = Make.Add<Interface_MobileInput_WeaponView>("WeaponView", mobile.transform);
            // The mobile weapon view gets three collectors, Weapon0 to Weapon2.
            weapons.Set("_collectors", Enumerable.Range(0, 3).Select(i => Make.Add<WeaponViewCollector>("Weapon" + i, weapons.transform)).ToArray());
            mobile.Set("_weaponViewCollector", weapons).Set("_touchPad", Make.Add<Touchpad>("TouchPad", mobile.transform))
                .Set("_buttonRightMouse", Make.Button("ButtonRightMouse", mobile.transform).gameObject).Set("_testInIspector", Device.TouchScreen);

            var quit = Screen<Interface_Quit>("Quit");
            Button leave = Make.Button("ButtonQuit", quit.transform, "Quit");
            // UnityEvent listeners run in the order they are added: Quit runs before Disable, and
            // Stay hides the screen and then calls OffCursor.
            leave.onClick.AddListener(quit.Quit);
            leave.onClick.AddListener(quit.Disable);
            Button stay = Make.Button("ButtonStay", quit.transform, "Stay");
            stay.onClick.AddListener(quit.Disable);
            stay.onClick.AddListener(quit.OffCursor);

            var rank = Held(Make.Add<Interface_PlayerRank>("PlayerRank", root));
            Canvas rankPanel = Make.Get<Canvas>(rank, "_PanelInGame");
            // The in-game rank panel starts with its canvas off, and the added-XP text is nested
            // inside it.
            rankPanel.enabled = false;
            Nest(rank, "_PanelInGame", "_addXPText");
            rank.RankIcons = Sprites("Rank", 10);
            Transform[] rankViews = { start.transform, rankPanel.transform };
            // Each rank field is an array with one element per view: index 0 under Start and index
            // 1 under the in-game panel. Array.CreateInstance makes an array of the field's own
            // type, Text[] or Image[], so reflection can assign it to the field.
            foreach (var (field, type) in new[] { ("_playerNameText", typeof(Text)), ("_rankLevelText", typeof(Text)), ("_rankIcon", typeof(Image)),
                         ("_progressBar", typeof(Image)), ("_currentXPText", typeof(Text)), ("_nextXPText", typeof(Text)) })
            {
                Array items = Array.CreateInstance(type, rankViews.Length);
                for (int i = 0; i < rankViews.Length; i++) items.SetValue(Make.Object(field, rankViews[i], typeof(RectTransform)).AddComponent(type), i);
                rank.Set(field, items);
            }

            var tips = Screen<Interface_Tips>("Tips");
            object tipButtons = Make.Get<object>(tips, "_buttons");
            // Every tip gets a group named after its field, plus a label. The four tips that have
            // buttons in _buttons get their button moved into the group; _playerList and _chat get
            // only the label.
            foreach (var (field, label) in new[] { ("_choseCharatcer", "[,] Hero"), ("_choseTeam", "[M] Team"), ("_settings", "[.] Settings"),
                         ("_exit", "[P] Exit"), ("_playerList", "[Tab] Players"), ("_chat", "[T] Chat") })
            {
                Transform tip = Group(tips, field, tips.transform).transform;
                Make.Text("Label", tip, label);
                if (field != "_playerList" && field != "_chat") Make.Get<Button>(tipButtons, field).transform.SetParent(tip, false);
            }

            var killFeed = Screen<Interface_KillFeed>("KillFeed");
            Transform grid = Make.Get<GridLayoutGroup>(killFeed, "_killFeedGrid").transform;
            // Five kill feed entries under the grid, each with its two names nested under its rect
            // transform.
            killFeed.Set("_killFeedEntries", Enumerable.Range(0, 5).Select(i =>
            {
                var entry = Make.Add<KillFeedEntry>("Entry" + i, grid);
                Nest(entry, "_rectTransform", "_killerName", "_victimName");
                return entry;
            }).ToArray());

            var popup = Screen<Interface_ErrorPopup>("ErrorPopup");
            // The error popup's canvas starts enabled, unlike the screens Screen hides.
            popup.Canvas.enabled = true;
            Group(popup, "PopupPanel", popup.transform, "_textMessage");

            var chat = Screen<Interface_Chat>("Chat").Set("_messagePrefab", Card<ChatMessageCollector>("ChatMessage").gameObject);
            // The chat's fade panel moves to the manager's root, while the chat button and the
            // warning icon go under the HUD.
            Move(chat, root, "_chatPanelFade");
            Nest(chat, "_chatPanelFade", "_messageContainer_Fade");
            Nest(chat, "_scrollRect", "_messageContainer");
            Move(chat, hud.transform, "_chatButton");
            chat.Set("_warningIcon", Make.Object("_warningIcon", hud.transform, typeof(RectTransform)));

            var promo = Make.Add<PromoCodeManager>("PromoCode", start.transform);
            promo.errorTextColorRed = new Color32(255, 60, 60, 255);
            promo.errorTextColorGreen = new Color32(60, 220, 60, 255);

            // GeneralFunc, the pool (at most 200), the music and the matchmaker hang under the
            // DontDestroyOnLoad object. SoundInvoker, the master server behaviours and the network
            // manager sit at the scene root.
            var kept = Make.Add<General.DontDestroyOnLoad>("DontDestroyOnLoad").transform;
            Assets.AddGeneralFunc(kept);
            Make.Add<ObjectPool>("ObjectPool", kept).Set("_poolSizeMax", 200);
            Make.Add<MusicConrtoller>("Music", kept);
            Make.Add<SoundInvoker>("SoundInvoker").Set("_timeWaitBtwSounds", 0.05f);

            // Each master server behaviour gets its own root object, named after its type.
            foreach (Type t in new[] { typeof(ClientToMasterConnector), typeof(AuthBehaviour), typeof(MatchmakingBehaviour) }) Make.Object(t.Name, null, t);
            Assets.AddNetworkManager();
            // The matchmaker gets "Client" as its boot scene and a reference to this scene's
            // manager.
            Make.Add<Matchmaker>("Matchmaker", kept).Set("_sceneBoot", "Client").Set("_interfaceManager", _manager);

            Canvas sky = Make.Canvas("Sky");
            string[] skies = { "Day", "Sunset", "Night" };
            // The options Day, Sunset and Night match the materials SkyboxDay, SkyboxSunset and
            // SkyboxNight, and the scene starts on the first. The chosen index is not passed on;
            // each change calls ChangeSkybox with no arguments.
            var skybox = Make.Object("Skybox", sky.transform, typeof(RectTransform)).AddComponent<Dropdown>();
            skybox.options = skies.Select(s => new Dropdown.OptionData(s)).ToList();
            var changer = skybox.gameObject.AddComponent<SkyboxChanger>();
            changer.Skyboxes = skies.Select(s => new Material { name = "Skybox" + s }).ToArray();
            RenderSettings.skybox = changer.Skyboxes[0];
            skybox.onValueChanged.AddListener(_ => changer.ChangeSkybox());
            // The rotate button toggles a SkyboxRotator added to the sky canvas.
            Make.Button("RotateSky", sky.transform).onClick.AddListener(sky.gameObject.AddComponent<SkyboxRotator>().ToggleSkyboxRotation);
        }

        /// <summary>A screen the manager holds under that name: its own canvas on its object, hidden until the game shows it.</summary>
        static T Screen<T>(string name) where T : Interface_Base
        {
            // The canvas is created under the manager and hidden before the screen component is
            // added.
            Canvas canvas = Make.Canvas(name, _manager.transform);
            canvas.enabled = false;
            T screen = canvas.gameObject.AddComponent<T>();
            // The object that screen.Canvas holds right after AddComponent is destroyed. _canvas
            // is then pointed at the canvas on the screen's own object, so the screen is shown and
            // hidden through it.
            Object.DestroyImmediate(screen.Canvas.gameObject);
            // The manager's field is looked up by the screen's name, so every name passed to
            // Screen must match a field.
            _manager.Set(name, screen);
            return screen.Set("_canvas", canvas);
        }

        /// <summary>A part the manager holds under its object's name that is not a screen.</summary>
        static T Held<T>(T part) where T : Component
        {
            // The field is found by the part's object name, so that name must match one of the
            // manager's fields.
            _manager.Set(part.name, part);
            return part;
        }

        /// <summary>A row or card prefab for a screen's list.</summary>
        static T Card<T>(string name) where T : Component => Make.Prefab(name, typeof(RectTransform), typeof(T)).GetComponent<T>();

        static T Ui<T>(string name, Transform parent) where T : Component => Make.Object(name, parent, typeof(RectTransform)).AddComponent<T>();

        static Sprite[] Sprites(string name, int count) => Enumerable.Range(0, count).Select(i => new Sprite { name = name + i }).ToArray();

        /// <summary>Moves the objects the fill made for these fields of the holder under the parent.</summary>
        static void Move(object holder, Transform parent, params string[] fields)
        {
            // Each field must hold a Component. Its object is reparented with worldPositionStays
            // false, so it keeps its local position, rotation and scale.
            foreach (string f in fields) Make.Get<Component>(holder, f).transform.SetParent(parent, false);
        }

        /// <summary>Moves the objects of these fields under the object of the holder's field parent.</summary>
        static void Nest(object holder, string parent, params string[] fields) => Move(holder, Make.Get<Component>(holder, parent).transform, fields);

        /// <summary>Sets a GameObject field of the holder to a new object holding the objects of these fields.</summary>
        static GameObject Group(object holder, string field, Transform parent, params string[] fields)
        {
            // The new group is named after the field, set on the holder, and then receives the
            // listed objects.
            GameObject group = Make.Object(field, parent, typeof(RectTransform));
            holder.Set(field, group);
            Move(holder, group.transform, fields);
            return group;
        }
    }
}
