/*
 * Networked health, team and layer state for a player character, with the server writing every
 * SyncVar and broadcasting changes to observers as events. Clients request changes through server
 * RPCs (layer, team, health, respawn), and the server answers with observer RPCs that raise
 * OnEnemyDamageEvent, OnEnemyDamageWithDirectionEvent or OnEnemyDeathEvent. Init must run on the
 * owning client to set the team, seed health and hook the input handler. Only the owner starts a
 * once-per-second loop that asks the server to decay health above the base maximum and to
 * regenerate health below it. Lethal damage marks the character dead, credits the killer's score,
 * updates the kill feed, and makes the owner request a delayed respawn.
 */
using System;
using DamageNumbersPro;
using FishNet.CodeGenerating;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Game.Loop;
using General;
using General.Interface;
using Online.Boot;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Game.Enemy
{
    public class Enemy : NetworkBehaviour, IEnemy, IDamageable
    {
        /// <summary>
        /// Base maximum health, set by Server_InitHealth; the clamps in ApplyDamage, Server_Respawn
        /// and the health-change methods use it as the upper bound.
        /// </summary>
        [AllowMutableSyncType]
        [SerializeField]
        public SyncVar<int> _maxHealth = new();

        [AllowMutableSyncType]
        [SerializeField]
        public SyncVar<int> CurrentHealth = new();

        [AllowMutableSyncType]
        [SerializeField]
        public SyncVar<bool> IsDead = new();

        /// <summary>
        /// Team as seen by every peer; GetTeam reads it, including for the kill feed.
        /// </summary>
        [AllowMutableSyncType]
        [SerializeField]
        public SyncVar<TeamType> CharacterInfo = new();
        /// <summary>
        /// Local copy of the team set in Init, so it is known only where Init ran;
        /// OnChangeCharacter depends on it.
        /// </summary>
        private TeamType _characterInfoMember = TeamType.None;
        
        /// <summary>
        /// Team layer chosen by the owner; non-owners apply it in OnStartClient to match the
        /// owner's choice.
        /// </summary>
        [AllowMutableSyncType]
        [SerializeField]
        public SyncVar<int> _layer = new();
        
        [SerializeField]
        private bool _isTerpila;
        
        public event System.Action<int> OnEnemyDamageEvent;
        
        public event System.Action<int, Vector3> OnEnemyDamageWithDirectionEvent;

        public event System.Action<bool> OnEnemyDeathEvent; // true dead; false alive;

        public event System.Action OnEnemyHealEvent;

        private Online.Player.IInputHandler _inputHandler;
        
        /// <summary>
        /// Reusable overlap buffer for OnChangeCharacter: at most 15 hits are seen per query.
        /// </summary>
        private Collider[] _colliders = new Collider[15];
        
        private Coroutine _coroutineCheckHealth;
        
        /// <summary>
        /// Divisor for the decay of extra health; the excess over base maximum is removed in
        /// roughly this many one-second ticks.
        /// </summary>
        private const int SECONDS_TO_FULL_REDUCE_HEALTH = 15;

        private int _layerFirstTeam = 12;

        private int _layerSecondTeam = 13;

        /// <summary>
        /// Set once the owner's layer round-trip completes, so a later OnStartClient does not send
        /// Server_ChangeLayer again.
        /// </summary>
        private bool _isInit = false;

        
        #region Update Health
        
        /// <summary>
        /// Runs forever on the owning client: decay is requested before healing on each tick, and
        /// both go through the server RPC.
        /// </summary>
        private System.Collections.IEnumerator CheckHealth()
        {
            while (true)
            {
                yield return new WaitForSeconds(1f);
                OnHealthPrepareReduce();
                OnHealthPrepareHeal();
            }
        }

        private void OnHealthPrepareReduce()
        {
            // Decay step is derived from the two configured maxima, not from current health.
            // Example: extra max 150, base 100 gives diff 50, 50 / 15 = 3 per tick by integer
            // division; a diff below 15 gives a step of 0.
            var currentMaxHealth = GetMaxHealthWithExtraHeal();

            if (CurrentHealth.Value > _maxHealth.Value)
            {
                var diff = currentMaxHealth - _maxHealth.Value;
                var countPerSecond = diff / SECONDS_TO_FULL_REDUCE_HEALTH;
                // Passing true lets the clamp use the extra maximum, so this reduction is not cut
                // straight down to base maximum.
                Server_ChangeHealth(-countPerSecond, true);
            }
        }
        
        private void OnHealthPrepareHeal()
        {
            // Regeneration stops at base maximum; any health above it is left to the decay path.
            if (CurrentHealth.Value >= _maxHealth.Value)
            {
                return;
            }
            
            var ownerConnection = GetComponent<NetworkObject>().Owner;
            if (ownerConnection == null)
            {
                return;
            }

            var player = GameDataManager.Instance.GetPlayerData(ownerConnection);
            if (player == null)
            {
                return;
            }

            // Regeneration rate comes from the hero config indexed by the owner's chosen
            // character.
            var heroConfig = GeneralFunc.Instance.Hero.Configs[player.IndexCharacter];

            Server_ChangeHealth(heroConfig.HealPerSecond, false);
        }
        
        #endregion
        
        public override void OnStartServer()
        {
            // Runs on the server; MakeFullHealth only acts when the client side is initialized
            // too, as on a host.
            MakeFullHealth();
        }
        
        public override void OnStartClient()
        {
            // When _isTerpila is set, no layer or health loop is set up on clients.
            if (_isTerpila)
            {
            }
            else if (!IsOwner)
            {
                // Non-owners copy the layer the owner already sent to the server.
                ChangeLayer(_layer.Value);
            }
            else
            {
                if (_isInit) return;
                
                // The owner picks the first-team layer for Blue and the second-team layer for any
                // other team or a missing interface.
                int layer = InterfaceManager.Instance?.Character.Info.TeamType == TeamType.Blue 
                    ? _layerFirstTeam : _layerSecondTeam;
                Server_ChangeLayer(layer);
                
                if (IsClientInitialized &&  _coroutineCheckHealth == null)
                {
                    _coroutineCheckHealth = StartCoroutine(CheckHealth());
                }
            }
        }

        /// <summary>
        /// Must be called on the owning client, because both ChangeTeam and Server_InitHealth are
        /// server RPCs sent by the owner.
        /// </summary>
        public void Init(Interface_ChoseCharacter.CharacterInfo characterInfo, Online.Player.IInputHandler inputHandler)
        {
            _characterInfoMember = characterInfo.TeamType;
            
            int maxHealth = InterfaceManager.Instance.Character.Hero.CurrentHeroConfig.MaxHealth;
            ChangeTeam(_characterInfoMember);
            Server_InitHealth(maxHealth);
            
            _inputHandler = inputHandler;
            // Returns from OnChangeCharacter are read by the input handler; the subscription is
            // removed in OnDestroy.
            _inputHandler.OnChangeCharacterFunc += OnChangeCharacter;
        }
        
        private void OnDestroy()
        {
            if (_inputHandler != null)
            {
                _inputHandler.OnChangeCharacterFunc -= OnChangeCharacter;
            }
        }

        [ServerRpc]
        private void Server_ChangeLayer(int layer)
        {
            _layer.Value = layer;
            Observers_ChangeLayer(layer);
        }
        
        /// <summary>
        /// RunLocally makes the sending owner apply the layer immediately as well as every
        /// observer.
        /// </summary>
        [ObserversRpc(RunLocally = true)]
        private void Observers_ChangeLayer(int layer)
        {
            ChangeLayer(layer);
            
            if (base.IsOwner)
            {
                // The owner moves its whole hierarchy to layer 3 and then restores only the root
                // to the team layer, so its own children end up on a different layer from what
                // other peers see.
                ChangeLayer(3);
                gameObject.layer = layer;
                _isInit = true;
            }
        }

        private void ChangeLayer(int layer)
        {
            // Includes the root transform, so every object in the hierarchy gets the layer.
            var childer = GetComponentsInChildren<Transform>();
            
            gameObject.layer = layer;
            foreach (var child in childer)
            {
                child.gameObject.layer = layer;
            }
        }
        
        /// <summary>
        /// Answers whether a character change is allowed. Without a team the result is the inverse
        /// of isMoveOrShoot; otherwise it is true only when a trigger place of the same team lies
        /// within 1 unit.
        /// </summary>
        private bool OnChangeCharacter(bool isMoveOrShoot)
        {
            if (_characterInfoMember == TeamType.None)
            {
                return !isMoveOrShoot;
            }
            
            Vector3 pos = transform.position;
            float radius = 1.0f;
            // Trigger colliders are included, since team places are detected through trigger
            // volumes.
            int count = Physics.OverlapSphereNonAlloc(pos, radius, _colliders, Physics.AllLayers, QueryTriggerInteraction.Collide);

            for (int i = 0; i < count; ++i)
            {
                if (_colliders[i] != null)
                {
                    if (_colliders[i].TryGetComponent(out Game.Loop.TriggerPlaceBase triggerPlaceBase))
                    {
                        if (triggerPlaceBase.TeamType == _characterInfoMember)
                        {
                            // The buffer is cleared on both exits so no collider references from
                            // this query stay held.
                            Array.Clear(_colliders, 0, _colliders.Length);
                            InterfaceManager.Instance.ScopeOverlay.DisableScopeOverlay();
                            return true;
                        }
                    }
                }
            }

            Array.Clear(_colliders, 0, _colliders.Length);
            return false;
        }
        #region Health

        [ServerRpc]
        private void Server_InitHealth(int maxHealth)
        {
            _maxHealth.Value = maxHealth;
            // Adds the full maximum to the current value and clamps. Example: current 0, max 100
            // gives 100; current 40 gives 140, clamped to 100.
            CurrentHealth.Value = Mathf.Clamp(CurrentHealth.Value + maxHealth, 0, maxHealth);
            Observer_InitHealth(maxHealth);
        }

        [ObserversRpc(RunLocally = true, ExcludeServer = true)]
        private void Observer_InitHealth(int health)
        {
            // Health is reported through the damage event so listeners treat initialization like
            // any other health update.
            OnEnemyDamageEvent?.Invoke(health);
        }
        
        public void MakeFullHealth()
        {
            if (IsClientInitialized)
            {
                // Adding the whole maximum and clamping fills health from any starting value.
                Server_ChangeHealth(_maxHealth.Value, false);
            }
        }

        /// <summary>
        /// Server-side twin of Server_ChangeHealth with the same clamp logic, for callers already
        /// on the server.
        /// </summary>
        [Server]
        public void AddHealth(int health, bool addExtraHealth)
        {
            int val = CurrentHealth.Value + health;
            int maxHealth = _maxHealth.Value;
            
            if (addExtraHealth)
            {
                // With extra health allowed, the clamp ceiling becomes the hero's extended maximum
                // rather than the base one.
                maxHealth = GetMaxHealthWithExtraHeal();
            }
            
            int newHealth = Mathf.Clamp(val, 0, maxHealth);
            CurrentHealth.Value = newHealth;
            Observer_OnHealthChange(newHealth);
        }
        
        /// <summary>
        /// Owner-sent entry point used by the health loop and MakeFullHealth; a negative amount
        /// reduces health.
        /// </summary>
        [ServerRpc]
        public void Server_ChangeHealth(int health, bool addExtraHealth)
        {
            int val = CurrentHealth.Value + health;
            int maxHealth = _maxHealth.Value;
            
            if (addExtraHealth)
            {
                maxHealth = GetMaxHealthWithExtraHeal();
            }
            
            int newHealth = Mathf.Clamp(val, 0, maxHealth);
            CurrentHealth.Value = newHealth;
            Observer_OnHealthChange(newHealth);
        }

        [ObserversRpc(RunLocally = true, ExcludeServer = true)]
        private void Observer_OnHealthChange(int health)
        {
            OnEnemyDamageEvent?.Invoke(health);
        }
        
        /// <summary>
        /// Used for non-lethal hits so listeners also receive the unit direction toward the
        /// attacker.
        /// </summary>
        [ObserversRpc(RunLocally = true, ExcludeServer = true)]
        private void Observer_OnHealthChangeWithDirection(int health, Vector3 damageDirection)
        {
            OnEnemyDamageEvent?.Invoke(health);
            OnEnemyDamageWithDirectionEvent?.Invoke(health, damageDirection);
        }

        [Client]
        [ServerRpc]
        private void TEST_APPLAYDAMAGE(DamageData damageData)
        {
            ApplyDamage(damageData);
        }
        
        [Server]
        public void ApplyDamage(DamageData damageData)
        {
            // A null EnemyObject means damage without a known source: no self-check, no direction,
            // no score.
            bool isEnemyObjectValid = damageData.EnemyObject != null;
            // The owner compared against is taken from the root object of this hierarchy.
            var enemyParentNetObject = gameObject.transform.root.GetComponent<NetworkObject>();
            
            // Self-damage is blocked by comparing owners unless NeedApplayShooter asks to apply it
            // anyway.
            if (isEnemyObjectValid && !damageData.NeedApplayShooter)
            {
                if (damageData.EnemyObject.Owner == enemyParentNetObject.Owner)
                {
                    Debug.Log("Can't apply damage to self");
                    return;
                }
            }
            
            var damageSide = Vector3.zero;
            if (isEnemyObjectValid && damageData.EnemyObject != null)
            {
                var diffDir = damageData.EnemyObject.transform.position - transform.position;
                damageSide = diffDir.normalized;
            }
            
            // val keeps the unclamped result; it decides death and is the value sent to observers
            // on the non-lethal path.
            int val = CurrentHealth.Value - damageData.Damage;
            CurrentHealth.Value = Mathf.Clamp(val, 0, _maxHealth.Value);

            // IsDead guards against scoring and death events twice when a dead character keeps
            // taking hits.
            if (val <= 0 && !IsDead.Value)
            {
                /* Get defeat */
                if (isEnemyObjectValid && 
                    isEnemyObjectValid &&
                    enemyParentNetObject.Owner != damageData.EnemyObject.Owner)
                {
                    // Stats
                    GameDataManager.Instance.AddScore(damageData.EnemyObject.Owner);
                }
                
                IsDead.Value = true;
                
                // The killer object travels with the death event so clients can build the kill
                // feed and pass it on to respawn.
                Observer_OnDeathChange(true, damageData.EnemyObject);
            }
            else
            {
                Observer_OnHealthChangeWithDirection(val, damageSide);
            }
        }
        
        [ObserversRpc(RunLocally = true, ExcludeServer = true)]
        private void Observer_OnDeathChange(bool isDead, NetworkObject enemyObject)
        {
            OnEnemyDeathEvent?.Invoke(isDead);
            
            if (isDead && enemyObject != null)
            {
                // Kill feed is added only for deaths with a known killer; the respawn call passes
                // null and skips it.
                AddKillFeedToInterface(enemyObject);
            }
            
            // Only the owning client asks for its own respawn, after the delay from GeneralFunc
            // constants, passing its team and freshly generated player data.
            if (IsOwner && isDead)
            {
                InterfaceManager interfaceManager = InterfaceManager.Instance;
                if (interfaceManager != null)
                {
                    GamePlayerData gamePlayerData = interfaceManager.Character.GeneratePlayerData();
                    
                    PlayerSpawnerOnline.Instance.RequestPlayerSpawn(
                        GetTeam(),
                        gamePlayerData, 
                        true, 
                        GeneralFunc.Instance.Const.TimeDelaySpawnPlayer,
                        enemyObject);
                }
                else
                {
                    Debug.LogError("InterfaceManager.Instance is null");
                }
            }
        }
        
        private void AddKillFeedToInterface(NetworkObject killerObject)
        {
            // Skipped silently when no kill feed interface exists on this peer.
            if (InterfaceManager.Instance?.KillFeed == null) return;
            
            string killerName = "Unknown";
            TeamType killerTeam = TeamType.None;
            
            if (killerObject != null)
            {
                // The killer's team and name are read only when the killer object carries an Enemy
                // component; otherwise they stay "Unknown" and None.
                var killerEnemy = killerObject.GetComponent<Enemy>();
                if (killerEnemy != null)
                {
                    killerTeam = killerEnemy.GetTeam();
                    
                    var killerConnection = killerObject.Owner;
                    if (killerConnection != null)
                    {
                        var nicknameView = killerObject.GetComponentInChildren<NicknameView>();
                        if (nicknameView != null)
                        {
                            killerName = nicknameView.Nickname.Value;
                        }
                    }
                }
            }
            
            string victimName = "Unknown";
            TeamType victimTeam = GetTeam();
            
            var victimConnection = GetComponent<NetworkObject>().Owner;
            if (victimConnection != null)
            {
                var nicknameView = GetComponentInChildren<NicknameView>();
                if (nicknameView != null)
                {
                    victimName = nicknameView.Nickname.Value;
                }
            }
            
            InterfaceManager.Instance.KillFeed.AddKillFeed(
                killerName, 
                victimName,
                killerTeam, 
                victimTeam
            );
        }
        
        public void Respawn()
        {
            Server_Respawn();
        }
        
        [ServerRpc]
        private void Server_Respawn()
        {
            // Respawn only acts on a dead character, so repeated calls do not reset health.
            if (!IsDead.Value) return;
            
            IsDead.Value = false;
            CurrentHealth.Value = _maxHealth.Value;
            
            Observer_OnHealthChange(CurrentHealth.Value);
            // Sending false lets listeners restore the alive state; the null killer skips kill
            // feed and respawn requests.
            Observer_OnDeathChange(false, null);
        }

        #endregion
        
        #region Getters
        
        public int GetCurrentHealth()
        {
            return CurrentHealth.Value;
        }
        
        public int GetMaxHealth()
        {
            // Falls back to current health while the maximum is still 0, before Server_InitHealth
            // has run.
            return _maxHealth.Value != 0 ? _maxHealth.Value : CurrentHealth.Value;
        }
        
        /// <summary>
        /// Returns the hero's extended maximum when the owner's player data is found, otherwise the
        /// base maximum.
        /// </summary>
        public int GetMaxHealthWithExtraHeal()
        {
            var ownerConnection = GetComponent<NetworkObject>().Owner;
            if (ownerConnection == null)
            {
                return _maxHealth.Value;
            }
                    
            var player = GameDataManager.Instance.GetPlayerData(ownerConnection);
            if (player == null)
            {
                return _maxHealth.Value;
            }
                    
            var heroConfig = GeneralFunc.Instance.Hero.Configs[player.IndexCharacter];
            return heroConfig.MaxHealthWithExtraHeal;
        }
        
        public TeamType GetTeam()
        {
            return CharacterInfo.Value;
        }
        
        private void ChangeTeam(TeamType teamType)
        {
            Server_ChangeTeam(teamType);
        }
        
        [ServerRpc]
        private void Server_ChangeTeam(TeamType teamType)
        {
            CharacterInfo.Value = teamType;
            
            Observers_ChangeTeam(teamType);
        }

        [ObserversRpc(RunLocally = true, ExcludeServer = true)]
        private void Observers_ChangeTeam(TeamType newTeam)
        {
        }
        
        /// <summary>
        /// Identifies this component instance by Unity's instance ID.
        /// </summary>
        public int GetInstance()
        {
            return this.GetInstanceID();
        }

        public NetworkObject GetNetworkObject()
        {
            return this.gameObject.GetComponent<NetworkObject>();
        }
        
        #endregion
    }
}
