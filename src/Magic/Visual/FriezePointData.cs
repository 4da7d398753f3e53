using System;
using UnityEngine;


namespace Magic.Visual
{
    /// <summary>
    /// Serializable polyline point data with a color and two flags added.
    /// </summary>
    [Serializable]
    public class FriezePointData : Polyline2DPointData
    {
        public Color    color;
        public bool     noCorner;
        public bool     noSubPrefabs;
    }
}
