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

        /// <summary>2D gradient noise.</summary>
        public static float Noise(float x, float y)
        {
            int fx = (int)System.Math.Floor(x);
            int fy = (int)System.Math.Floor(y);
            int X = fx & 0xff;
            int Y = fy & 0xff;
            x -= fx;
            y -= fy;
            float u = Fade(x);
            float v = Fade(y);
            int A = (perm[X] + Y) & 0xff;
            int B = (perm[X + 1] + Y) & 0xff;
            return Lerp(v, Lerp(u, Grad(perm[A], x, y), Grad(perm[B], x - 1f, y)),
                           Lerp(u, Grad(perm[A + 1], x, y - 1f), Grad(perm[B + 1], x - 1f, y - 1f)));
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

        public static float Fbm(float x, float y, int octave)
        {
            float f = 0f;
            float w = 0.5f;
            for (int i = 0; i < octave; i++)
            {
                f += w * Noise(x, y);
                x *= 2f;
                y *= 2f;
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

        private static float Grad(int hash, float x, float y)
        {
            return ((hash & 1) == 0 ? x : -x) + ((hash & 2) == 0 ? y : -y);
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
