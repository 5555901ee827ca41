// Stand-in for Unity's UnityEngine.Random (engine stand-in).
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random s_Random = new System.Random(0);

        public static void InitState(int seed)
        {
            s_Random = new System.Random(seed);
        }

        public static float value => (float)s_Random.NextDouble();

        public static float Range(float minInclusive, float maxInclusive)
        {
            // Never reaches maxInclusive, since NextDouble stays below 1. Unity's float Range can.
            return minInclusive + (float)s_Random.NextDouble() * (maxInclusive - minInclusive);
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive)
            {
                return minInclusive;
            }
            return s_Random.Next(minInclusive, maxExclusive);
        }
    }
}
