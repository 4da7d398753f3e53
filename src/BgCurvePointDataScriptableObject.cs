/*
 * Holds nine weighted lists of level art prefabs, one per kind of curve segment (horizontal,
 * vertical, roof, interior and exterior corners, edges), and gives them to a BGCurvePoint through
 * SetValuesToPoint. Whenever the asset is edited, OnValidate runs RecalculateRatio on every list.
 * This clamps each weight into 0..1 and rescales the weights so that, in the usual case, they add
 * up to one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using UnityEngine;
using Random = UnityEngine.Random;

public class BgCurvePointDataScriptableObject : ScriptableObject
{
    public UnityEngine.Object levelArtObjectsDirectory;

    [InspectorButton("LoadDirectory", 300f, "Load prefabs from directory")]
    public bool loadButton = false;

    public List<BGCurvePoint.GameObjectAndRatio> horizontalLevelArtGameObjects = new List<BGCurvePoint.GameObjectAndRatio>();
    public List<BGCurvePoint.GameObjectAndRatio> verticalLevelArtGameObjects = new List<BGCurvePoint.GameObjectAndRatio>();
    public List<BGCurvePoint.GameObjectAndRatio> roofLevelArtGameObjects = new List<BGCurvePoint.GameObjectAndRatio>();
    public List<BGCurvePoint.GameObjectAndRatio> cornerExteriorLevelArtGameObjects = new List<BGCurvePoint.GameObjectAndRatio>();
    public List<BGCurvePoint.GameObjectAndRatio> cornerInteriorLevelArtGameObjects = new List<BGCurvePoint.GameObjectAndRatio>();
    public List<BGCurvePoint.GameObjectAndRatio> cornerExteriorRoofLevelArtGameObjects = new List<BGCurvePoint.GameObjectAndRatio>();
    public List<BGCurvePoint.GameObjectAndRatio> cornerInteriorRoofLevelArtGameObjects = new List<BGCurvePoint.GameObjectAndRatio>();
    public List<BGCurvePoint.GameObjectAndRatio> edgeHorizontalLevelArtGameObjects = new List<BGCurvePoint.GameObjectAndRatio>();
    public List<BGCurvePoint.GameObjectAndRatio> edgeVerticalRoofLevelArtGameObjects = new List<BGCurvePoint.GameObjectAndRatio>();

    public void LoadDirectory()
    {
    }

    /// <summary>
    /// Unity calls this when the asset loads or a value changes in the inspector, so the weights
    /// are normalised as they are typed.
    /// </summary>
    private void OnValidate()
    {
        RecalculateRatio(horizontalLevelArtGameObjects);
        RecalculateRatio(verticalLevelArtGameObjects);
        RecalculateRatio(roofLevelArtGameObjects);
        RecalculateRatio(cornerExteriorRoofLevelArtGameObjects);
        RecalculateRatio(cornerExteriorLevelArtGameObjects);
        RecalculateRatio(cornerInteriorLevelArtGameObjects);
        RecalculateRatio(cornerInteriorRoofLevelArtGameObjects);
        RecalculateRatio(edgeHorizontalLevelArtGameObjects);
        RecalculateRatio(edgeVerticalRoofLevelArtGameObjects);
    }

    /// <summary>
    /// Normalises one list in place. A zero total becomes an even split, each weight is clamped
    /// into 0..1, and the other weights are scaled to fill what the last clamped entry leaves.
    /// </summary>
    private static void RecalculateRatio(List<BGCurvePoint.GameObjectAndRatio> value)
    {
        if (value == null)
        {
            value = new List<BGCurvePoint.GameObjectAndRatio>();
        }

        if (value.Count >= 1)
        {
            float ratioSum = value.Sum(val => val.ratio);

            // With every weight at zero there is nothing to scale by, so three entries at 0 each
            // become 1/3.
            if (ratioSum == 0)
            {
                float evenlySplittedRatio = 1f / value.Count;
                for (int i = 0; i < value.Count; i++)
                {
                    value[i].ratio = evenlySplittedRatio;
                }
            }
        }

        float recalculatedRatioSum = 0;

        // Holds the last entry that clamping changed, or -1 if none changed; that entry keeps its
        // clamped value.
        int clampedIndex = -1;

        for (int i = 0; i < value.Count; i++)
        {
            float previousValue = value[i].ratio;
            value[i].ratio = Mathf.Clamp(value[i].ratio, 0, 1);
            if (previousValue != value[i].ratio)
            {
                clampedIndex = i;
            }
            else
            {
                // Only entries that clamping left unchanged count toward the divisor.
                recalculatedRatioSum += value[i].ratio;
            }
        }

        // Skipped when the counted weights add to zero, which also avoids dividing by zero.
        if (recalculatedRatioSum != 0)
        {
            // Example: 0.2 and 0.6 with no clamp sum to 0.8 and become 0.25 and 0.75. With 0.5,
            // 0.5 and 1.5, the last clamps to 1, leaving 0 to share, so the first two become 0.
            float totalValueToDivide = clampedIndex != -1 ? 1 - value[clampedIndex].ratio : 1;

            for (int i = 0; i < value.Count; i++)
            {
                if (i != clampedIndex)
                {
                    value[i].ratio = Mathf.Clamp((value[i].ratio / recalculatedRatioSum) * (totalValueToDivide), 0, 1);
                }
            }
        }
    }

    /// <summary>
    /// Assigns each list of this asset to the matching list field of the given point; a null point
    /// throws.
    /// </summary>
    public void SetValuesToPoint(BGCurvePoint point)
    {
        point.horizontalLevelArtGameObjects = horizontalLevelArtGameObjects;
        point.verticalLevelArtGameObjects = verticalLevelArtGameObjects;
        point.roofLevelArtGameObjects = roofLevelArtGameObjects;
        point.cornerExteriorLevelArtGameObjects = cornerExteriorLevelArtGameObjects;
        point.cornerInteriorLevelArtGameObjects = cornerInteriorLevelArtGameObjects;
        point.cornerExteriorRoofLevelArtGameObjects = cornerExteriorRoofLevelArtGameObjects;
        point.cornerInteriorRoofLevelArtGameObjects = cornerInteriorRoofLevelArtGameObjects;
        point.edgeHorizontalLevelArtGameObjects = edgeHorizontalLevelArtGameObjects;
        point.edgeVerticalLevelArtGameObjects = edgeVerticalRoofLevelArtGameObjects;
    }
}
