// Stands in for UnityEngine.Random, over System.Random; InitState makes runs repeatable.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        public static void InitState(int seed)
        {
            rng = new System.Random(seed);
        }

        /// <summary>
        /// Never returns 1 here, while Unity's value can return 1.
        /// </summary>
        public static float value { get { return (float)rng.NextDouble(); } }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        public static int Range(int min, int max)
        {
            return (int)(min + (long)Math.Floor(rng.NextDouble() * ((long)max - min)));
        }
    }
}
