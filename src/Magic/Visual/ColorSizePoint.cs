/*
 * Polyline point data carrying a per-point color and size value.
 */
using System;
using UnityEngine;

namespace Magic.Visual
{
    [Serializable]
    public class ColorSizePoint : Polyline2DPointData
    {
        public Color color;
        public float size;
    }
}
