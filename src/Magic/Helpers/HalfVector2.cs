/*
 * Holds two 16-bit fields; the constructors leave all conversion from Unity vectors to HalfHelper,
 * while ToHalf stores given bits as they are.
 */
using System;
using UnityEngine;

namespace Magic.Helpers
{
    [Serializable]
    public struct HalfVector2
    {
        [SerializeField]
        internal UInt16 x;
        [SerializeField]
        internal UInt16 y;

        /// <summary>
        ///   <para>Constructs a new vector.</para>
        /// </summary>
        public HalfVector2(Vector3 value)
        {
            this = HalfHelper.Vector3ToHalfVector2(value);
        }
        /// <summary>
        ///   <para>Constructs a new vector.</para>
        /// </summary>
        public HalfVector2(Vector2 value)
        {
            this = HalfHelper.Vector2ToHalfVector2(value);
        }

        /// <summary>
        /// x and y receive the arguments unchanged, so callers must pass already-encoded bits.
        /// </summary>
        public static HalfVector2 ToHalf(ushort xbits, ushort ybits)

        {

            var f = new HalfVector2();

            f.x = xbits;

            f.y = ybits;

            return f;

        }
    }
}
