// Stand-in for Unity (UnityEngine.Playables): PlayableDirector with no timeline: its time, duration and update mode.
namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }

    public sealed class PlayableDirector : Behaviour
    {
        public double time { get; set; }
        // The timeline's length; the host's art sets it.
        public double duration { get; set; }
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;

        // With no timeline, evaluating moves nothing.
        public void Evaluate() { }
    }
}
