/*
 * Manages a networked character's up to three weapons: spawning them on the server, parenting them
 * to an arm mount, switching the active slot, and routing the owner's input into attacks, reloads
 * and scope use. The owner's OnStartClient calls SetWeapon, which sends one Server_SpawnWeapon per
 * configured slot. The server instantiates the weapon, spawns it owned by the caller, stores it in
 * its own _weapon array, and ObserversRpc_SetWeapon repeats the storing and setup on clients.
 * Switching runs from owner input through Server_SwitchWeapon to the buffered
 * ObserversRpc_SwitchWeapon, with the _currentIndexWeapon SyncVar as the shared slot index every
 * lookup reads. Init supplies the input handler, config, state handler and enemy reference that
 * OnStartClient and the input callbacks use.
 */
using System.IO.IsolatedStorage;
using DG.Tweening;
using FishNet.CodeGenerating;
using FishNet.Component.Animating;
using FishNet.Connection;
using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Game.Loop;
using Game.Weapons;
using Game.Weapons.Shooting;
using Game.Weapons.Shooting.Raycast;
using General;
using General.Interface;
using MasterServerToolkit.Networking;
using Online.Player;
using UnityEngine;

namespace Game.Enemy
{
    public class WeaponHandler : NetworkBehaviour, IWeaponHandler
    {
        /// <summary>
        /// Mount every weapon is parented to; OnStartClient also compares against its transform to
        /// tell whether weapons were already placed.
        /// </summary>
        [SerializeField] private NetworkBehaviour _parentSetWeapon;
        /// <summary>
        /// Handed to every weapon's Init and played by MakeAttack before each attack.
        /// </summary>
        [SerializeField] private AudioSource _muzzleAudio;
        /// <summary>
        /// Gets the "SwitchWeapon" trigger each time a switch delay starts.
        /// </summary>
        [SerializeField] private NetworkAnimator _switchWeaponAnimator;
        /// <summary>
        /// Receives the left and right hand points of the newly armed weapon.
        /// </summary>
        [SerializeField] private ArmIKHelper _aimIKHelper;

        /// <summary>
        /// Seconds after a switch during which both switching and MakeAttack are blocked.
        /// </summary>
        private const float WEAPON_SWITCH_DELAY = 0.5f;

        // LINKING
        private IInputHandler _inputHandler;
        private IStateHandler _stateHandler;
        private WeaponGroupConfig _weaponGroupConfig;
        private IEnemy _enemy;

        // WEAPON SWITCHING
        private bool _isWeaponSwitching = false;
        /// <summary>
        /// Slot that starts active after spawn and that OnStartClient switches to; only this slot's
        /// hand points set the IK at spawn time.
        /// </summary>
        private const int FIRST_ENABLE_WEAPON_INDEX = 0;

        /// <summary>
        /// Set once the slot 0 crosshair has been applied, so a later OnStartClient does not wait
        /// for it again.
        /// </summary>
        private bool _isInit;

        // SYNCVAR
        public readonly SyncVar<int> _currentIndexWeapon = new SyncVar<int>();

        /// <summary>
        /// Handed to each weapon's Init; its TeamType is changed in place by Server_ChangeTeam and
        /// Observers_ChangeTeam.
        /// </summary>
        [AllowMutableSyncType] [SerializeField]
        public SyncVar<Interface_ChoseCharacter.CharacterInfo> _characterInfo = new SyncVar<Interface_ChoseCharacter.CharacterInfo>();

        // Weapons array
        private Weapon[] _weapon = new Weapon[3];

        public NetworkBehaviour Parent => _parentSetWeapon;

        // Method to handle weapon switch delay
        private void StartWeaponSwitchDelay()
        {
            // Read by CanSwitchWeapon and MakeAttack. Each call schedules its own reset, so the
            // flag clears 0.5 seconds after the earliest pending call.
            _isWeaponSwitching = true;

            _switchWeaponAnimator.SetTrigger("SwitchWeapon");

            MstTimer.WaitForSeconds(WEAPON_SWITCH_DELAY, () => { _isWeaponSwitching = false; });
        }

