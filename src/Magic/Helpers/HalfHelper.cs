/*
 * Converts 2D points into pairs of IEEE half-precision bit patterns and reads each component back
 * as a float; the array form converts Vector3 vertices one at a time and drops z.
 */
using System;
using UnityEngine;

namespace Magic.Helpers
{
    /// <summary>
    /// Packing of 2D points into HalfVector2 (two IEEE half-precision values) and back.
    /// </summary>
    public static class HalfHelper
    {
        public static HalfVector2 Vector2ToHalfVector2(Vector2 value)
        {
            // Each float is rounded to the nearest Half and stored as its raw 16 bits, so 1.0f
            // becomes 0x3C00; magnitudes past about 65504 become infinity.
            return HalfVector2.ToHalf(ToHalfBits(value.x), ToHalfBits(value.y));
        }

        /// <summary>
        /// Keeps x and y; z is dropped.
        /// </summary>
        public static HalfVector2 Vector3ToHalfVector2(Vector3 value)
        {
            return HalfVector2.ToHalf(ToHalfBits(value.x), ToHalfBits(value.y));
        }

        public static HalfVector2[] ToHalfVector2Array(Vector3[] values)
        {
            // A null array gives null, and an empty array gives an empty array.
            if (values == null)
            {
                return null;
            }
            HalfVector2[] result = new HalfVector2[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                result[i] = Vector3ToHalfVector2(values[i]);
            }
            return result;
        }

        public static float HalfVector2ToX(HalfVector2 value)
        {
            // Widening a Half to a float is exact, so the only loss is the precision dropped when
            // the value was packed.
            return (float)BitConverter.UInt16BitsToHalf(value.x);
        }

        public static float HalfVector2ToY(HalfVector2 value)
        {
            return (float)BitConverter.UInt16BitsToHalf(value.y);
        }

        private static ushort ToHalfBits(float value)
        {
            return BitConverter.HalfToUInt16Bits((Half)value);
        }
    }
}
