using System.Linq;
using Example;
using FishNet.Object;
using General.Interface;
using KinematicCharacterController;
using KinematicCharacterController.Examples;
using KinematicCharacterControllerNetworked;
using Online.Boot;
using Online.Player;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

namespace Game.Tests
{
    /// <summary>Runs inside a peer: makes the calls nothing in the game makes, on objects built with the host's helpers, and reads the results.</summary>
    public static class PartsProbe
    {
        static string _events = "";
        static Transform _target;

        static string F(Vector3 v) => $"{v.x:0.0} {v.y:0.0} {v.z:0.0}";
        static T Mine<T>() where T : Component => Object.FindObjectsOfType<T>().First(c => c.GetComponentInParent<NetworkObject>().IsOwner);

        /// <summary>Makes one of the matchmaker's calls; returns the events and scene loads seen since the last call.</summary>
        public static string Matchmaker(string call)
        {
            if (_events == "")
            {
                Online.Boot.Matchmaker.Instance.OnGameStateChangedEvent += on => _events += $" state {on}";
                SceneManager.sceneLoaded += (scene, _) => _events += $" loaded {scene.name}";
            }
            string seen = _events;
            _events = " ";
            if (call == "connect") Online.Boot.Matchmaker.Instance.TryConnectOnline(false, "Room");
            if (call == "lobby") Online.Boot.Matchmaker.Instance.TryConnectToLobby(true, "eu");
            if (call == "quit") Online.Boot.Matchmaker.Instance.QuitOnline();
            if (call == "shutdown") Online.Boot.Matchmaker.Instance.OnShutdown();
            return seen.Trim();
        }

        /// <summary>The local player's ragdoll: falls along +z, or stands; returns its mode, whether its bone is kinematic and where it is.</summary>
        public static string Ragdoll(string act)
        {
            var ragdoll = Mine<RagdollController>();
            if (act == "fall") ragdoll.EnableRagdoll(Vector3.forward);
            if (act == "stand") ragdoll.DisableRagdoll();
            Rigidbody hips = ragdoll.transform.Find("Hips").GetComponent<Rigidbody>();
            return $"{ragdoll.GetComponent<FIMSpace.FProceduralAnimation.RagdollAnimator2>().Handler.AnimatingMode} {hips.isKinematic} {F(hips.transform.localPosition)}";
        }

        /// <summary>The spawner's scene camera: orbiting a target at (0, 1, 0) or not; returns its distance to the target and its heading.</summary>
        public static string Orbit(string act)
        {
            OrbitalCamera camera = PlayerSpawnerOnline.Instance.CameraScene;
            if (act != "")
            {
                _target ??= Build.Object("Target").transform;
                _target.position = Vector3.up;
                camera.SetOrbital(act == "on", _target);
            }
            return $"{(camera.transform.position - Vector3.up).magnitude:0.0} {camera.transform.eulerAngles.y:0}";
        }

        /// <summary>The touch overlay's weapon views: the sprite each shows.</summary>
        public static string WeaponViews() => string.Join(" ", InterfaceManager.Instance.MobileInput.WeaponViewCollector
            .GetComponentsInChildren<WeaponViewCollector>().Select(c => Build.Get<UnityEngine.UI.Image>(c, "_image").sprite.name));

        /// <summary>A sign's canvas turned to the main camera: the angle between its forward and the way to the camera.</summary>
        public static string Sign()
        {
            var sign = GameObject.Find("Sign") ?? Build.Add<General.CanvasLookAtMain>("Sign").gameObject;
            Transform canvas = sign.GetComponentInChildren<Canvas>().transform;
            return $"{Vector3.Angle(canvas.forward, Camera.main.transform.position - canvas.position):0}";
        }

        public static string Cursor() => $"{UnityEngine.Cursor.lockState} {UnityEngine.Cursor.visible}";

        public static string Sky() => $"{RenderSettings.skybox.name} {RenderSettings.skybox.GetFloat("_Rotation"):0.00} {Time.time:0.00}";

