// The game's assets, built in code once per peer as the engine would load them: match modes and maps, heroes with their
// weapon groups, the networked prefabs (the player, every weapon), projectiles, trails, particles, crosshairs, effects and
// the GeneralFunc constants. Art is blank.
using System;
using System.Collections.Generic;
using System.Linq;
using DamageNumbersPro;
using FIMSpace.FProceduralAnimation;
using FishNet.Component.Animating;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Game.Enemy;
using Game.Enemy.Effects;
using Game.Weapons;
using Game.Weapons.Melee;
using Game.Weapons.Projectile;
using Game.Weapons.Shooting;
using Game.Weapons.Shooting.Raycast;
using General;
using General.Interface;
using KinematicCharacterController.Examples;
using KinematicCharacterControllerNetworked;
using KinematicCharacterControllerNetworked.Examples;
using Online.Boot;
using Online.Player;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Builds every shared asset the first time one is read. Each public property goes through
    /// Load, which runs Create once and then returns the backing field, so the first read of any
    /// property fills all the others too. Create fills the fields in an order where later steps
    /// read earlier ones: weapons read _particles and _interfaceConfig, Gun numbers prefabs by
    /// _spawnable.Count, and heroes take the weapon rows. AddGeneralFunc and AddNetworkManager hand
    /// the results to scene objects.
    /// </summary>
    public static class Assets
    {
        /// <summary>Each team's layer as the game numbers them (players, projectiles, dummies); the local player's own parts are on 3.</summary>
        public const int FirstTeamLayer = 12, SecondTeamLayer = 13;

        /// <summary>
        /// Set before Create runs, so a property read during Create would return the field as it
        /// stands instead of starting Create again.
        /// </summary>
        static bool _loaded;
        static HeroConfig[] _heroes;
        static MatchTypeInfos _matchTypes;
        static MatchMapInfos _matchMaps;
        static InterfaceConfigInfo _interfaceConfig;
        static WeaponParticleConfig _particles;
        static EffectData[] _effects;
        /// <summary>
        /// Prefabs for the numbers shown for damage and for healing. Both carry DamageNumber, have
        /// no property of their own and are only handed on through AddGeneralFunc.
        /// </summary>
        static DamageNumber _damageNumber, _healthNumber;
        static NetworkObject _player;
        static OrbitalCamera _sceneCamera;
        /// <summary>
        /// Networked prefabs in PrefabId order: the player at 0, then each weapon as Gun adds it.
        /// </summary>
        static List<NetworkObject> _spawnable;

        /// <summary>
        /// All properties share the one load, so reading Heroes also builds the player, the weapons
        /// and the match infos.
        /// </summary>
        public static HeroConfig[] Heroes => Load(ref _heroes);
        public static MatchTypeInfos MatchTypes => Load(ref _matchTypes);
        public static MatchMapInfos MatchMaps => Load(ref _matchMaps);
        public static InterfaceConfigInfo InterfaceConfig => Load(ref _interfaceConfig);
        /// <summary>Every networked prefab in a fixed order (the player, then the weapons); PrefabId is the index.</summary>
        public static List<NetworkObject> SpawnablePrefabs => Load(ref _spawnable);
        public static NetworkObject Player => Load(ref _player);
        /// <summary>The spawner's own camera, orbiting the dead player's killer.</summary>
        public static OrbitalCamera SceneCamera => Load(ref _sceneCamera);

        public static GeneralFunc AddGeneralFunc(Transform parent = null)
        {
            // This Load call also fills _damageNumber and _healthNumber, which are read directly
            // below.
            EffectData[] effects = Load(ref _effects);
            GeneralFunc func = Build.Add<GeneralFunc>("GeneralFunc", parent);
            // Layer masks are bit masks of layer numbers: 1 << 12 is 4096 for the first team and 1
            // << 13 is 8192 for the second, so the enemy search mask is 12288. The wall mask 1 is
            // layer 0 alone. Effect types are numbered from 1 by array position, so Burning gets
            // EffectType 1 and Poisoning gets 2.
            Build.Get<GeneralFunc.Constants>(func, "_constants")
                .Set("_damageNumberPrefab", _damageNumber).Set("_healthNumberPrefab", _healthNumber)
                .Set("_matchTypes", MatchTypes).Set("_matchMaps", MatchMaps)
                .Set("_wallLayer", (LayerMask)1).Set("_layerRaycastFirstTeam", (LayerMask)(1 << FirstTeamLayer))
                .Set("_layerRaycastSecondTeam", (LayerMask)(1 << SecondTeamLayer)).Set("_searchEnemyLayer", (LayerMask)(1 << FirstTeamLayer | 1 << SecondTeamLayer))
                .Set("_timeDelaySpawnPlayer", 6f)
                .Set("_colorRedTeam", new Color(0.9f, 0.75f, 0.1f)).Set("_colorBlueTeam", new Color(0.2f, 0.45f, 0.95f))
                .Set("_colorDead", Color.gray).Set("_colorAlive", Color.white)
                .Set("_effects", effects.Select((e, i) => new GeneralFunc.Constants.EffectDataList()
                    .Set("_effectType", (EffectType)(i + 1)).Set("_effectData", e)).ToList());
            // The hero configs go in as a list in the same order as the Heroes array.
            Build.Get<GeneralFunc.HeroInfo>(func, "_hero").Set("_configs", Heroes.ToList());
            // The point messages in Russian and English, including the King of the Hill variant.
            Build.Get<GeneralFunc.PointCaptureText>(func, "_pointCaptureText")
                .Set("_itsMyPointTextRu", "Это точка вашей команды: защищайте её")
                .Set("_itsMyPointTextEn", "This is your team's point: defend it")
                .Set("_itsNoMyPointAndBlockedTextRu", "Точка закрыта: сначала захватите соседнюю")
                .Set("_itsNoMyPointAndBlockedTextEn", "This point is locked: capture the one before it first")
                .Set("_itsMyPointTextRuKingOfTheHill", "Ваша команда держит высоту: удержите её")
                .Set("_itsMyPointTextEnKingOfTheHill", "Your team holds the hill: keep it");
            return func;
        }

        /// <summary>
        /// Reading SpawnablePrefabs runs the full load, so every weapon prefab exists and has its
        /// PrefabId before the manager receives the list.
        /// </summary>
        public static NetworkManager AddNetworkManager(Transform parent = null)
        {
            NetworkManager manager = Build.Add<NetworkManager>("NetworkManager", parent);
            manager.SpawnablePrefabs = SpawnablePrefabs;
            return manager;
        }

        /// <summary>Sets an engine reference for which the fill made a blank child, dropping that child.</summary>
        public static T Link<T>(this T holder, string field, object value) where T : Component
        {
            // The child is removed only when the field's current value is a component on a direct
            // child of the holder, named exactly as the field. Any other value is simply
            // overwritten. For example, if a projectile's _rigidbody points at a child named
            // "_rigidbody", Link("_rigidbody", rb) destroys that child and then sets rb.
            if (Build.Get<object>(holder, field) is Component blank && blank.transform.parent == holder.transform && blank.name == field)
                Object.DestroyImmediate(blank.gameObject);
            return holder.Set(field, value);
        }

        static T Load<T>(ref T field)
        {
            // The field is read only after Create, so the caller gets what Create stored there.
            if (!_loaded)
            {
                _loaded = true;
                Create();
            }
            return field;
        }

        /// <summary>
        /// Builds everything in dependency order. It makes the infos and effects first, then the
        /// particles and number prefabs, the scene camera, the player as prefab 0, then the weapon
        /// prefabs, and last the heroes that reference them.
        /// </summary>
        static void Create()
        {
            // The modes the game has a mode manager for (Free and FlagCapture have none).
            (MatchType type, string en, string ru, string aboutEn, string aboutRu)[] modes =
            {
                (MatchType.PointCapture, "Point Capture", "Захват точек", "Capture the points one after another; the team that holds them all wins the round.",
                    "Захватывайте точки одну за другой: раунд выигрывает команда, удержавшая все."),
                (MatchType.HoldThePoint, "King of the Hill", "Царь горы", "Hold the point in the middle until your team's timer runs out.",
                    "Удерживайте точку в центре, пока не истечёт таймер вашей команды."),
                (MatchType.DeathMatch, "Death Match", "Бойня", "The first team to reach the kill count wins the round.",
                    "Раунд выигрывает команда, первой набравшая нужное число убийств."),
            };
            // Each mode becomes a MatchTypeInfo with both names, an icon named after the English
            // name, its type and both descriptions.
            _matchTypes = Build.Asset<MatchTypeInfos>("MatchTypeInfos").Set("_matchTypes", modes.Select(m => Info(new MatchTypeInfo(), (m.en, m.ru))
                .Set("_type", m.type).Set("_descriptionEn", m.aboutEn).Set("_descriptionRu", m.aboutRu)).ToList());
            (string en, string ru)[] maps = { ("Terminal", "Терминал"), ("Building", "Стройка"), ("Trampolines", "Трамплины"),
                ("Arena 1", "Арена 1"), ("Arena 2", "Арена 2"), ("Arena 3", "Арена 3") };
            // Map types are numbered from 1 by array position: Terminal gets MatchMapType 1 and
            // Arena 3 gets 6. Reordering this array changes which type each name labels.
            _matchMaps = Build.Asset<MatchMapInfos>("MatchMapInfos").Set("_matchMaps", maps.Select((m, i) => Info(new MatchMapInfo(), m)
                .Set("_type", (MatchMapType)(i + 1))).ToList());

            _interfaceConfig = Build.Asset<InterfaceConfigInfo>("InterfaceConfigInfo");
            _effects = new[] { ("Burning", "Горение"), ("Poisoning", "Отравление") }
                .Select(e => Build.Asset<EffectData>(e.Item1).Set("_nameEn", e.Item1).Set("_nameRu", e.Item2)).ToArray();
            // The particle config must exist before any Gun call, because every weapon takes it.
            _particles = Build.Asset<WeaponParticleConfig>("WeaponParticleConfig")
                .Set("_hit", Particle("Hit")).Set("_muzzle", Particle("Muzzle")).Set("_bullet", Particle("Bullet")).Set("_hitDecal", Particle("HitDecal"));
            _damageNumber = Build.Prefab("DamageNumber", typeof(DamageNumber)).GetComponent<DamageNumber>();
            _healthNumber = Build.Prefab("HealthNumber", typeof(DamageNumber)).GetComponent<DamageNumber>();

            // The scene camera is tagged MainCamera, the tag that Camera.main looks for.
            GameObject sceneCamera = Build.Prefab("SceneCamera", typeof(Camera), typeof(AudioListener), typeof(ExampleCharacterCamera), typeof(OrbitalCamera));
            sceneCamera.tag = "MainCamera";
            _sceneCamera = sceneCamera.GetComponent<OrbitalCamera>();
            // The player is made before any weapon and takes id 0 and the first slot. Gun then
            // uses the list's count as each next id, which keeps every PrefabId equal to its
            // index.
            _player = MakePlayer();
            _player.PrefabId = 0;
            _spawnable = new List<NetworkObject> { _player };

            // One trail prefab with a 0.05 s lifetime, shared by every raycast gun that is given a
            // trail.
            TrailRenderer trail = Build.Prefab("BulletTrail", typeof(TrailRenderer)).GetComponent<TrailRenderer>();
            trail.time = 0.05f;
            // The knife is made once and appended to every hero's row, so all heroes share one
            // knife prefab. It takes PrefabId 1.
            Weapon knife = Gun<WeaponMelee>("Knife", 35, 45, 0.6f);
            // The melee hit area is a sphere placed 1 unit ahead along local z.
            Build.Get<OverlapSettings>(knife, "_overlapSettings").Set("_overlapType", OverlapType.Sphere).Set("_offset", new Vector3(0f, 0f, 1f));
            // Each row is one hero's pair of weapons, matched to the heroes array by index: row 0
            // is the Soldier and row 4 the Engineer. Array items are built left to right, so ids
            // follow this order: Rifle 2, RocketLauncher 3, SniperRifle 4, and so on through
            // Shotgun 11. Launchers' shells take no id.
            Weapon[][] groups =
            {
                new Weapon[] { Gun<RaycastGun>("Rifle", 12, 18, 0.1f).Set("_trail", trail), Launcher<ExplosiveProjectile>("RocketLauncher", 60, 90, 4) },
                new Weapon[] { Gun<RaycastGun_Scope>("SniperRifle", 50, 60, 1f, 5).Set("_trail", trail).Set("_scopeFOV", 20f), Gun<RaycastGun_NoAmmo>("Pistol", 10, 15, 0.3f).Set("_trail", trail) },
                new Weapon[] { Gun<RaycastGun_Minigun>("Minigun", 6, 9, 0.05f).Set("_trail", trail).Set("_timeToSpin", 0.5f).Set("_loseVelocityOnSpinInPersent", 50),
                    Gun<RaycastGun_Fire>("Flamethrower", 3, 5, 0.1f).Set("_distance", 8f).Set("_castType", CastType.Box).Set("_raycastType", RaycastType.Multi)
                        .Set("_effectToApply", EffectType.Burning).Set("_effectValue", 4).Set("_effectDuration", 3f) },
                new Weapon[] { Gun<RaycastGun_HealingRay>("HealingRay", 5, 8, 0.2f).Set("_healingValue", 10),
                    Launcher<ProjectileCollisionScan_Healing>("HealingLauncher", 20, 30, 6, typeof(ProjectileWeapon_Healing)) },
                new Weapon[] { Launcher<ProjectileCollisionScan>("Nailgun", 15, 20, 20),
                    Gun<RaycastGun>("Shotgun", 48, 72, 0.8f, 6).Set("_trail", trail).Set("_shotCount", 6).Set("_useSpread", true).Set("_spreadFactor", 0.05f) },
            };
            (string en, string ru, string aboutEn, string aboutRu, float speed, int health)[] heroes =
            {
                ("Soldier", "Солдат", "An automatic rifle and rockets for every fight.", "Автомат и ракеты на любой случай.", 10f, 150),
                ("Sniper", "Снайпер", "Hits hard from afar through a scope.", "Бьёт издалека через прицел.", 10f, 100),
                ("Heavy", "Громила", "A minigun and a flamethrower, slow but tough.", "Миниган и огнемёт: медленный, но крепкий.", 7f, 250),
                ("Medic", "Медик", "Heals teammates with a ray and healing shells.", "Лечит союзников лучом и снарядами.", 11f, 120),
                ("Engineer", "Инженер", "A nailgun and a shotgun for close quarters.", "Гвоздомёт и дробовик для ближнего боя.", 10f, 130),
            };
            // Ground and air speed are equal. The extra-heal cap uses integer math: 150 gives 225,
            // 100 gives 150, 250 gives 375 and 130 gives 195. Each group holds the hero's two
            // weapons plus the shared knife, with a sprite named after the weapon and one common
            // offset.
            _heroes = heroes.Select((h, i) => Build.Asset<HeroConfig>(h.en)
                .Set("_nameEn", h.en).Set("_nameRu", h.ru).Set("_descriptionEn", h.aboutEn).Set("_descriptionRu", h.aboutRu)
                .Set("_maxStableMoveSpeed", h.speed).Set("_maxAirMoveSpeed", h.speed).Set("_maxHealth", h.health)
                .Set("_maxHealthWithExtraHeal", h.health * 3 / 2).Set("_healPerSecond", 2)
                .Set("_weaponConfig", Build.Asset<WeaponGroupConfig>(h.en + "Weapons").Set("_weapons", groups[i].Append(knife)
                    .Select(w => new WeaponGroupConfig.WeaponList().Set("_weapon", w).Set("_sprite", new Sprite { name = w.name })
                        .Set("_offsetPosition", new Vector3(0.3f, -0.3f, 0.5f))).ToArray()))).ToArray();
        }

        /// <summary>
        /// Works for any MatchInfo and returns the same instance, so more Set calls can follow.
        /// </summary>
        static T Info<T>(T info, (string en, string ru) name) where T : MatchInfo => info.Set("_nameEn", name.en).Set("_nameRu", name.ru).Set("_icon", new Sprite { name = name.en });

        /// <summary>A pooled particle that plays once and returns to the pool.</summary>
        static ParticleSystem Particle(string name)
        {
            // particle.main returns a struct whose setters write through to the system, so
            // changing the local copy still changes the particle.
            ParticleSystem particle = Build.Prefab(name, typeof(ParticleSystem), typeof(ObjectPoolReturnParticle)).GetComponent<ParticleSystem>();
            var main = particle.main;
            main.loop = false;
            main.duration = 0.5f;
            return particle;
        }

        /// <summary>
        /// A weapon prefab: a networked object with its damage, fire rate, clip, particles and crosshairs. A gun has no animator:
        /// without one the game ends a reload at once. A projectile or melee weapon attacks again only at its fire clip's end
        /// event (OnAttackEnd), so it has an animator with that event, and the reload clip's end event (OnReloadEnd).
        /// </summary>
        static T Gun<T>(string name, int minDamage, int maxDamage, float fireRate, int clip = 30, Type type = null) where T : Weapon
        {
            // The type argument puts a subclass on the object in place of T (Launcher passes
            // ProjectileWeapon_Healing). The component is found by its Weapon base, and the cast
            // to T needs the added type to be T or to derive from it.
            GameObject go = Build.Prefab(name, typeof(NetworkObject), type ?? typeof(T));
            var weapon = (T)go.GetComponent(typeof(Weapon));
            // Damage is stored as a minimum and maximum in a Vector2Int; the Rifle gets (12, 18).
            weapon.Set("_damage", new Vector2Int(minDamage, maxDamage)).Set("_fireRate", fireRate)
                .Set("_particleConfig", _particles).Set("_interfaceConfig", _interfaceConfig);
            // A shooting weapon reloads one clip at a time and holds four clips in all. The
            // default clip of 30 gives 30 per reload and MaxAmmo 120; the RocketLauncher's clip of
            // 4 gives 16.
            if (weapon is WeaponShooting) weapon.Set("_clipSize", clip).Set("_maxReloadAmount", clip).Set("MaxAmmo", clip * 4);
            // Every raycast gun gets a range of 100 here. The Flamethrower's Set of 8 runs after
            // Gun returns, so it replaces this value.
            if (weapon is RaycastGun) weapon.Set("_distance", 100f);
            if (weapon is ProjectileWeapon || weapon is WeaponMelee)
            {
                // The fire rate is passed with the Fire event, so for these weapons the animator
                // event OnAttackEnd, not a timer, starts the next attack. The reload event is
                // given 0.3.
                var animator = go.AddComponent<Animator>();
                animator.AddEvent("Fire", fireRate, nameof(Weapon.OnAttackEnd));
                animator.AddEvent("Reload", 0.3f, nameof(WeaponShooting.OnReloadEnd));
                weapon.Set("_networkAnimator", go.AddComponent<NetworkAnimator>());
            }
            // The id is read from the count before adding, so it equals the index this prefab
            // gets.
            go.GetComponent<NetworkObject>().PrefabId = _spawnable.Count;
            _spawnable.Add(go.GetComponent<NetworkObject>());
            return weapon;
        }

        /// <summary>A projectile weapon firing pooled projectiles of that kind (moved by hand, colliding through a free rigidbody).</summary>
        static Weapon Launcher<TProjectile>(string name, int minDamage, int maxDamage, int clip, Type weapon = null) where TProjectile : Projectile
        {
            // The shell prefab is neither networked nor listed as spawnable. It has no gravity and
            // a sphere collider of radius 0.1.
            GameObject shell = Build.Prefab(name + "Shell", typeof(Rigidbody), typeof(SphereCollider), typeof(TProjectile));
            shell.GetComponent<Rigidbody>().useGravity = false;
            shell.GetComponent<SphereCollider>().radius = 0.1f;
            // Link drops any blank child the fill placed for _rigidbody and points the field at
            // the shell's own body. Shells move at 30 and are disposed on any collision.
            Projectile projectile = shell.GetComponent<Projectile>().Link("_rigidbody", shell.GetComponent<Rigidbody>()).Set("_moveRate", 30f)
                .Set("_disposeType", ProjectileDisposeType.OnAnyCollision);
            // Only explosive shells get an overlap: a sphere of radius 2.8.
            if (projectile is ExplosiveProjectile) Build.Get<OverlapSettings>(projectile, "_overlapSettings").Set("_overlapType", OverlapType.Sphere).Set("_sphereRadius", 2.8f);
            // The healing shell flies in an arc (its class turns the arc on, after Initialize has read the flag).
            if (projectile is ProjectileCollisionScan_Healing) projectile.Set("_healing", 15).Set("_useArcTrajectory", true).Set("_gravity", 15f).Set("_arcHeight", 3f);
            // Every launcher passes a fire rate of 0.5. The weapon type is ProjectileWeapon unless
            // the caller passes one, and the component that comes back gets the shell as its
            // projectile prefab.
            return Gun<ProjectileWeapon>(name, minDamage, maxDamage, 0.5f, clip, weapon ?? typeof(ProjectileWeapon)).Set("_projectilePrefab", projectile);
        }

        /// <summary>
        /// The player: the networked root carries the character controller, the capsule and a kinematic body (so triggers see
        /// it), Enemy and the handlers; the view holds the camera and the weapons; the body holds the animator and ragdoll.
        /// </summary>
        static NetworkObject MakePlayer()
        {
            // The camera is its own prefab, with MuzzleTarget 1 unit ahead and a child
            // WeaponCamera. It reaches the player only through the bootstrap's _camera at the end.
            GameObject camera = Build.Prefab("PlayerCamera", typeof(Camera), typeof(AudioListener));
            camera.tag = "MainCamera";
            Build.Object("MuzzleTarget", camera.transform).transform.localPosition = new Vector3(0f, 0f, 1f);
            Build.Object("WeaponCamera", camera.transform, typeof(Camera));

            GameObject root = Build.Prefab("Player", typeof(NetworkObject), typeof(KinematicCharacterSystemNetworked), typeof(KinematicCharacterMotorNetworked),
                typeof(ExampleCharacterControllerNetworked), typeof(ExamplePlayerNetworked), typeof(Rigidbody), typeof(BootstrapPlayer), typeof(Enemy),
                typeof(InputHandler), typeof(StateHandler), typeof(WeaponHandler), typeof(EffectHandler), typeof(AnimationHandler),
                typeof(PlayerHoverDetector), typeof(CharacterSoundEffects));
            var rigidbody = root.GetComponent<Rigidbody>();
            (rigidbody.isKinematic, rigidbody.useGravity) = (true, false);
            var controller = root.GetComponent<ExampleCharacterControllerNetworked>();
            controller.Motor = root.GetComponent<KinematicCharacterMotorNetworked>();
            // The arguments are radius, height and y offset. An offset equal to the radius (0.43)
            // puts the capsule's bottom at the root's origin.
            controller.Motor.SetCapsuleDimensions(0.43f, 2f, 0.43f);
            root.GetComponent<ExamplePlayerNetworked>().Character = controller;
            root.GetComponent<CharacterSoundEffects>().Set("_characterController", controller);
            // Hovering picks up players on either team layer.
            root.GetComponent<PlayerHoverDetector>().Set("_enemy", root.GetComponent<Enemy>()).Set("_playerLayerMask", (LayerMask)(1 << FirstTeamLayer | 1 << SecondTeamLayer));

            var bootstrap = root.GetComponent<BootstrapPlayer>();
            // The view is the transform the bootstrap's _parentSetCamera already holds. It is
            // raised 1.2 units, and the Weapons object hangs under it.
            Transform view = Build.Get<Transform>(bootstrap, "_parentSetCamera");
            view.localPosition = new Vector3(0f, 1.2f, 0f);
            // One animated object serves as both the parent for weapons and the weapon-switch
            // animator.
            GameObject weapons = Build.Object("Weapons", view, typeof(Animator), typeof(NetworkAnimator));
            // A serialized SyncVar of a plain class holds a default instance in a Unity prefab, never null.
            root.GetComponent<WeaponHandler>().Set("_parentSetWeapon", weapons.GetComponent<NetworkAnimator>())
                .Set("_switchWeaponAnimator", weapons.GetComponent<NetworkAnimator>())
                .Set("_characterInfo", new SyncVar<Interface_ChoseCharacter.CharacterInfo>(new Interface_ChoseCharacter.CharacterInfo()));

            // The body sits under the networked root with its animator, ragdoll and skin manager;
            // Hips is a kinematic rigidbody under it.
            GameObject body = Build.Object("Body", root.transform, typeof(Animator), typeof(NetworkAnimator), typeof(RagdollAnimator2),
                typeof(RagdollController), typeof(PlayerSkinManager));
            Build.Object("Hips", body.transform, typeof(Rigidbody)).GetComponent<Rigidbody>().isKinematic = true;
            body.GetComponent<RagdollController>().Set("_ragdollAnimator", body.GetComponent<RagdollAnimator2>());
            // Link drops a blank _characterMeshRenderer child, if there is one, so the skin
            // manager and the bootstrap share the bootstrap's one renderer.
            body.GetComponent<PlayerSkinManager>().Link("_characterMeshRenderer", Build.Get<SkinnedMeshRenderer>(bootstrap, "_mainRenderer"));
            root.GetComponent<AnimationHandler>().Set("_animator", body.GetComponent<NetworkAnimator>());

            // The bootstrap is filled last, once every part exists. _animator goes through Link so
            // that a blank child made by the fill is dropped. The nickname view is created here
            // under the root.
            bootstrap.Set("_camera", camera).Link("_animator", body.GetComponent<Animator>())
                .Set("_system", root.GetComponent<KinematicCharacterSystemNetworked>()).Set("_motor", controller.Motor).Set("_characterController", controller)
                .Set("_examplePlayer", root.GetComponent<ExamplePlayerNetworked>()).Set("_enemy", root.GetComponent<Enemy>())
                .Set("_animationHandler", root.GetComponent<AnimationHandler>()).Set("_nicknameView", Build.Add<NicknameView>("Nickname", root.transform))
                .Set("_inputHandler", root.GetComponent<InputHandler>()).Set("_weaponHandler", root.GetComponent<WeaponHandler>())
                .Set("_effectHandler", root.GetComponent<EffectHandler>()).Set("_stateHandler", root.GetComponent<StateHandler>())
                .Set("_playerHoverDetector", root.GetComponent<PlayerHoverDetector>());
            return root.GetComponent<NetworkObject>();
        }
    }
}
