// Stand-in for the Unity engine: UnityEngine.Random (a seedable xorshift128 generator).
namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;

        static Random() { InitState(System.Environment.TickCount); }

        /// <summary>Seeds the generator: the same seed gives the same sequence (repeatable runs).</summary>
        public static void InitState(int seed)
        {
            // Spread the seed over the four words with a plain linear congruential step.
            uint x = (uint)seed;
            s0 = x; s1 = x = x * 1812433253u + 1u; s2 = x = x * 1812433253u + 1u; s3 = x * 1812433253u + 1u;
            if ((s0 | s1 | s2 | s3) == 0) s3 = 1;
        }

        static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;

        /// <summary>A float in [min, max], both ends included.</summary>
        public static float Range(float min, float max) => min + (max - min) * value;

        /// <summary>An int in [min, max): max excluded; min when max &lt;= min.</summary>
        public static int Range(int min, int max) => max <= min ? min : (int)(min + (long)(Next() % (uint)((long)max - min)));
    }
}
