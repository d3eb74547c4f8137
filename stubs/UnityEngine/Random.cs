// Stand-in for the Unity engine: Random, a seeded generator computed for real.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random s_Random = new System.Random(0);
        private static int s_Seed;

        public static int seed
        {
            get { return s_Seed; }
            set
            {
                s_Seed = value;
                s_Random = new System.Random(value);
            }
        }

        /// <summary>
        /// This stub never returns 1, since NextDouble stays below 1; Unity's value includes both 0
        /// and 1.
        /// </summary>
        public static float value { get { return (float)s_Random.NextDouble(); } }

        public static float Range(float min, float max)
        {
            return min + (float)s_Random.NextDouble() * (max - min);
        }

        public static int Range(int min, int max)
        {
            return max <= min ? min : s_Random.Next(min, max);
        }
    }
}