        /// <summary>Builds the movers and the kinematic examples on a floor in this peer's scene.</summary>
        public static void BuildMovers()
        {
            Build.Object("Floor", null, typeof(BoxCollider)).GetComponent<BoxCollider>().size = new Vector3(100f, 0.2f, 100f);
            GameObject platform = Build.Object("Platform", null, typeof(Rigidbody), typeof(PhysicsMoverNetworked), typeof(ExampleMoverPlatform));
            platform.transform.position = new Vector3(0f, 20f, 0f);
            platform.GetComponent<ExampleMoverPlatform>().Mover = platform.GetComponent<PhysicsMoverNetworked>();

            GameObject lift = Build.Object("Lift", null, typeof(Rigidbody), typeof(PhysicsMover), typeof(PlayableDirector), typeof(PlayableMover));
            var director = lift.GetComponent<PlayableDirector>();
            director.duration = 4;
            director.poses = new[] { (0d, new Vector3(10f, 0f, 0f), Quaternion.identity), (4d, new Vector3(10f, 8f, 0f), Quaternion.identity) };
            (lift.GetComponent<PlayableMover>().Mover, lift.GetComponent<PlayableMover>().Director) = (lift.GetComponent<PhysicsMover>(), director);

            GameObject hero = Build.Object("Hero", null, typeof(CapsuleCollider), typeof(KinematicCharacterMotor), typeof(ExampleCharacterController), typeof(ExamplePlayer));
            hero.transform.position = new Vector3(-10f, 0.1f, 0f);
            hero.GetComponent<KinematicCharacterMotor>().SetCapsuleDimensions(0.5f, 2f, 1f);
            hero.GetComponent<ExamplePlayer>().Set("_character", hero.GetComponent<ExampleCharacterController>())
                .Set("_mainCamera", Build.Object("HeroCamera", null, typeof(Camera)).GetComponent<Camera>());

            GameObject shell = Build.Prefab("Shell", typeof(Rigidbody));
            shell.GetComponent<Rigidbody>().useGravity = false;
            var launcher = Build.Add<PrefabLauncher>("Launcher");
            launcher.transform.SetPositionAndRotation(new Vector3(0f, 1f, -10f), Quaternion.Euler(0f, 90f, 0f));
            (launcher.ToLaunch, launcher.Force) = (shell.GetComponent<Rigidbody>(), 10f);
        }

        /// <summary>Where the platform, the lift, the hero and the launched shells are, and the hero's heading.</summary>
        public static string Movers()
        {
            string At(string name) => F(GameObject.Find(name).transform.position);
            var shells = Object.FindObjectsOfType<Rigidbody>().Where(r => r.name == "Shell(Clone)").Select(r => F(r.transform.position));
            return $"platform {At("Platform")} | lift {At("Lift")} | hero {At("Hero")} {GameObject.Find("Hero").transform.eulerAngles.y:0} | shells {string.Join(", ", shells)}";
        }

        /// <summary>Plays the clip through the sound invoker; returns the volumes it has played at.</summary>
        public static string PlaySound()
        {
            SoundInvoker.Instance.PlaySound(new AudioClip { name = "Click" });
            return string.Join(" ", Build.Get<AudioSource>(SoundInvoker.Instance, "_audioSource").played.Where(p => p.clip.name == "Click").Select(p => $"{p.clip.name}:{p.volume:0.00}"));
        }

        /// <summary>The clips the local player's sound effects have played, by name, with how many times.</summary>
        public static string Steps()
        {
            var played = Build.Get<AudioSource>(Mine<CharacterSoundEffects>(), "_audioSource").played;
            return string.Join(" ", played.GroupBy(p => p.clip.name).Select(g => $"{g.Key}:{g.Count()}"));
        }

        public static string Lorvo()
        {
            var dancer = Build.Object("Dancer", null, typeof(Animator), typeof(LorvoTo.Character_Controller)).GetComponent<LorvoTo.Character_Controller>();
            dancer._AnimationName = "Dance";
            dancer.SetAnimation();
            Build.Add<LorvoTo.Rotater>("Rotater").rotationSpeed = 45f;
            return dancer.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Dance").ToString();
        }

        public static string Rotater() => $"{GameObject.Find("Rotater").transform.eulerAngles.y:0}";

        /// <summary>The local player's skin: its index and whether it cached its renderer's own material.</summary>
        public static string Skin()
        {
            var skin = Mine<PlayerSkinManager>();
            Material cached = Build.Get<Material>(skin, "_characterMaterial");
            return $"{skin.SelectedSkinIndex} {cached != null && cached == Build.Get<SkinnedMeshRenderer>(skin, "_characterMeshRenderer").material}";
        }

        /// <summary>A gizmo drawer with a prefab to draw, and the scene icons switched on for it.</summary>
        public static void BuildEditorParts()
        {
            GameObject prefab = Build.Prefab("Drawn", typeof(MeshFilter));
            prefab.GetComponent<MeshFilter>().sharedMesh = new Mesh();
            var drawer = Build.Add<PrefabGizmoDrawer>("Drawer").Set("prefabToDraw", prefab).Set("gizmoColor", Color.red);
            FSceneIcons.SetGizmoIconEnabled(drawer, true);
            new FHierarchyIcons();
        }

        public static string Gizmos() => $"{UnityEngine.Gizmos.color} {UnityEngine.Gizmos.matrix.Equals(Matrix4x4.identity)}";
    }
}
