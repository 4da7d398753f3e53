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

        [Obsolete]
        public static int seed
        {
            get { return s_State.s0; }
            set { InitState(value); }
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

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * Mathf.PI * 2f;
                float r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = value * Mathf.PI * 2f;
                float r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get { return onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0); }
        }

        public static Quaternion rotation
        {
            get
            {
                Quaternion q = new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                return Quaternion.Normalize(q);
            }
        }

        public static Quaternion rotationUniform { get { return rotation; } }

        public static Color ColorHSV() { return ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f); }
        public static Color ColorHSV(float hueMin, float hueMax) { return ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f); }
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax) { return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f); }
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax) { return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f); }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, value);
            float s = Mathf.Lerp(saturationMin, saturationMax, value);
            float v = Mathf.Lerp(valueMin, valueMax, value);
            Color c = Color.HSVToRGB(h, s, v, true);
            c.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return c;
        }
    }
}
