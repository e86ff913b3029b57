/*
 * Drives the hero selection screen. The nested HeroChoose builds one preview per hero config,
 * tracks the clicked hero and animates a detail panel on the first click. The outer class shows
 * the Go button after a click and, on Go, asks PlayerSpawnerOnline to spawn the player with the
 * team in Info plus the nickname, hero index and rank level. Info's team is reset to None whenever
 * this screen is enabled or a client scene loads. InitBeforeChose must run to create the previews,
 * and Init(enemy) hooks an enemy death event that can hide the screen.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using FishNet;
using Game.Enemy;
using Game.Loop;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class Interface_ChoseCharacter : Interface_Base
    {
        [field: SerializeField]
      public HeroChoose Hero { get; private set; }
        /// <summary>
        /// The team value sent in the spawn request, reset to None on enable and on client scene
        /// load.
        /// </summary>
        [field:SerializeField]public
            CharacterInfo Info { get; set; }
        
        
        [SerializeField] private Button _buttonGo;
        [SerializeField] private GameObject _buttonBack;
        
        private IEnemy _enemy;
        
        /// <summary>
        /// Re-runs the HeroChoose setup and hides Go, so a hero must be clicked again before
        /// starting. The scene-load handler attached here is detached in OnDisable.
        /// </summary>
        private void OnEnable()
        {
            Hero.OnEnable();
            Subscribe();
            _buttonGo.gameObject.SetActive(false);
            Info.TeamType = TeamType.None;
            
            InterfaceManager.Instance.OnClientSceneLoadedEvent += OnClientSceneLoaded;
        }
        
        private void OnDisable()
        {
            Unsubscribe();
            InterfaceManager.Instance?.MobileInput?.Disable();
            InterfaceManager.Instance.OnClientSceneLoadedEvent -= OnClientSceneLoaded;
        }

        /// <summary>
        /// Builds or reinitialises the previews before joining the room through the manager.
        /// </summary>
        public void InitBeforeChose()
        {
            Hero.Init();
            InterfaceManager.Instance.OnJoinRoom();
        }
        
        /// <summary>
        /// This subscription is removed in Unsubscribe when the screen is disabled.
        /// </summary>
        public void Init(IEnemy enemy)
        {
            _enemy = enemy;
            _enemy.OnEnemyDeathEvent += OnEnemyDeath;
        }

        private void Subscribe()
        {
            Hero.OnClickToHeroEvent  += OnClickToHero;
            _buttonGo.onClick.AddListener(StartGame);
        }
        
        /// <summary>
        /// A newly loaded client scene clears both the team and the hero choice, so Go stays hidden
        /// until the next click.
        /// </summary>
        private void OnClientSceneLoaded()
        {
            Info.TeamType = TeamType.None;
            Hero.OnDisable();
            _buttonGo.gameObject.SetActive(false);
        }

        private void Unsubscribe()
        {
            Hero.OnClickToHeroEvent  -= OnClickToHero;
            _buttonGo.onClick.RemoveListener(StartGame);
            if (_enemy != null)
            {
                _enemy.OnEnemyDeathEvent -= OnEnemyDeath;
            }
        }

        public override void Enable()
        {
            base.Enable();
            CursorHandler.Enable();
        }

        /// <summary>
        /// Only a false argument hides this screen.
        /// </summary>
        private void OnEnemyDeath(bool isDead)
        {
            if (isDead)
            {
                
            }
            else
            {
                this.Disable();
            }
        }
        
        private void StartGame()
        {
            // Делегируем спавн на сервер
            if (Online.Boot.PlayerSpawnerOnline.Instance != null)
            {
                // Mobile input is turned on only when a spawn is requested.
                InterfaceManager.Instance.MobileInput.Enable();
                // An exception inside this block is logged, and the screen stays shown.
                try
                {
                    // Player data is built right before the request, so it carries the hero index
                    // clicked last.
                    GamePlayerData gamePlayerData = GeneratePlayerData();
                    
                    InterfaceManager.Instance.MobileInput.ButtonRightMouse.SetActive(false);
                    // The team sent is whatever Info holds at this moment.
                    Online.Boot.PlayerSpawnerOnline.Instance.RequestPlayerSpawn(Info.TeamType, gamePlayerData, false, 0f, null);
                    
                    // The screen hides only after the spawn request is made, and then the main
                    // game interface is shown.
                    Disable();
                    
                    if (InterfaceManager.Instance != null)
                    {
                        InterfaceManager.Instance.MainGame.Enable();
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Ошибка при спавне игрока: {ex.Message}");
                }
            }
            else
            {
                Debug.LogError("PlayerSpawnerOnline не найден!");
            }
        }
        
        private void OnClickToHero()
        {
            // Raised on every hero click, so Go appears only once a hero has been picked.
            _buttonGo.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// Bundles the nickname from Setting, the hero index and the current rank level. The index
        /// is 0 if no hero was clicked since the last reset.
        /// </summary>
        public GamePlayerData GeneratePlayerData()
        {
            return new GamePlayerData(
                InterfaceManager.Instance.Setting.GetNickname(),
                Hero.CurrentHeroIndex,
                InterfaceManager.Instance.PlayerRank.CurrentLevel
            );
        }
        
        /// <summary>
        /// Owns the preview list and the detail panel. The outer screen calls its OnEnable, Init
        /// and OnDisable and listens to OnClickToHeroEvent.
        /// </summary>
        [Serializable]
        public class HeroChoose
        {
            [SerializeField] private Transform _parentSet;
            [SerializeField] private GameObject _prefab;
            [SerializeField] private HeroCollectorManager _heroCollectorManager;
            [SerializeField] private RectTransform _top;
            [SerializeField] private RectTransform _bottom;
            [SerializeField] private CanvasGroup _canvasGroup;
            [SerializeField] private Text _textName;
            [SerializeField] private Text _textDescription;
            [SerializeField] private Image _imageIconShort;

            [Serializable]
            public class ImageWeaponView
            {
                [SerializeField] private Image _imageMain;
                [SerializeField] private Image _imageSecondary;
                [SerializeField] private Image _imageMelee;

                public Image ImageMain => _imageMain;
                public Image ImageSecondary => _imageSecondary;
                public Image ImageMelee => _imageMelee;
            }
            [SerializeField] private ImageWeaponView _imageWeaponView;
            
            public HeroConfig CurrentHeroConfig { get; private set; }
            public int CurrentHeroIndex { get; private set; } = 0;

            /// <summary>
            /// Start and resting points for the panel slide, set in Setup.
            /// </summary>
            private Vector2 _startPositionTop;
            private Vector2 _endPositionTop;

            /// <summary>
            /// Previews are kept in config order, so list index i is also hero index i.
            /// </summary>
            private List<GameObject> _heroes = new();
            
            private bool _isAnimate;

            public event Action OnClickToHeroEvent;

            public void OnEnable()
            {
                Setup();
            }

            private void Setup()
            {
                // The offset scales with screen width against 1920. At 1280 pixels wide,
                // scaleFactor is about 0.667 and the panel starts 180 units below its resting
                // point.
                float scaleFactor = Screen.width / 1920f;
                _startPositionTop = _top.anchoredPosition - new Vector2(0f, 270 * scaleFactor);
                // The resting point is taken from wherever _top sits when Setup runs.
                _endPositionTop = _top.anchoredPosition;
                _canvasGroup.alpha = 0;
                // The detail panel is hidden again, so the next first click fades it in.
                _isAnimate = false;
            }

            public void Init()
            {
                // The callback reads GeneralFunc.Instance, so the wait is for that instance to
                // appear before the configs are read.
                MasterServerToolkit.Networking.MstTimer.WaitUntil(() => GeneralFunc.Instance!=null, ((timer) =>
                {
                    var heroConfigs = GeneralFunc.Instance.Hero.Configs;
                    
                    // Previews already exist, so they are reinitialised instead of created again;
                    // this assumes the config count has not grown.
                    if (_heroes.Count != 0)
                    {
                        for (int i = 0; i < _heroes.Count; i++)
                        {
                            HeroCollectorPreview collector =  _heroes[i].GetComponent<HeroCollectorPreview>();
                            InitUi(collector, heroConfigs[i], i);
                        }
                        return;
                    }
                    
                    // On the first run, one preview is created per config, with i passed as its
                    // hero index.
                    for (int i = 0; i < heroConfigs.Count; i++)
                    {
                        GameObject heroObject = UnityEngine.Object.Instantiate(_prefab, _parentSet);
                        _heroes.Add(heroObject);
                        
                        HeroCollectorPreview collector =  heroObject.GetComponent<HeroCollectorPreview>();
                        InitUi(collector, heroConfigs[i], i);
                        
                    }
                }), 4f);
            }

            private void InitUi(HeroCollectorPreview collector, HeroConfig config, int heroIndex)
            {
                collector.Init(config, heroIndex);
                // Removing the handler before adding it keeps a single subscription when a preview
                // is reinitialised.
                collector.OnClickEvent -= OnClickHero;
                collector.OnClickEvent += OnClickHero;
                _heroCollectorManager.RegisterHeroPreview(collector);
            }

            private void OnClickHero(HeroConfig heroConfig, int heroIndex)
            {
                // The selection is stored before the event fires, so listeners see the new index.
                CurrentHeroIndex = heroIndex;
                CurrentHeroConfig = heroConfig;

                OnClickToHeroEvent?.Invoke();
                
                string lang = YG.YG2.lang;
                
                // Any language other than ru shows the English texts, and the description is
                // prefixed with the name and a hyphen.
                _textName.text = lang == "ru" ? heroConfig.NameRu : heroConfig.NameEn;
                _textDescription.text = lang == "ru" ? heroConfig.NameRu + "-" + heroConfig.DescriptionRu : heroConfig.NameEn + "-" + heroConfig.DescriptionEn;
                
                _imageIconShort.sprite = heroConfig.IconShort;
                
                // Weapons 0, 1 and 2 fill the main, secondary and melee images, so each hero
                // config needs at least three weapons.
                _imageWeaponView.ImageMain.sprite = heroConfig.WeaponConfig.Weapons[0].Sprite;
                _imageWeaponView.ImageSecondary.sprite = heroConfig.WeaponConfig.Weapons[1].Sprite;
                _imageWeaponView.ImageMelee.sprite = heroConfig.WeaponConfig.Weapons[2].Sprite;
                
                // The intro animation plays only on the first click after Setup or OnDisable
                // resets the flag.
                if (_isAnimate == false)
                {
                    AnimateOnFirstView();
                    _isAnimate = true;
                }
            }
            
            public void OnDisable()
            {
                // Moves the panel back to its hidden start, clears the choice and resets the flag,
                // so the next click replays the intro.
                _isAnimate = false;
                _top.anchoredPosition = _startPositionTop;
                _canvasGroup.alpha = 0;
                CurrentHeroConfig = null;
                CurrentHeroIndex = 0;
                _heroCollectorManager.OnSceneSwitch();
            }

            private void AnimateOnFirstView()
            {
                // The panel slides from start to rest over 0.5 s with an OutBack ease, and only
                // when that ends do the details fade from 0 to 1 over 0.2 s.
                float timeMove = 0.5f;
                float timeFade = 0.2f;
                _top.DOAnchorPos(_endPositionTop, timeMove).SetEase(Ease.OutBack).OnComplete(() =>
                {
                    _canvasGroup.DOFade(1f, timeFade).From(0f);
                }).From(_startPositionTop);
            }
        }
        [Serializable]
        public class CharacterInfo
        {
            /// <summary>
            /// Starts at None; the team screen writes Blue or Red here.
            /// </summary>
            [field:SerializeField] public TeamType TeamType { get; set; } = TeamType.None;
        }
    }
}
