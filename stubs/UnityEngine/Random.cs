// Stand-in for the Unity engine: Random (seedable, over System.Random).
namespace UnityEngine
{
    public static class Random
    {
        private static int s_seed = System.Environment.TickCount;
        private static System.Random s_rng = new System.Random(s_seed);

        public static void InitState(int seed)
        {
            s_seed = seed;
            s_rng = new System.Random(seed);
        }

        // In [0, 1], both ends included.
        public static float value { get { return (float)(s_rng.Next() / (double)(int.MaxValue - 1)); } }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // max excluded; min when the range is empty.
        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            return min < max ? s_rng.Next(min, max) : max + 1 + s_rng.Next(min - max);
        }
    }
}
