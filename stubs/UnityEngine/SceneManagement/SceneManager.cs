// Stand-in for Unity (UnityEngine.SceneManagement): scenes are builders that the host registers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly int _index;
        internal Scene(int index) => _index = index;
        public string name => _index > 0 && _index <= SceneManager.Names.Count ? SceneManager.Names[_index - 1] : _index < 0 ? "DontDestroyOnLoad" : "";
        public int buildIndex => _index - 1;
        public bool IsValid() => _index != 0;
        public bool isLoaded => IsValid();
    }

    public static class SceneManager
    {
        internal static readonly List<string> Names = new List<string>();
        static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        static int _active;
        static string _pending;
        static AsyncOperation _pendingOp;

        /// <summary>Scene objects are made in the active scene (while a scene is built, in that one).</summary>
        internal static int BuildingSceneIndex => _active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>The host registers a scene: the builder makes its objects in code, as the scene file would.</summary>
        public static void Register(string name, Action builder)
        {
            if (!Names.Contains(name)) Names.Add(name);
            Builders[name] = builder;
        }

        public static Scene GetActiveScene() => new Scene(_active);

        /// <summary>Loads a scene now: what is not kept is destroyed, the scene is built and sceneLoaded is raised.</summary>
        public static void LoadSceneNow(string name)
        {
            if (!Builders.TryGetValue(name, out Action build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            EngineLoop.DestroyScene();
            _active = Names.IndexOf(name) + 1;
            EngineLoop.Deferred = true;
            try
            {
                build();
            }
            finally
            {
                EngineLoop.Deferred = false;
            }
            foreach (GameObject go in GameObject.All.ToArray())
                if (go && go.transform.parent == null && go.sceneIndex == _active) EngineLoop.Activate(go);
            Time.LevelLoaded();
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName) => _pending = sceneName;
        public static void LoadScene(int sceneBuildIndex) => _pending = Names[sceneBuildIndex];

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            _pending = sceneName;
            return _pendingOp = new AsyncOperation();
        }

        internal static void ProcessPending()
        {
            if (_pending == null) return;
            // allowSceneActivation is never read here, so an async load always completes once
            // progress reaches 0.9; in Unity, setting it false holds the load at 0.9 until it is
            // set back to true.
            if (_pendingOp != null && _pendingOp.progress < 0.9f)
            {
                _pendingOp.progress += 0.3f;
                return;
            }
            string name = _pending;
            AsyncOperation op = _pendingOp;
            _pending = null;
            _pendingOp = null;
            LoadSceneNow(name);
            if (op != null)
            {
                op.progress = 1f;
                op.isDone = true;
            }
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}