        /// <summary>
        /// Non-owners either set up weapons the observer RPC already placed (late join) or hide
        /// what they find and re-arm the current one; the owner requests the spawns.
        /// </summary>
        public override void OnStartClient()
        {
            // Disable weapons if not owner
            if (!IsOwner)
            {
                // Without the includeInactive flag this finds only active weapons, so its order,
                // not the slot number, drives the loop below.
                Weapon[] existingWeapons = transform.root.GetComponentsInChildren<Weapon>();
                if (existingWeapons.Length > 0 && existingWeapons[0].transform.parent == _parentSetWeapon.transform)
                {
                    // A late joiner finds the weapons already placed: initialise them as ObserversRpc_SetWeapon does
                    foreach (Weapon existingWeapon in transform.root.GetComponentsInChildren<Weapon>(true))
                    {
                        existingWeapon.Init(_characterInfo.Value, _enemy, _muzzleAudio);
                    }
                    return;
                }

                // Hides every found weapon and re-arms the one whose position in the found array
                // equals the synced slot index, using zero offsets.
                for (int i = 0; i < existingWeapons.Length; i++)
                {
                    if (existingWeapons[i] != null)
                    {
                        existingWeapons[i].gameObject.SetActive(false);
                        if (i == _currentIndexWeapon.Value)
                        {
                            // SetWeaponInArm reactivates the object, so the weapon just hidden
                            // becomes the visible one again.
                            SetWeaponInArm(out var scrWeapon, existingWeapons[i].gameObject, Vector3.zero, Vector3.zero);
                        }
                    }
                }

            }

            // Disabling the component on non-owners calls OnDisable, which only unsubscribes for
            // the owner, so nothing is removed here.
            enabled = IsOwner;

            // Set weapons and switch to the current weapon
            if (IsOwner)
            {
                // Sends one spawn RPC per non-null config entry.
                SetWeapon(_weaponGroupConfig.Weapons); //set weapon in arm


                // Resets the active slot to the first one with zero offsets. The objects sent are
                // whatever this client's _weapon holds now, and the server nulls any that differ
                // from its own.
                Server_SwitchWeapon(GetWeaponObject(), FIRST_ENABLE_WEAPON_INDEX, Vector3.zero, Vector3.zero);

                if (!_isInit)
                {
                    // Waits for slot 0 to be filled by ObserversRpc_SetWeapon on this client, then
                    // shows its crosshair; the 3f argument is handed to MstTimer as the limit of
                    // the wait.
                    MstTimer.WaitUntil(() => _weapon[0] != null, (time) =>
                    {
                        SetCrosshair(_weapon[0], 0);
                        _isInit = true;
                    }, 3f);
                }
            }
        }

        public override void Awake()
        {
            // Three slots per instance; Server_SpawnWeapon rejects any config index from 3 upward
            // with an error log.
            _weapon = new Weapon[3];
        }

        // Only works on the owner
        private void OnDisable()
        {
            // Handlers are only added by Init, which runs on the owner.
            if (IsOwner)
            {
                Unsubscribe();
            }
        }

        /// <summary>
        /// Handlers are added on every call, so a second call with no OnDisable in between makes
        /// each input fire its action twice.
        /// </summary>
        public void Init(IInputHandler inputHandler, WeaponGroupConfig weaponGroupConfig, IStateHandler stateHandler, IEnemy enemy)
        {
            _inputHandler = inputHandler;
            _weaponGroupConfig = weaponGroupConfig;
            _stateHandler = stateHandler;
            _enemy = enemy;

            Subscribe();

            // The team comes from the locally chosen character and reaches every client through
            // Server_ChangeTeam.
            ChangeTeam(InterfaceManager.Instance.Character.Info.TeamType);
        }

        #region Input Setup

        private void Subscribe()
        {
            _inputHandler.OnPressShootEvent += MakeAttack;
            _inputHandler.OnUnPressShootEvent += EndAttack;
            _inputHandler.OnReloadEvent += RequestReload;
            _inputHandler.OnSwitchNumberKeyEvent += SwitchWeapon;
            _inputHandler.OnSwitchNumberNextKeyEvent += SwitchWeaponNext;
            _inputHandler.OnSwitchNumberPreviousKeyEvent += SwitchWeaponPrevious;
            _inputHandler.OnRightMouseDownEvent += OnRightMouseDown;
            _inputHandler.OnRightMouseUpEvent += OnRightMouseUp;
            _inputHandler.OnMobileScopeToggleEvent += OnMobileScopeToggle;
        }

