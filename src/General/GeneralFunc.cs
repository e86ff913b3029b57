/*
 * Gives the whole scene access, through Instance, to inspector-set configuration: constants such
 * as damage-number prefabs, match data, layer masks, colours, icons and effect data, plus hero
 * configs, localized capture-point texts and localized announcer clips. Awake caches Instance, a
 * scene search fills it when the cache is empty, and OnDisable clears it so a later access
 * searches again. The component also spawns floating damage and healing numbers from the
 * configured prefabs and picks the player-count word for the current YG2 language.
 */
using DamageNumbersPro;
using General.Interface;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace General
{
    public class GeneralFunc : MonoBehaviour
    {
        private static GeneralFunc _instance;
#nullable enable
        /// <summary>
        /// Returns the cached component, or searches the scene with FindObjectOfType when the cache
        /// is empty. The search can still return null if no active GeneralFunc exists, which is why
        /// this sits in a nullable section.
        /// </summary>
        public static GeneralFunc Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<GeneralFunc>();
                }
                return _instance;
            }
            private set => _instance = value;
        }
#nullable disable

        /// <summary>
        /// These are read-only views of the inspector sections below, with no setters, so their
        /// values change only through serialized data.
        /// </summary>
        public Constants Const => _constants;
        public HeroInfo Hero => _hero;
        public PointCaptureText PointText => _pointCaptureText;
        public SoundInfo Sound => _soundInfo;
        
        [SerializeField] private Constants _constants;
        [SerializeField] private HeroInfo _hero;
        [SerializeField] private PointCaptureText _pointCaptureText;
        [SerializeField] private SoundInfo _soundInfo;
        
        /// <summary>
        /// Awake overwrites the cache without checking for duplicates, so if two instances exist,
        /// the one that woke last is the one returned.
        /// </summary>
        private void Awake() => _instance = this;
        
        private void OnDisable()
        {
            // Clears the cache so later Instance reads search the scene again instead of returning
            // this disabled component.
            _instance = null;
            Instance = null;
        }

        /// <summary>
        /// Zero or negative amounts only log a warning. Otherwise Spawn is called on the damage
        /// prefab from Constants at the given world position.
        /// </summary>
        public void SpawnNumber(Vector3 position, int number)
        {
            if (number <= 0)
            {
                Debug.LogWarning("0 damage");
                return;
            }

            DamageNumber damageNumber = Const.DamageNumberPrefab;
            damageNumber.Spawn(position, number);
        }

        /// <summary>
        /// Uses the same guard and flow as SpawnNumber, but with the healing prefab. The warning
        /// text still reads "0 damage".
        /// </summary>
        public void SpawnHealthNumber(Vector3 position, int number)
        {
            if (number <= 0)
            {
                Debug.LogWarning("0 damage");
                return;
            }

            DamageNumber damageNumber = Const.HealthNumberPrefab;
            damageNumber.Spawn(position, number);
        }
        
        /// <summary>
        /// Returns the word, with its leading space, to put after a player count: Russian forms
        /// when YG2.lang is "ru" and English otherwise. Traced: 0 gives " ИГРОКОВ", 1 gives "
        /// ИГРОК", 3 gives " ИГРОКА" and 5 gives " ИГРОКОВ". In English only 1 gives " PLAYER".
        /// </summary>
        public string GetAddable(int count)
        {
            var lang = YG.YG2.lang;
            if (count == 0)
                return lang == "ru" ? " ИГРОКОВ" : " PLAYERS";

            if (count == 1)
                return lang == "ru" ? " ИГРОК" : " PLAYER";

            // Only 2, 3 and 4 reach this form. All other counts, including 5 and up and negatives,
            // fall through to the last return.
            switch (count)
            {
                case 2:
                case 3:
                case 4:
                    return lang == "ru" ? " ИГРОКА" : " PLAYERS";
            }

            return lang == "ru" ? " ИГРОКОВ" : " PLAYERS";
        }
        
         /// <summary>
         /// Holds the shared settings filled in the inspector. Each property just returns its
         /// serialized field, with no defaults or checks.
         /// </summary>
         [Serializable]
        public class Constants
        {
            /// <summary>
            /// Pairs one effect type with its effect data. Because Effects is a plain list, nothing
            /// stops two entries from sharing a type.
            /// </summary>
            [Serializable]
            public class EffectDataList
            {
                [SerializeField] private EffectType _effectType;
                [SerializeField] private EffectData _effectData;

                public EffectData EffectData => _effectData;
                public EffectType EffectType => _effectType;
            }
            
            /// <summary>
            /// Groups the capture-point background sprites so they appear as one foldout in the
            /// inspector.
            /// </summary>
            [Serializable]
            public class Sprites
            {
                [SerializeField] private Sprite _bluePointBackground;
                [SerializeField] private Sprite _yellowPointBackground;
                [SerializeField] private Sprite _defaultPointBackground;
                public Sprite BluePointBackground => _bluePointBackground;
                public Sprite YellowPointBackground => _yellowPointBackground;
                public Sprite DefaultPointBackground => _defaultPointBackground;
            }

            [SerializeField] private DamageNumber _damageNumberPrefab;
            [SerializeField] private DamageNumber _healthNumberPrefab;
            [SerializeField] private MatchTypeInfos _matchTypes;
            [SerializeField] private MatchMapInfos _matchMaps;
            [SerializeField] private LayerMask _wallLayer;
            [SerializeField] private LayerMask _layerRaycastFirstTeam;
            [SerializeField] private LayerMask _layerRaycastSecondTeam;
            [SerializeField] private LayerMask _searchEnemyLayer;
            [SerializeField] private float _timeDelaySpawnPlayer;
            [SerializeField] private Color _colorRedTeam;
            [SerializeField] private Color _colorBlueTeam;
            [SerializeField] private Color _colorDead;
            [SerializeField] private Color _colorAlive;
            [SerializeField] private Sprite _enemyIcon;
            [SerializeField] private List<EffectDataList> _effects;
            [SerializeField] private Sprites _sprites;
            
            public DamageNumber DamageNumberPrefab => _damageNumberPrefab;
            public LayerMask WallLayer => _wallLayer;
            public DamageNumber HealthNumberPrefab => _healthNumberPrefab;
            public LayerMask LayerRaycastFirstTeam => _layerRaycastFirstTeam;
            public LayerMask LayerRaycastSecondTeam => _layerRaycastSecondTeam;
            public LayerMask SearchEnemyLayer => _searchEnemyLayer;
            
            public Sprites Sprite => _sprites;
            public List<EffectDataList> Effects => _effects;
            public Sprite EnemyIcon => _enemyIcon;
            
            public Color ColorRedTeam => _colorRedTeam;
            public Color ColorBlueTeam => _colorBlueTeam;
            public Color ColorDead => _colorDead;
            public Color ColorAlive => _colorAlive;
            
            public MatchTypeInfos MatchTypes => _matchTypes;
            public MatchMapInfos MatchMaps => _matchMaps;
            public float TimeDelaySpawnPlayer => _timeDelaySpawnPlayer;
        }

        /// <summary>
        /// Holds capture-point messages as Russian and English pairs, plus one extra pair for
        /// king-of-the-hill. TextArea makes the fields multi-line in the inspector, and callers
        /// choose the language.
        /// </summary>
        [Serializable]
        public class PointCaptureText
        {
            [SerializeField, TextArea] private string _itsMyPointTextRu;
            [SerializeField, TextArea] private string _itsMyPointTextEn;
            [SerializeField, TextArea] private string _itsNoMyPointAndBlockedTextRu;
            [SerializeField, TextArea] private string _itsNoMyPointAndBlockedTextEn;
            [SerializeField, TextArea] private string _itsMyPointTextRuKingOfTheHill;
            [SerializeField, TextArea] private string _itsMyPointTextEnKingOfTheHill;

            public string ItsMyPointTextEn => _itsMyPointTextEn;
            public string ItsMyPointTextRu => _itsMyPointTextRu;
            public string ItsNoMyPointAndBlockedTextEn => _itsNoMyPointAndBlockedTextEn;
            public string ItsNoMyPointAndBlockedTextRu => _itsNoMyPointAndBlockedTextRu;
            public string ItsMyPointTextEnKingOfTheHill => _itsMyPointTextEnKingOfTheHill;
            public string ItsMyPointTextRuKingOfTheHill => _itsMyPointTextRuKingOfTheHill;
        }

        /// <summary>
        /// Wraps the hero configuration list so it appears as a single field in the inspector.
        /// </summary>
        [Serializable]
        public class HeroInfo
        {
            [SerializeField] private List<HeroConfig> _configs;
            public List<HeroConfig> Configs => _configs;
        }

        /// <summary>
        /// Holds announcer clips, six per language, in separate Ru and En fields. Nothing here
        /// selects by language, so callers pick the matching property.
        /// </summary>
        [Serializable]
        public class SoundInfo
        {
            [SerializeField] private AudioClip _audoClipOnGameStartRu;
            [SerializeField] private AudioClip _audoClipVictoryRu;
            [SerializeField] private AudioClip _audoClipDefeatRu;
            [SerializeField] private AudioClip _audoClipOnEnemyTryCapturePointRu;
            [SerializeField] private AudioClip _audoClipOnMyTeamCapturedPointRu;
            [SerializeField] private AudioClip _audoClipOnMyTeamLostPointRu;
            [SerializeField] private AudioClip _audoClipOnGameStartEn;
            [SerializeField] private AudioClip _audoClipVictoryEn;
            [SerializeField] private AudioClip _audoClipDefeatEn;
            [SerializeField] private AudioClip _audoClipOnEnemyTryCapturePointEn;
            [SerializeField] private AudioClip _audoClipOnMyTeamCapturedPointEn;
            [SerializeField] private AudioClip _audoClipOnMyTeamLostPointEn;

            public AudioClip OnGameStartRu => _audoClipOnGameStartRu;
            public AudioClip OnEnemyTryCapturePointRu => _audoClipOnEnemyTryCapturePointRu;
            public AudioClip OnMyTeamCapturedPointRu => _audoClipOnMyTeamCapturedPointRu;
            public AudioClip OnMyTeamLostPointRu => _audoClipOnMyTeamLostPointRu;

            public AudioClip VictoryRu => _audoClipVictoryRu;
            public AudioClip DefeatRu => _audoClipDefeatRu;

            public AudioClip OnGameStartEn => _audoClipOnGameStartEn;
            public AudioClip OnEnemyTryCapturePointEn => _audoClipOnEnemyTryCapturePointEn;
            public AudioClip OnMyTeamCapturedPointEn => _audoClipOnMyTeamCapturedPointEn;
            public AudioClip OnMyTeamLostPointEn => _audoClipOnMyTeamLostPointEn;

            public AudioClip VictoryEn => _audoClipVictoryEn;
            public AudioClip DefeatEn => _audoClipDefeatEn;
        }
    }
}
