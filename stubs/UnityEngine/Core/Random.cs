// Stand-in for the engine's Random: a seedable xorshift128 generator with a copyable state.
using System;

namespace UnityEngine
{
    public static partial class Random
    {
        [Serializable]
        public partial struct State
        {
            [SerializeField] internal int s0;
            [SerializeField] internal int s1;
            [SerializeField] internal int s2;
            [SerializeField] internal int s3;
        }

        /// <summary>
        /// Starts from a fixed seed, so every run gives the same sequence, unlike Unity, which
        /// seeds its generator with a different value at each launch.
        /// </summary>
        private static State s_State = Seeded(0x5EED);

        private static State Seeded(int seed)
        {
            State s;
            uint x = (uint)seed;
            s.s0 = (int)x;
            x = 1812433253u * x + 1u;
            s.s1 = (int)x;
            x = 1812433253u * x + 1u;
            s.s2 = (int)x;
            x = 1812433253u * x + 1u;
            s.s3 = (int)x;
            return s;
        }

        internal static void Reset()
        {
            s_State = Seeded(0x5EED);
        }

        public static void InitState(int seed)
        {
            s_State = Seeded(seed);
        }

        public static State state
        {
            get { return s_State; }
            set { s_State = value; }
        }

        private static uint NextUInt()
        {
            uint t = (uint)s_State.s0;
            t ^= t << 11;
            t ^= t >> 8;
            s_State.s0 = s_State.s1;
            s_State.s1 = s_State.s2;
            s_State.s2 = s_State.s3;
            uint w = (uint)s_State.s3;
            w = w ^ (w >> 19) ^ t ^ (t >> 19);
            s_State.s3 = (int)w;
            return w;
        }

        // 0..1, both ends included.
        public static float value
        {
            get { return (NextUInt() & 0x7FFFFFu) / 8388607f; }
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // min included, max excluded (min when max <= min... as the engine: the range is taken the other way round).
        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            if (max > min)
            {
                return min + (int)(NextUInt() % (uint)(max - min));
            }
            return min - (int)(NextUInt() % (uint)(min - max));
        }
    }
}
