// Stands in for UnityEngine.Random: a shared random source.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random s_random = new System.Random();
        private static readonly object s_lock = new object();

        /// <summary>A float in [0, 1].</summary>
        public static float value
        {
            get { lock (s_lock) { return (float)s_random.Next(0, int.MaxValue) / (int.MaxValue - 1); } }
        }

        /// <summary>A float in [min, max], both ends included.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        /// <summary>An int in [min, max), the upper end excluded (min when max &lt;= min).</summary>
        public static int Range(int min, int max)
        {
            lock (s_lock)
            {
                return max <= min ? min : s_random.Next(min, max);
            }
        }
    }
}
