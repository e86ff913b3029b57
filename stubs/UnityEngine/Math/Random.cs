// Stand-in for Unity (UnityEngine): Random, from a fixed seed so that runs repeat.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _rng = new System.Random(12345);

        /// <summary>
        /// The same seed gives a different sequence from Unity's, since values here come from
        /// System.Random and not Unity's own generator.
        /// </summary>
        public static void InitState(int seed) => _rng = new System.Random(seed);

        // 0 to 1, both ends included.
        public static float value => _rng.NextInt64(0, (1 << 24) + 1) / 16777216f;

        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * value;

        // Max excluded; swapped bounds give (max, min]; equal bounds give min.
        public static int Range(int minInclusive, int maxExclusive) =>
            minInclusive < maxExclusive ? _rng.Next(minInclusive, maxExclusive)
            : minInclusive > maxExclusive ? _rng.Next(maxExclusive + 1, minInclusive + 1)
            : minInclusive;

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 p;
                do p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                while (p.sqrMagnitude > 1f);
                return p;
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                Vector3 p;
                do p = insideUnitSphere;
                while (p.sqrMagnitude < 1e-4f);
                return p.normalized;
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                Vector2 p;
                do p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                while (p.sqrMagnitude > 1f);
                return p;
            }
        }
    }
}
