// Stand-in for Unity's Random.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Rng = new System.Random();

        /// <summary>
        /// Reseeds System.Random, so a given seed gives a different sequence than Unity's own
        /// generator would.
        /// </summary>
        public static void InitState(int seed) { s_Rng = new System.Random(seed); }

        public static float value { get { return s_Rng.Next(0x1000001) / 16777216f; } }

        public static float Range(float min, float max)
        {
            float t = value;
            float r = t >= 1f ? max : min + (max - min) * t;
            return min <= max ? Math.Min(r, max) : Math.Max(r, max);
        }

        public static int Range(int min, int max)
        {
            if (min < max) return (int)(min + s_Rng.NextInt64((long)max - min));
            if (min > max) return (int)(min - s_Rng.NextInt64((long)min - max));
            return min;
        }

        public static Quaternion rotationUniform
        {
            get
            {
                double u1 = s_Rng.NextDouble(), u2 = s_Rng.NextDouble() * 2 * Math.PI, u3 = s_Rng.NextDouble() * 2 * Math.PI;
                double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }
    }
}