        private void Unsubscribe()
        {
            // Null when Init never ran, e.g. the object is disabled before setup.
            if (_inputHandler != null)
            {
                _inputHandler.OnPressShootEvent -= MakeAttack;
                _inputHandler.OnUnPressShootEvent -= EndAttack;
                _inputHandler.OnReloadEvent -= RequestReload;
                _inputHandler.OnSwitchNumberKeyEvent -= SwitchWeapon;
                _inputHandler.OnSwitchNumberNextKeyEvent -= SwitchWeaponNext;
                _inputHandler.OnSwitchNumberPreviousKeyEvent -= SwitchWeaponPrevious;
                _inputHandler.OnRightMouseDownEvent -= OnRightMouseDown;
                _inputHandler.OnRightMouseUpEvent -= OnRightMouseUp;
                _inputHandler.OnMobileScopeToggleEvent -= OnMobileScopeToggle;
            }
        }

        private void OnRightMouseDown()
        {
            // The null check guards only an empty slot; the synced index is used directly as the
            // array position.
            _weapon[_currentIndexWeapon.Value]?.RightMouseDown();
        }

        private void OnRightMouseUp()
        {
            _weapon[_currentIndexWeapon.Value]?.RightMouseUp();
        }

        private void OnMobileScopeToggle()
        {
            var weapon = GetCurrentWeapon();
            // Only weapons carrying a scope component react; for any other weapon the toggle does
            // nothing.
            if (weapon != null && weapon.TryGetComponent<RaycastGun_Scope>(out var raycastGunScope))
            {
                raycastGunScope.ToggleMobileScope();
            }
        }

        #endregion

        #region Weapon Switching

        private bool CanSwitchWeapon()
        {
            // Rules in order: blocked during the switch delay; a shooting weapon blocks while
            // reloading; a weapon without WeaponShooting allows it only when its CanAttack is
            // true; an empty slot allows it.
            if (_isWeaponSwitching) return false;

            var currentWeapon = GetCurrentWeapon();
            if (currentWeapon != null)
            {
                // Reloading check
                if (currentWeapon != null)
                {
                    if (currentWeapon.TryGetComponent<WeaponShooting>(out var weaponShooting))
                    {
                        if (weaponShooting.IsReloading)
                        {
                            return false;
                        }
                    }
                    else //except melee weapon
                    {
                        return currentWeapon.CanAttack();
                    }
                }
            }

            return true;
        }

        // FishNet fills conn with the caller; a slot the client names that isn't this handler's own weapon is dropped
        [ServerRpc]
        private void Server_SwitchWeapon(GameObject[] weapons, int newIndex, Vector3 offsetPosition, Vector3 offsetRotation, NetworkConnection conn = null)
        {
            // Empty requests are dropped, and the index must fit both the sent array and the
            // three-slot array.
            if (weapons == null || weapons.Length == 0) return;
            if (newIndex < 0 || newIndex >= weapons.Length || newIndex >= _weapon.Length) return;

            // The server's own spawned objects, per slot, are the reference for the check below.
            GameObject[] ownWeapons = GetWeaponObject();
            for (int i = 0; i < weapons.Length; i++)
            {
                // Example: a client sends [A, B, X] where X is not the server's slot 2 object, so
                // the array becomes [A, B, null]. The switch still applies its index with nothing
                // shown.
                if (i >= ownWeapons.Length || weapons[i] != ownWeapons[i]) weapons[i] = null;
            }

            foreach (var weapon in weapons)
            {
                if (weapon != null)
                {
                    // Hiding every slot before showing the chosen one leaves at most one weapon
                    // active.
                    weapon.SetActive(false);
                }
            }

            var newWeapon = weapons[newIndex];
            if (newWeapon != null)
            {
                newWeapon.SetActive(true);

                // Clears Fire and Reload triggers still queued from earlier use so the newly shown
                // weapon does not play them.
                if (newWeapon.TryGetComponent<NetworkAnimator>(out var animNW))
                {
                    animNW.ResetTrigger("Fire");
                    animNW.ResetTrigger("Reload");
                }
            }

            // Replicates the slot to every client; each per-slot lookup in this class reads this
            // value.
            _currentIndexWeapon.Value = newIndex;

            // Broadcasts the checked array, so clients see only objects the server recognises.
            ObserversRpc_SwitchWeapon(weapons, newIndex, offsetPosition, offsetRotation);

            if (newWeapon != null)
            {
                if (newWeapon.TryGetComponent<NetworkObject>(out var nob))
                {
                    // conn is the caller filled in by FishNet, so only the switching client
                    // refreshes its ammo display.
                    NeedUpdateAmmoUi(conn, nob);
                }
            }

            // Starts the delay on the server's instance as well.
            StartWeaponSwitchDelay();
        }

