// Part of the stand-in for the Unity engine: the global random number generator.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        // Float range: min and max both included.
        public static float Range(float min, float max) { return min + (float)generator.NextDouble() * (max - min); }

        // Int range: max excluded (returns min when max <= min).
        public static int Range(int min, int max) { return max <= min ? min : generator.Next(min, max); }
    }
}
