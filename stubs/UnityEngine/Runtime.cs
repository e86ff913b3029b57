// Stand-in for Unity (UnityEngine): the clock, the log, the application, the screen, the cursor and the asset base.
using System;

namespace UnityEngine
{
    public static class Time
    {
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime => deltaTime;
        public static float time { get; private set; }
        public static float unscaledTime => time;
        public static float timeSinceLevelLoad => time - _levelLoadTime;
        public static float realtimeSinceStartup => time;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        static float _levelLoadTime;

        /// <summary>
        /// Every frame lasts exactly fixedDeltaTime, and timeScale is never applied; Unity measures
        /// real frame time and scales deltaTime by timeScale. Here the unscaled and realtime values
        /// all equal the scaled clock.
        /// </summary>
        internal static void Advance()
        {
            deltaTime = fixedDeltaTime;
            time += deltaTime;
            frameCount++;
        }
        internal static void LevelLoaded() => _levelLoadTime = time;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Where the log goes; the host may replace it (each peer prefixes its own lines).</summary>
        public static Action<LogType, string> Output = (type, text) => Console.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");

        public static void Log(object message) => Output(LogType.Log, message?.ToString() ?? "Null");
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Output(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Output(LogType.Error, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Output(LogType.Exception, exception.ToString());
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f) { }
    }

    public enum RuntimePlatform { WindowsPlayer, LinuxPlayer, WebGLPlayer, Android, IPhonePlayer }

    public static class Application
    {
        public static string version { get; set; } = "1.0";
        public static bool isPlaying => true;
        public static bool isMobilePlatform => false;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static string persistentDataPath { get; set; } = System.IO.Path.GetTempPath();
        public static event Action quitting;
        /// <summary>
        /// Only logs the URL, where Unity would open it in a browser; ExternalEval likewise only
        /// logs its script.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log($"[Application] OpenURL {url}");
        public static void ExternalEval(string script) => Debug.Log($"[Application] ExternalEval {script}");
        /// <summary>
        /// Logs and raises quitting, but the process keeps running, unlike Unity, which closes the
        /// player.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("[Application] Quit");
            quitting?.Invoke();
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi => 96f;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type);
            EngineLoop.FillUnsetReferences(so);
            EngineLoop.Send(so, "Awake");
            EngineLoop.Send(so, "OnEnable");
            return so;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeReference : Attribute { }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) => m_Type1 = requiredComponent2;
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
            : this(requiredComponent, requiredComponent2) => m_Type2 = requiredComponent3;
    }
}
