// Stand-in for Klak's Perlin noise (Klak.Math; the real package can't be had here): gradient noise and its fractal sum.
using System;

namespace Klak.Math
{
    public static partial class Perlin
    {
        private static readonly int[] perm = BuildPermutation();

        /// <summary>1D gradient noise in about [-1, 1], 0 at whole numbers.</summary>
        public static float Noise(float x)
        {
            int floor = (int)System.Math.Floor(x);
            int X = floor & 0xff;
            x -= floor;
            float u = Fade(x);
            return Lerp(u, Grad(perm[X], x), Grad(perm[X + 1], x - 1f)) * 2f;
        }

        /// <summary>Fractal Brownian motion: octave layers of noise, each at twice the frequency and half the weight.</summary>
        public static float Fbm(float x, int octave)
        {
            float f = 0f;
            float w = 0.5f;
            for (int i = 0; i < octave; i++)
            {
                f += w * Noise(x);
                x *= 2f;
                w *= 0.5f;
            }
            return f;
        }

        private static float Fade(float t)
        {
            return t * t * t * (t * (t * 6f - 15f) + 10f);
        }

        private static float Lerp(float t, float a, float b)
        {
            return a + t * (b - a);
        }

        private static float Grad(int hash, float x)
        {
            return (hash & 1) == 0 ? x : -x;
        }

        /// <summary>A fixed shuffle of 0..255 (repeated once so that index + 1 never wraps).</summary>
        private static int[] BuildPermutation()
        {
            int[] table = new int[256];
            for (int i = 0; i < 256; i++)
            {
                table[i] = i;
            }
            Random random = new Random(1234);
            for (int i = 255; i > 0; i--)
            {
                int j = random.Next(i + 1);
                int swap = table[i];
                table[i] = table[j];
                table[j] = swap;
            }
            int[] doubled = new int[513];
            for (int i = 0; i < 513; i++)
            {
                doubled[i] = table[i & 0xff];
            }
            return doubled;
        }
    }
}