        [TargetRpc]
        void NeedUpdateAmmoUi(NetworkConnection conn, NetworkObject nob)
        {
            // The healing ray and weapons without WeaponShooting call Ammo.Set with no arguments;
            // other shooting weapons refresh their own ammo display.
            if (conn == base.Owner)
            {
                if (nob.TryGetComponent<RaycastGun_HealingRay>(out var healingRayGun))
                {
                    InterfaceManager.Instance.MainGame.Ammo.Set();
                }
                else
                {
                    if (nob.TryGetComponent<WeaponShooting>(out var weaponShooting))
                    {
                        weaponShooting.UpdateAmmoUi();
                    }
                    else
                    {
                        InterfaceManager.Instance.MainGame.Ammo.Set();
                    }
                }
            }

        }

        // Switch weapon in observers
        [ObserversRpc(RunLocally = true, BufferLast = true, ExcludeServer = true)]
        private void ObserversRpc_SwitchWeapon(GameObject[] weapons, int newIndex, Vector3 offsetPosition, Vector3 offsetRotation)
        {
            // BufferLast replays only the newest switch to clients joining later, so this rebuilds
            // the state from its arguments alone.
            if (weapons == null || weapons.Length == 0) return;

            foreach (var weapon in weapons)
            {
                if (weapon != null)
                {
                    weapon.SetActive(false);
                }
            }

            Weapon weaponScripts = null;
            // The index was range-checked by Server_SwitchWeapon before being sent.
            GameObject newWeapon = weapons[newIndex];

            // A null entry leaves weaponScripts null and changes nothing in the arm.
            SetWeaponInArm(out weaponScripts, newWeapon, offsetPosition, offsetRotation);

            // Only the owner starts a local delay, since its flag is the one MakeAttack and
            // CanSwitchWeapon read. It also refreshes the crosshair.
            if (base.IsOwner)
            {
                bool isValid = weaponScripts != null;
                StartWeaponSwitchDelay();

                if (newWeapon != null && isValid)
                {
                    Sprite crosshair = null;
                    // This lookup only tests that a crosshair exists for the slot; SetCrosshair
                    // repeats it and applies the sprite.
                    switch (newIndex)
                    {
                        case 0:
                            crosshair = weaponScripts.InterfaceConfig?.CrosshairFirst;
                            break;
                        case 1:
                            crosshair = weaponScripts.InterfaceConfig?.CrosshairSecond;
                            break;
                        case 2:
                            crosshair = weaponScripts.InterfaceConfig?.CrosshairThird;
                            break;
                        default:
                            Debug.LogWarning("Crosshair is not set");
                            break;
                    }

                    if (crosshair != null)
                    {
                        SetCrosshair(weaponScripts, newIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Activates the object, reparents it through its NetworkObject, applies the local offsets
        /// (rotation as Euler angles in degrees) and points the IK at its hand points.
        /// </summary>
        private void SetWeaponInArm(out Weapon weaponScripts, GameObject newWeapon, Vector3 offsetPosition, Vector3 offsetRotation)
        {
            weaponScripts = null;

            if (newWeapon != null)
            {
                newWeapon.SetActive(true);
                newWeapon.GetComponent<NetworkObject>().SetParent(_parentSetWeapon);
                newWeapon.transform.SetLocalPositionAndRotation(offsetPosition, Quaternion.Euler(offsetRotation));

                if (newWeapon.TryGetComponent<Weapon>(out var scrWeapon))
                {
                    _aimIKHelper.SetNew(scrWeapon.PointLeftHand, scrWeapon.PointRightHand);
                    weaponScripts = scrWeapon;
                }

                // Same trigger reset as in Server_SwitchWeapon, done on every client that arms the
                // weapon.
                if (newWeapon.TryGetComponent<NetworkAnimator>(out var animNW))
                {
                    animNW.ResetTrigger("Fire");
                    animNW.ResetTrigger("Reload");
                }
            }
        }

        [Client]
        private void SetCrosshair(Weapon weapon, int index)
        {
            if (weapon != null)
            {
                Sprite crosshair = null;
                // The slot, not the weapon, picks which of the weapon's three crosshairs is used:
                // a weapon in slot 1 shows CrosshairSecond. A missing InterfaceConfig leaves it
                // null and nothing changes.
                switch (index)
                {
                    case 0:
                        crosshair = weapon.InterfaceConfig?.CrosshairFirst;
                        break;
                    case 1:
                        crosshair = weapon.InterfaceConfig?.CrosshairSecond;
                        break;
                    case 2:
                        crosshair = weapon.InterfaceConfig?.CrosshairThird;
                        break;
                    default:
                        Debug.LogWarning("Crosshair is not set");
                        break;
                }

                if (crosshair != null)
                {
                    InterfaceManager.Instance?.MainGame.Crosshair.SetCrosshair(crosshair);
                }
            }
        }


        private void SwitchWeaponPrevious()
        {
            if (!IsOwner) return;
            if (!CanSwitchWeapon()) return;

            GameObject[] allWeapons = GetWeaponObject();
            // No wrap-around: from slot 0, -1 clamps back to 0, equals the current slot and
            // returns. The bound comes from the three-slot array, filled or not.
            int newIndex = Mathf.Clamp(_currentIndexWeapon.Value - 1, 0, allWeapons.Length - 1);

            // if new index equels current index, return
            if (newIndex == _currentIndexWeapon.Value)
            {
                return;
            }

            // reloade end attack
            EndAttack();

            // get weapon data
            WeaponGroupConfig.WeaponList weaponList = _weaponGroupConfig.Weapons[newIndex];
            // Marks the target slot's weapon as able to attack before the switch request goes out.
            allWeapons[newIndex].GetComponent<Weapon>().SetCanAttack(true);

            Server_SwitchWeapon(allWeapons, newIndex, weaponList.OffsetPosition, weaponList.OffsetRotation);
        }

        private void SwitchWeaponNext()
        {
            if (!IsOwner) return;
            if (!CanSwitchWeapon()) return;

            GameObject[] allWeapons = GetWeaponObject();
            // Example: at slot 2, 3 clamps to 2, so no switch happens.
            int newIndex = Mathf.Clamp(_currentIndexWeapon.Value + 1, 0, allWeapons.Length - 1);

            // if new index equels current index, return
            if (newIndex == _currentIndexWeapon.Value)
            {
                return;
            }

            // reloade end attack
            EndAttack();

            // get weapon data
            WeaponGroupConfig.WeaponList weaponList = _weaponGroupConfig.Weapons[newIndex];

            // An empty target slot is still sent; the server then hides everything and only
            // changes the index.
            if (allWeapons != null && allWeapons.Length > 0 && allWeapons[newIndex] != null)
            {
                allWeapons[newIndex].GetComponent<Weapon>().SetCanAttack(true);
            }

            Server_SwitchWeapon(allWeapons, newIndex, weaponList.OffsetPosition, weaponList.OffsetRotation);
        }

        // Switch weapon and disable other weapons
        private void SwitchWeapon(InputData data)
        {
            if (!IsOwner) return;
            if (!CanSwitchWeapon()) return;

            int newIndex = 0;
            // Later keys override earlier ones: keys 1 and 3 together give slot 2; no key pressed
            // gives slot 0.
            if (data.IsKey1)
            {
                newIndex = FIRST_ENABLE_WEAPON_INDEX;
            }

            if (data.IsKey2)
            {
                newIndex = 1;
            }

            if (data.IsKey3)
            {
                newIndex = 2;
            }
            // if new index equels current index, return
            if (newIndex == _currentIndexWeapon.Value)
            {
                return;
            }

            var weaponsObj = GetWeaponObject();

            // disable scope
            foreach (var weapon in weaponsObj)
            {

                if (weapon == null) continue;

                if (weapon.TryGetComponent<RaycastGun_Scope>(out var raycastGunScope))
                {
                    raycastGunScope.ResetRightMouse();
                }


            }

            // reloade end attack
            EndAttack();

            // get weapon data
            WeaponGroupConfig.WeaponList weaponList = _weaponGroupConfig.Weapons[newIndex];

            if (weaponsObj != null && weaponsObj.Length > 0 && weaponsObj[newIndex] != null)
            {
                weaponsObj[newIndex].GetComponent<Weapon>().SetCanAttack(true);
            }

            Server_SwitchWeapon(weaponsObj, newIndex, weaponList.OffsetPosition, weaponList.OffsetRotation);
        }

        private GameObject[] GetWeaponObject()
        {
            // Keeps slot positions, with null for empty slots, which is what Server_SwitchWeapon
            // compares element by element.
            GameObject[] weapons = new GameObject[_weapon.Length];
            for (int i = 0; i < _weapon.Length; i++)
            {
                if (_weapon[i] != null)
                {
                    weapons[i] = _weapon[i].gameObject;
                }
            }

            return weapons;

        }

        #endregion

        #region Attack Methods

        // Make attack
        void MakeAttack()
        {
            // No attack while switching or while the current weapon reloads.
            if (_isWeaponSwitching) return;

            if (GetWeaponShooting() is WeaponShooting weaponShooting)
            {
                if (weaponShooting.IsReloading)
                {
                    return;
                }
            }

            // Check if reload is needed and reload once the fire animation is not playing
            if (NeedReload())
            {
                // The reload is only scheduled; the attack checks below still run in the same
                // call.
                MstTimer.WaitUntil(() => !IsFireAnimationPlaying(), (time) =>
                {
                    RequestReload();
                }, 3f);
            }

            // Check can attack
            bool inSetting = InterfaceManager.Instance?.Setting.Canvas.enabled ?? false;

            if (!_stateHandler.CanAttack || inSetting) return;

            var weapon = _weapon[_currentIndexWeapon.Value];
            if (weapon != null)
            {
                // Muzzle sound plays only when the weapon accepts the attack, just before it is
                // performed.
                if (weapon.CanAttack())
                {
                    if (_muzzleAudio != null)
                    {
                        _muzzleAudio.Play();
                    }

                    weapon.PerfomeAttack();
                }
            }
        }

        private bool IsFireAnimationPlaying()
        {
            var weapon = _weapon[_currentIndexWeapon.Value];

            if (weapon != null && weapon.TryGetComponent<NetworkAnimator>(out var animNW))
            {
                if (animNW.Animator != null)
                {
                    // Reads layer 0's current state; with no animator the result is false, so a
                    // pending reload starts at once.
                    return animNW.Animator.GetCurrentAnimatorStateInfo(0).IsName("Fire");
                }
            }

            return false;
        }

        // End attack
        void EndAttack()
        {
            if (_weapon.Length == 0 || _weapon == null) return;

            // Only the current slot's attack is ended.
            if (_weapon[_currentIndexWeapon.Value] != null)
            {
                _weapon[_currentIndexWeapon.Value].EndAttack();
            }
        }

        #endregion

        #region Weapon Fill/Set/Spawn

        // set weapon data in array weapons
        public void SetWeapon(WeaponGroupConfig.WeaponList[] weapons)
        {
            // Only slot indices are sent; the server reads weapons and offsets from its own config
            // copy. Null entries are skipped without shifting the other slots.
            if (weapons == null || weapons.Length == 0)
            {
                Debug.LogError("SetWeapon: weapons array is null or empty");
                return;
            }
            else
            {
                for (int i = 0; i < weapons.Length; i++)
                {
                    if (weapons[i] == null) continue;

                    Server_SpawnWeapon(i);
                }
            }

        }

        // Spawn weapon: the server takes it and its offsets from its own copy of the owner's hero config; FishNet fills conn with the caller
        [ServerRpc]
        private void Server_SpawnWeapon(int index, NetworkConnection conn = null)
        {
            // The config is chosen by the connection's character index, so a client cannot pick
            // another hero's weapons.
            WeaponGroupConfig.WeaponList weaponList = GeneralFunc.Instance.Hero.Configs[GameDataManager.Instance.GetPlayerData(conn).IndexCharacter].WeaponConfig.Weapons[index];
            GameObject weapon = weaponList.Weapon.gameObject;
            Vector3 offsetPosition = weaponList.OffsetPosition;
            Vector3 offsetRotation = weaponList.OffsetRotation;

            if (weapon == null)
            {
                Debug.LogError("Server_SpawnWeapon: weapon is null");
                return;
            }

            if (index < 0 || index >= _weapon.Length)
            {
                Debug.LogError("Server_SpawnWeapon: index is out of range");
                return;
            }

            if (_parentSetWeapon == null)
            {
                Debug.LogError("Server_SpawnWeapon: _parentSetWeapon is null");
                return;
            }

            // Instantiated under the mount, then reparented through its NetworkObject so the
            // parenting is part of the network state.
            GameObject weaponObject = Instantiate(weapon, _parentSetWeapon.transform);
            NetworkObject nob = weaponObject.GetComponent<NetworkObject>();
            if (nob != null)
            {
                nob.SetParent(_parentSetWeapon);

                // Spawned with conn as owner, so the requesting client owns this weapon.
                Spawn(weaponObject, conn);

                nob.transform.SetLocalPositionAndRotation(offsetPosition, Quaternion.Euler(offsetRotation));

                // Only the first slot starts visible; the others wait for a switch.
                nob.gameObject.SetActive(index == FIRST_ENABLE_WEAPON_INDEX);

                if (nob.TryGetComponent<Weapon>(out var scrWeapon))
                {
                    scrWeapon.Init(_characterInfo.Value, _enemy, _muzzleAudio);
                    // The server's slot table, which Server_SwitchWeapon checks client requests
                    // against.
                    _weapon[index] = scrWeapon;
                }

                if (nob.TryGetComponent<WeaponShooting>(out var scrWeaponShooting))
                {
                    if (index == FIRST_ENABLE_WEAPON_INDEX)
                    {
                        // Hand IK is set for the first slot only, matching the weapon that is
                        // active.
                        _aimIKHelper.SetNew(scrWeaponShooting.PointLeftHand, scrWeaponShooting.PointRightHand);
                    }

                }

                // Send weapon to observers for set parent
                ObserversRpc_SetWeapon(nob, index, offsetPosition, offsetRotation);
            }
        }

        /// <summary>
        /// Stores the weapon in this client's slot table, sets it up, and on the owner adds the
        /// scope cameras, the minigun state and render layer 3.
        /// </summary>
        [ObserversRpc(ExcludeServer = true)]
        private void ObserversRpc_SetWeapon(NetworkObject nob, int index, Vector3 offsetPosition, Vector3 offsetRotation)
        {
            if (nob == null) return;
            if (index < 0 || index >= _weapon.Length) return;
            // Filling the slot before the setup below lets OnStartClient's wait for slot 0 finish
            // even if the setup returns early.
            _weapon[index] = nob.GetComponent<Weapon>();

            // For no owner, set weapon parent
            if (nob.transform.parent != _parentSetWeapon)
            {
                // Set weapon parent
                nob.SetParent(_parentSetWeapon);

                nob.gameObject.SetActive(index == FIRST_ENABLE_WEAPON_INDEX);

                // Set position and rotation
                nob.transform.SetLocalPositionAndRotation(offsetPosition, Quaternion.Euler(offsetRotation));

                if (nob.TryGetComponent<Weapon>(out var scrWeapon))
                {
                    scrWeapon.Init(_characterInfo.Value, _enemy, _muzzleAudio);
                }

                if (nob.TryGetComponent<WeaponShooting>(out var scrWeaponShooting))
                {
                    // Shooting weapons report ammo to the game's ammo display.
                    scrWeaponShooting.Init(InterfaceManager.Instance.MainGame.Ammo);

                    if (base.IsOwner)
                    {
                        if (nob.TryGetComponent<RaycastGun_Scope>(out var scrScope))
                        {
                            var mainCam = Camera.main;
                            // The scope camera is taken from the main camera's second child;
                            // GetChild throws if that child is missing.
                            Camera secondCam = mainCam.transform.GetChild(1).GetComponent<Camera>();
                            if (secondCam == null)
                            {
                                Debug.LogError("secondCamera is null");
                                // Returning here also skips the minigun, IK and layer steps below.
                                return;
                            }

                            scrScope.Init(mainCam, secondCam);
                        }

                        if (nob.TryGetComponent<RaycastGun_Minigun>(out var scrMinigun))
                        {
                            // The minigun gets the same state handler that MakeAttack checks.
                            scrMinigun.Init(_stateHandler);
                        }
                    }

                    if (index == FIRST_ENABLE_WEAPON_INDEX)
                    {
                        _aimIKHelper.SetNew(scrWeaponShooting.PointLeftHand, scrWeaponShooting.PointRightHand);
                    }

                }
            }

            // Set render layer for owner
            if (base.IsOwner)
            {
                // Includes the weapon's own transform, so every object of the owner's weapon moves
                // to layer 3.
                var weaponTransforms = nob.transform.GetComponentsInChildren<Transform>();

                foreach (var weaponTransform in weaponTransforms)
                {
                    weaponTransform.gameObject.layer = 3;
                }
            }
        }

        #endregion

        #region Team

        private void ChangeTeam(TeamType teamType)
        {
            // Runs as a ServerRpc, so the server applies the team and tells clients.
            Server_ChangeTeam(teamType);
        }

        [ServerRpc]
        private void Server_ChangeTeam(TeamType teamType)
        {
            // The server sets its own copy first; the observers RPC with RunLocally also runs on
            // the server and sets it again.
            _characterInfo.Value.TeamType = teamType;

            Observers_ChangeTeam(teamType);
        }

        [ObserversRpc(RunLocally = true)]
        private void Observers_ChangeTeam(TeamType newTeam)
        {
            _characterInfo.Value.TeamType = newTeam;
        }

        #endregion


        #region Ammo/Reload


        bool NeedReload()
        {
            // Weapons without WeaponShooting never need a reload.
            var weaponShooting = GetWeaponShooting();
            if (weaponShooting == null)
            {
                return false;
            }

            return weaponShooting.NeedReload();
        }

        bool CanReload()
        {
            var weaponShooting = GetWeaponShooting();
            // A weapon already reloading cannot start another reload.
            if (weaponShooting == null || weaponShooting.IsReloading)
            {
                return false;
            }

            return weaponShooting.CanReload();
        }

        // вызывается кнопкой
        void RequestReload()
        {
            if (!CanReload())
            {
                return;
            }

            // Not null here because CanReload returned true.
            var weaponShooting = GetWeaponShooting();
            weaponShooting.PrepareReload();
        }

        WeaponShooting GetWeaponShooting()
        {
            if (_weapon[_currentIndexWeapon.Value] == null)
            {
                return null;
            }

            if (_weapon[_currentIndexWeapon.Value].TryGetComponent<WeaponShooting>(out WeaponShooting weaponShooting))
            {
                return weaponShooting;
            }

            return null;
        }

        Weapon GetCurrentWeapon()
        {
            if (_weapon[_currentIndexWeapon.Value] == null)
            {
                return null;
            }

            return _weapon[_currentIndexWeapon.Value];
        }

        #endregion

        public void Respawn()
        {
            // Fully reloads every filled slot's shooting weapon; other weapons are untouched.
            for (int i = 0; i < _weapon.Length; i++)
            {
                if (_weapon[i] != null)
                {
                    if (_weapon[i].TryGetComponent<WeaponShooting>(out WeaponShooting weaponShooting))
                    {
                        weaponShooting.FullReload();
                    }
                }
            }
        }

        public void AddAmmo(int ammoPersent)
        {
            // Send to all weapons
            for (int i = 0; i < _weapon.Length; i++)
            {
                if (_weapon[i] != null)
                {
                    if (_weapon[i].TryGetComponent<WeaponShooting>(out WeaponShooting weaponShooting))
                    {
                        weaponShooting.AddAmmo(ammoPersent: ammoPersent, updateUi: true);
                    }
                }
            }
        }

        public virtual bool IsFullAmmo()
        {
            // Without includeInactive only active shooting weapons are checked. A
            // RaycastGun_NoAmmo always returns false, so its holder never counts as full;
            // otherwise 30/30 passes and 29/30 returns false.
            var weaponsAmminion = transform.root.GetComponentsInChildren<WeaponShooting>();
            for (int i = 0; i < weaponsAmminion.Length; i++)
            {
                WeaponShooting weaponShooting = weaponsAmminion[i];

                if (weaponShooting is RaycastGun_NoAmmo)
                {
                    return false;
                }

                if (weaponShooting == null)
                {

                }
                else if (weaponShooting.CurrentAmmo < weaponShooting.MaxAmmo)
                {
                    return false;
                }
            }

            return true;
        }

        [Server]
        public void OnlyServer_AddAmmo(NetworkConnection conn, int ammoPersent)
        {
            // The server's copy of each weapon, which its reloads count from, takes the ammo too
            foreach (WeaponShooting weaponShooting in transform.root.GetComponentsInChildren<WeaponShooting>(true))
            {
                // Includes inactive weapons and updates no UI, since the server shows none.
                weaponShooting.AddAmmo(ammoPersent, false);
            }

            // Then the owner's client applies the same amount to its own copies.
            Target_AddAmmo(conn, ammoPersent);
        }

        [TargetRpc]
        void Target_AddAmmo(NetworkConnection conn, int ammoPersent)
        {
            if (conn != base.Owner)
            {
                return;
            }

            // Send to all weapons
            for (int i = 0; i < _weapon.Length; i++)
            {
                Weapon weapon = _weapon[i];
                if (weapon != null)
                {
                    if (weapon.TryGetComponent<WeaponShooting>(out WeaponShooting weaponShooting))
                    {
                        // With slot 1 active, slot 1 refreshes the UI and slots 0 and 2 gain ammo
                        // silently.
                        bool needUpdateUi = _currentIndexWeapon.Value == i;
                        weaponShooting.AddAmmo(ammoPersent: ammoPersent, updateUi: needUpdateUi);
                    }
                }
            }


        }
    }
}
