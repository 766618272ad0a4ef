// Stand-in for the Unity engine: Random (own xorshift128 generator; seedable, state is a full snapshot).
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            internal uint s0, s1, s2, s3;
        }

        static State s;

        /// <summary>
        /// Every run starts from the same seed, so the sequence repeats between runs unless
        /// InitState is called. Unity seeds its generator differently at startup, so its draws
        /// change from run to run.
        /// </summary>
        static Random() { InitState(0x5EED); }

        public static State state { get => s; set => s = value; }

        public static void InitState(int seed)
        {
            ulong z = (ulong)(uint)seed;
            s.s0 = Mix(ref z); s.s1 = Mix(ref z); s.s2 = Mix(ref z); s.s3 = Mix(ref z);
            if ((s.s0 | s.s1 | s.s2 | s.s3) == 0) s.s3 = 1;
        }

        static uint Mix(ref ulong z)
        {
            ulong x = z += 0x9E3779B97F4A7C15UL;
            x = (x ^ (x >> 30)) * 0xBF58476D1CE4E5B9UL;
            x = (x ^ (x >> 27)) * 0x94D049BB133111EBUL;
            return (uint)((x ^ (x >> 31)) >> 16);
        }

        static uint Next()
        {
            uint t = s.s0 ^ (s.s0 << 11);
            s.s0 = s.s1; s.s1 = s.s2; s.s2 = s.s3;
            s.s3 = s.s3 ^ (s.s3 >> 19) ^ t ^ (t >> 8);
            return s.s3;
        }

        /// <summary>Uniform in [0, 1], both ends included.</summary>
        public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (maxExclusive > minInclusive) return (int)(minInclusive + (long)(Next() % (uint)((long)maxExclusive - minInclusive)));
            return (int)(minInclusive - (long)(Next() % (uint)((long)minInclusive - maxExclusive)));
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    var v = new Vector2(value * 2f - 1f, value * 2f - 1f);
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(value * 2f - 1f, value * 2f - 1f, value * 2f - 1f);
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }
}
