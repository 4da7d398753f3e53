/*
 * Serializable polyline point: a local 2D position plus a per-point data object.
 */
using System;
using UnityEngine;

namespace Magic.Visual
{
    [Serializable]
    public class Polyline2DPoint
    {
        public Vector2 localPosition;

        public Polyline2DPointData data;
    }

    public class Polyline2DPointData
    {
    }
}
