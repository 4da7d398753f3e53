// Stand-in for BG Curve (a modified copy whose points carry level-art settings; the real package can't be had here).
// Points are kept with their local positions; world positions are computed through the curve's transform.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A curve of points on a game object (positions local to its transform).</summary>
public partial class BGCurve : MonoBehaviour, ISerializationCallbackReceiver
{
    public enum Mode2DEnum
    {
        Off,
        XY,
        XZ,
        YZ
    }

    public BGCurvePoint[] points = new BGCurvePoint[0];
    public Color curveColor = Color.white;

    [SerializeField]
    private bool closed;
    [SerializeField]
    private Mode2DEnum mode2D = Mode2DEnum.Off;

    public bool Closed
    {
        get { return closed; }
        set { closed = value; }
    }

    /// <summary>The plane the points are kept in; setting a plane flattens every point into it.</summary>
    public Mode2DEnum Mode2D
    {
        get { return mode2D; }
        set
        {
            mode2D = value;
            foreach (BGCurvePoint point in points)
            {
                if (point != null)
                {
                    point.PositionLocal = Apply2D(point.PositionLocal);
                }
            }
        }
    }

    public void OnBeforeSerialize()
    {
    }

    /// <summary>On a copy (Instantiate) the copied points are bound to the copied curve.</summary>
    public void OnAfterDeserialize()
    {
        foreach (BGCurvePoint point in points)
        {
            if (point != null)
            {
                point.Curve = this;
            }
        }
    }

    /// <summary>
    /// The nearest point at or before index (going back to the first) whose level-art list for the given
    /// kind (the game's LevelArtPointType: horizontal, vertical, roof, cornerExt, cornerInt, cornerExtRoof,
    /// cornerIntRoof, horizontalEdge, verticalEdge) is not empty; the point at index when none has one.
    /// </summary>
    public BGCurvePoint GetLastPointWithArtObjectParameters(Enum pointType, int index)
    {
        if (points.Length == 0)
        {
            return null;
        }
        index = Mathf.Clamp(index, 0, points.Length - 1);
        string kind = pointType == null ? string.Empty : pointType.ToString();
        for (int i = index; i >= 0; i--)
        {
            List<BGCurvePoint.GameObjectAndRatio> list = points[i] == null ? null : points[i].GetLevelArtList(kind);
            if (list != null && list.Count > 0)
            {
                return points[i];
            }
        }
        return points[index];
    }

    public Vector3 Apply2D(Vector3 position)
    {
        switch (mode2D)
        {
            case Mode2DEnum.XY: return new Vector3(position.x, position.y, 0f);
            case Mode2DEnum.XZ: return new Vector3(position.x, 0f, position.z);
            case Mode2DEnum.YZ: return new Vector3(0f, position.y, position.z);
            default: return position;
        }
    }
}

/// <summary>A point of a BGCurve with the level-art settings of the segment that starts at it.</summary>
[Serializable]
public partial class BGCurvePoint
{
    /// <summary>A prefab and its share among the prefabs of one list.</summary>
    [Serializable]
    public partial class GameObjectAndRatio
    {
        public GameObject gameObject;
        [Range(0f, 1f)]
        public float ratio;
    }

    [SerializeField]
    private Vector3 positionLocal;
    [NonSerialized]
    private BGCurve curve;

    public int pointRandomSeed;
    public bool hideNextObjects;
    public bool skipNextColliders;
    public List<GameObjectAndRatio> horizontalLevelArtGameObjects = new List<GameObjectAndRatio>();
    public List<GameObjectAndRatio> verticalLevelArtGameObjects = new List<GameObjectAndRatio>();
    public List<GameObjectAndRatio> roofLevelArtGameObjects = new List<GameObjectAndRatio>();
    public List<GameObjectAndRatio> cornerExteriorLevelArtGameObjects = new List<GameObjectAndRatio>();
    public List<GameObjectAndRatio> cornerInteriorLevelArtGameObjects = new List<GameObjectAndRatio>();
    public List<GameObjectAndRatio> cornerExteriorRoofLevelArtGameObjects = new List<GameObjectAndRatio>();
    public List<GameObjectAndRatio> cornerInteriorRoofLevelArtGameObjects = new List<GameObjectAndRatio>();
    public List<GameObjectAndRatio> edgeHorizontalLevelArtGameObjects = new List<GameObjectAndRatio>();
    public List<GameObjectAndRatio> edgeVerticalLevelArtGameObjects = new List<GameObjectAndRatio>();

    public BGCurve Curve
    {
        get { return curve; }
        set { curve = value; }
    }

    public Vector3 PositionLocal
    {
        get { return positionLocal; }
        set { positionLocal = value; }
    }

    /// <summary>The position in the world: the local position through the curve's transform.</summary>
    public Vector3 PositionWorld
    {
        get { return curve == null ? positionLocal : curve.transform.TransformPoint(positionLocal); }
        set { positionLocal = curve == null ? value : curve.transform.InverseTransformPoint(value); }
    }

    /// <summary>The local position scaled by the curve's world scale and moved to its position (rotation ignored).</summary>
    public Vector3 PositionWorldScaled
    {
        get
        {
            if (curve == null)
            {
                return positionLocal;
            }
            return curve.transform.position + Vector3.Scale(positionLocal, curve.transform.lossyScale);
        }
    }

    internal List<GameObjectAndRatio> GetLevelArtList(string kind)
    {
        switch (kind)
        {
            case "horizontal": return horizontalLevelArtGameObjects;
            case "vertical": return verticalLevelArtGameObjects;
            case "roof": return roofLevelArtGameObjects;
            case "cornerExt": return cornerExteriorLevelArtGameObjects;
            case "cornerInt": return cornerInteriorLevelArtGameObjects;
            case "cornerExtRoof": return cornerExteriorRoofLevelArtGameObjects;
            case "cornerIntRoof": return cornerInteriorRoofLevelArtGameObjects;
            case "horizontalEdge": return edgeHorizontalLevelArtGameObjects;
            case "verticalEdge": return edgeVerticalLevelArtGameObjects;
            default: return null;
        }
    }
}
