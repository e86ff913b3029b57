/*
 * Sets up a networked player character when it starts on a client. Every client sets the capsule
 * size and turns input on only for the owner. The owner alone runs Init, guarded by _isInit, which
 * spawns its camera, shows arms instead of the body, and hands the shared InputHandler,
 * StateHandler and Enemy to the movement, weapon, animation, effect and state components. The
 * owner then sends its hero index and team to the server, which checks the index, applies meshes
 * and the team material, and relays them to observers with the last call buffered. Movement values
 * come from the current hero config.
 */
using FishNet.Object;
using General;
using General.Interface;
using Game.Enemy;
using Online.Player;
using System.Linq;
using UnityEngine;

namespace Online.Boot
{
    public class BootstrapPlayer : NetworkBehaviour
    {
        [SerializeField] private GameObject _camera;
        [SerializeField] private KinematicCharacterControllerNetworked.KinematicCharacterSystemNetworked _system;
        [SerializeField] private KinematicCharacterControllerNetworked.KinematicCharacterMotorNetworked _motor;
        [SerializeField] private KinematicCharacterControllerNetworked.ExampleCharacterControllerNetworked _characterController;
        [SerializeField] private KinematicCharacterControllerNetworked.Examples.ExamplePlayerNetworked _examplePlayer;
        [SerializeField] private Enemy _enemy;
        [SerializeField] private AnimationHandler _animationHandler;
        [SerializeField] private NicknameView _nicknameView;
        [SerializeField] private SkinnedMeshRenderer _mainRenderer;
        [SerializeField] private Pants _pants;
        [SerializeField] private SkinnedMeshRenderer _armRenderer;
        [SerializeField] private Transform _parentSetCamera;
        [SerializeField] private InputHandler _inputHandler;
        [SerializeField] private WeaponHandler _weaponHandler;
        [SerializeField] private Game.Enemy.Effects.EffectHandler _effectHandler;
        [SerializeField] private StateHandler _stateHandler;
        [SerializeField] private PlayerHoverDetector _playerHoverDetector;
        [SerializeField] private Animator _animator;

        /// <summary>
        /// Checked only in OnStartClient, so the owner runs Init once per instance; Init itself
        /// does not check it.
        /// </summary>
        private bool _isInit;

        public override void OnStartClient()
        {
            // Runs on every client, owner or not, so all copies of this character use the same
            // collision size.
            SetCapsule();
            // Non-owners keep the component but disabled, so only the local player's input drives
            // this character.
            _inputHandler.enabled = IsOwner;

            if (IsOwner && !_isInit)
            {
                Init();
                CursorHandler.Disable();
            }
        }

        private void SetCapsule()
        {
            _motor.SetCapsuleDimensions(0.43f, 2f, .43f);
        }

        public void Init()
        {
            // Switches off the spawner's camera before this player's own camera is created.
            PlayerSpawnerOnline.Instance.DisableCamera();

            GameObject camera = Instantiate(_camera);
            var interfaceManager = InterfaceManager.Instance;

            // Only the owner reaches this, so only the owner hides the body and shows the arms;
            // other clients keep the prefab's renderer states.
            _mainRenderer.enabled = false;
            _armRenderer.enabled = true;

            // The same InputHandler, StateHandler and Enemy instances are handed to several
            // components below, so they all share one input source and one state.
            _examplePlayer.Init(camera.GetComponent<Camera>(), _parentSetCamera, _stateHandler);
            _enemy.Init(interfaceManager.Character.Info, _inputHandler);
            _weaponHandler.Init(_inputHandler, interfaceManager.Character.Hero.CurrentHeroConfig.WeaponConfig, _stateHandler, _enemy);
            interfaceManager.Init(_enemy, _weaponHandler);
            _animationHandler.Init(_inputHandler);
            _effectHandler.Init(_enemy);
            _stateHandler.Init(_inputHandler, _characterController);

            // SetSkin only sends a server call; the look is applied on this client when the
            // observers call comes back.
            SetSkin();
            SetMovement();
            _nicknameView.Init();

            // Icons are taken in weapon config order, so slot i in the mobile weapon view matches
            // weapon i.
            Sprite[] sprites = interfaceManager.Character.Hero.CurrentHeroConfig.WeaponConfig.Weapons.Select(x => x.Sprite).ToArray();
            InterfaceManager.Instance.MobileInput.WeaponViewCollector.Set(sprites);

            // The detector may be absent on the prefab, hence the null check.
            if (_playerHoverDetector != null)
            {
                _playerHoverDetector.enabled = IsOwner;
            }

            _isInit = true;
        }

