// Stand-in for Unity (UnityEngine.Playables): PlayableDirector: its time, duration and update mode, and a timeline of
// poses of its own object (asset data the host sets) that Evaluate puts the object in.
using System;

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }

    public sealed class PlayableDirector : Behaviour
    {
        public double time { get; set; }
        // The timeline's length; the host's art sets it.
        public double duration { get; set; }
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        /// <summary>The timeline's keys in time order; the object's pose between two keys is interpolated.</summary>
        public (double time, Vector3 position, Quaternion rotation)[] poses = Array.Empty<(double, Vector3, Quaternion)>();

        public void Evaluate()
        {
            if (poses.Length == 0) return;
            int next = Array.FindIndex(poses, p => p.time > time);
            if (next <= 0)
            {
                var (_, position, rotation) = poses[next < 0 ? poses.Length - 1 : 0];
                transform.SetPositionAndRotation(position, rotation);
                return;
            }
            var (a, b) = (poses[next - 1], poses[next]);
            float t = (float)((time - a.time) / (b.time - a.time));
            transform.SetPositionAndRotation(Vector3.Lerp(a.position, b.position, t), Quaternion.Slerp(a.rotation, b.rotation, t));
        }
    }
}
