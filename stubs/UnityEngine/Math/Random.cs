// Stand-in for the engine's Random: a shared pseudo-random source.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random s_Random = new System.Random();

        // An int from min (inclusive) to max (exclusive); max itself when max <= min.
        public static int Range(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }
            lock (s_Random)
            {
                return s_Random.Next(min, max);
            }
        }
    }
}