        private void SetSkin()
        {
            // Sends the locally chosen hero index and team, which the server has no other way to
            // know here.
            Server_SetSkin(InterfaceManager.Instance.Character.Hero.CurrentHeroIndex, InterfaceManager.Instance.Character.Info.TeamType);
        }

        /// <summary>
        /// By FishNet's default only the owning client may call this. An out-of-range index is
        /// dropped with no reply, so the character keeps its prefab look everywhere.
        /// </summary>
        [ServerRpc]
        private void Server_SetSkin(int index, TeamType teamType)
        {
            if (index < 0 || index >= GeneralFunc.Instance.Hero.Configs.Count())
                return;

            _mainRenderer.sharedMesh = GeneralFunc.Instance.Hero.Configs[index].MainMesh;
            _armRenderer.sharedMesh = GeneralFunc.Instance.Hero.Configs[index].ArmMesh;

            // Any team value other than Blue gets the red material.
            var material = teamType == TeamType.Blue ? _pants.Blue : _pants.Red;
            _pants.SkinShorts.material = material;

            // Unity's materials property returns a copy, so the edited array is assigned back.
            // Slot 1 gets the team colour only when the mesh has at least two materials.
            var materialsMain = _mainRenderer.materials;

            if (materialsMain.Length > 1)
            {
                materialsMain[1] = material;
                _mainRenderer.materials = materialsMain;
            }

            // ExcludeServer keeps the observers call off the server, which is why the server
            // applied the look itself above.
            ObserversRpc_SetSkin(index, teamType);
        }

        /// <summary>
        /// Keeps the shorts renderer and both team materials together as one inspector entry.
        /// </summary>
        [System.Serializable]
        private class Pants
        {
            [SerializeField] private SkinnedMeshRenderer _skinShorts;
            [SerializeField] private Material _blue;
            [SerializeField] private Material _red;

            public Material Blue => _blue;
            public Material Red => _red;

            public SkinnedMeshRenderer SkinShorts => _skinShorts;
        }

        /// <summary>
        /// BufferLast resends the latest call to clients that join later. Unlike the server method,
        /// this one does not recheck the index.
        /// </summary>
        [ObserversRpc(RunLocally = true, BufferLast = true, ExcludeServer = true)]
        private void ObserversRpc_SetSkin(int index, TeamType teamType)
        {
            _mainRenderer.sharedMesh = GeneralFunc.Instance.Hero.Configs[index].MainMesh;
            _armRenderer.sharedMesh = GeneralFunc.Instance.Hero.Configs[index].ArmMesh;

            var material = teamType == TeamType.Blue ? _pants.Blue : _pants.Red;
            _pants.SkinShorts.material = material;

            var materialsMain = _mainRenderer.materials;

            if (materialsMain.Length > 1)
            {
                materialsMain[1] = material;
                _mainRenderer.materials = materialsMain;
            }

            // The owner plays with arms only, so its own shorts stay hidden.
            if (IsOwner)
            {
                _pants.SkinShorts.enabled = false;
            }
        }

        /// <summary>
        /// Copies the current hero's movement values onto the controller; AirAccelerationSpeed
        /// takes the config's MaxAccelerationSpeed.
        /// </summary>
        private void SetMovement()
        {
            var heroConfig = InterfaceManager.Instance.Character.Hero.CurrentHeroConfig;

            _characterController.MaxStableMoveSpeed = heroConfig.MaxStableMoveSpeed;
            _characterController.MaxAirMoveSpeed = heroConfig.MaxAirMoveSpeed;
            _characterController.AirAccelerationSpeed = heroConfig.MaxAccelerationSpeed;
            _characterController.Drag = heroConfig.Drag;
            _characterController.AllowDoubleJump = heroConfig.AllowDoubleJump;
            _characterController.JumpUpSpeed = heroConfig.JumpUpSpeed;
            // The name must match a float parameter on the Animator's controller.
            _animator.SetFloat("ArmSwingSpeed", heroConfig.ArmSwingSpeed);
        }
    }
}
