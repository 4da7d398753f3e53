/*
 * Holds a reusable copy of the collider, frieze, fill, populate and prefab settings of a
 * BGCurveToBoxCollider as an asset. GetValuesFromBgCurve pulls the component's current fields into
 * the asset, and SetValuesToBgCurve pushes them back field by field, so one asset can be applied
 * to several curves. The two methods mirror each other, so a field added to the asset must be
 * added to both or it will only travel one way. Reference-typed fields such as the materials and
 * the profile curve are assigned, not cloned.
 */
using UnityEngine;
using Magic.Helpers;
using Magic.Visual;

public class BgCurveDataScriptableObject : ScriptableObject
{
    //Colliders
    [Header("Colliders")]
    public bool enableCollider;
    /// <summary>
    /// The two fields below carry a ShowOnCondition keyed on this field's name as a string and on
    /// the MultiBoxes value, so renaming this field or changing its type breaks that link.
    /// </summary>
    public BGCurveToBoxCollider.ColliderType colliderType = BGCurveToBoxCollider.ColliderType.Polygon;

    [ShowOnCondition("colliderType", typeof(BGCurveToBoxCollider.ColliderType), BGCurveToBoxCollider.ColliderType.MultiBoxes)]
    public float thickness = 5;

    [ShowOnCondition("colliderType", typeof(BGCurveToBoxCollider.ColliderType), BGCurveToBoxCollider.ColliderType.MultiBoxes)]
    public bool invertBoxes;

    /// <summary>
    /// Stored as a layer name string rather than a layer index, and copied to the component
    /// unchanged.
    /// </summary>
    public string colliderLayer = "Ground";

    public bool oneWayColliders = false;
    
    //Frieze
    [Header("Frieze")]
    public bool enableFrieze;

    public Material friezeMaterial;

    /// <summary>
    /// The default ground size is 4 by 4. Vector2 is a struct, so unlike profile it is copied by
    /// value in both methods.
    /// </summary>
    public Vector2 groundSize = new Vector2(4f, 4f);
    /// <summary>
    /// AnimationCurve is a reference type, so after either copy method the asset and the component
    /// hold the same curve object, and editing its keys on one side changes the other.
    /// </summary>
    public AnimationCurve profile;
    public int profileStep;
    public float groundCenter = 0.5f;
    public float backFriezeStrech = 1f;
    public float strechFrieze = 0.02f;
    public bool enableAutoSmooth;


    public float centerPositionFrieze;
    public float uvScale = 0.005f;
    public float uvRatio = 1f;
    public float offsetFromCenterFrieze;
    
    //Fill
    [Header("Fill")]
    public bool enableFill;
    public Material fillMaterial;
    public float centerPositionFill;
    public float offsetFromCenterFill;
    public Color fillColor;

    //Populate
    [Header("Populate")]
    public bool enablePopulate;
    public Color populateColor;

    public FriezePopulatePrefab horizontalPopulate;
    public FriezePopulatePrefab verticalPopulate;
    public FriezePopulatePrefab roofPopulate;
    
    //Horizontal
    [Header("Prefabs")]
    public bool enablePrefab = true;
    public float yStrecht = 1f;
    /// <summary>
    /// Range only limits the Inspector slider, to 0.01 through 1 here and 1 through 10 for
    /// maxStretch. Values assigned in code, including those copied in by GetValuesFromBgCurve, are
    /// not clamped.
    /// </summary>
    [Range(0.01f, 1f)]
    public float minStretch = 0.50f;
    [Range(1f, 10f)]
    public float maxStretch = 1.50f;
    public bool flipClimbingVerticalPrefabs = true;
    public bool noStretchCorner = true;

    /// <summary>
    /// Overwrites this asset's fields with the current values of bgCurve, making the asset a
    /// snapshot of that component. Passing null throws NullReferenceException at the first field
    /// read.
    /// </summary>
    public void GetValuesFromBgCurve(BGCurveToBoxCollider bgCurve)
    {
        thickness = bgCurve.thickness;
        invertBoxes = bgCurve.invertBoxes;
        colliderType = bgCurve.colliderType;
        colliderLayer = bgCurve.colliderLayer;
        oneWayColliders = bgCurve.oneWayColliders;
        enableFrieze = bgCurve.enableFrieze;
        friezeMaterial = bgCurve.friezeMaterial;
        groundSize = bgCurve.groundSize;
        profile = bgCurve.profile;
        profileStep = bgCurve.profileStep;
        groundCenter = bgCurve.groundCenter;
        backFriezeStrech = bgCurve.backFriezeStrech;
        strechFrieze = bgCurve.strechFrieze;
        centerPositionFrieze = bgCurve.centerPositionFrieze;
        offsetFromCenterFrieze = bgCurve.offsetFromCenterFrieze;
        enableAutoSmooth = bgCurve.enableAutoSmooth;
        enableFill = bgCurve.enableFill;
        fillMaterial = bgCurve.fillMaterial;
        centerPositionFill = bgCurve.centerPositionFill;

        uvScale = bgCurve.uvScale;
        uvRatio = bgCurve.uvRatio;
        offsetFromCenterFill = bgCurve.offsetFromCenterFill;
        fillColor = bgCurve.fillColor;
        enablePopulate = bgCurve.enablePopulate;
        populateColor = bgCurve.populateColor;
        horizontalPopulate = bgCurve.horizontalPopulate;
        verticalPopulate = bgCurve.verticalPopulate;
        roofPopulate = bgCurve.roofPopulate;
        enablePrefab = bgCurve.enablePrefab;
        yStrecht = bgCurve.yStrecht;
        minStretch = bgCurve.minStretch;
        maxStretch = bgCurve.maxStretch;
        flipClimbingVerticalPrefabs = bgCurve.flipClimbingVerticalPrefabs;
        noStretchCorner = bgCurve.noStretchCorner;
    }

    /// <summary>
    /// Works in the reverse direction of GetValuesFromBgCurve, over the same set of fields, writing
    /// every stored value onto bgCurve.
    /// </summary>
    public void SetValuesToBgCurve(BGCurveToBoxCollider bgCurve)
    {
        bgCurve.thickness = thickness;
        bgCurve.invertBoxes = invertBoxes;
        bgCurve.colliderType = colliderType;
        bgCurve.colliderLayer = colliderLayer;
        bgCurve.oneWayColliders = oneWayColliders;
        bgCurve.enableFrieze = enableFrieze;
        bgCurve.friezeMaterial = friezeMaterial;
        bgCurve.groundCenter = groundCenter;
        bgCurve.profile = profile;
        bgCurve.groundSize = groundSize;
        bgCurve.profileStep = profileStep;
        bgCurve.backFriezeStrech = backFriezeStrech;
        bgCurve.strechFrieze = strechFrieze;
        bgCurve.offsetFromCenterFrieze = offsetFromCenterFrieze;
        bgCurve.enableAutoSmooth = enableAutoSmooth;
        bgCurve.centerPositionFrieze = centerPositionFrieze;
        bgCurve.enableFill = enableFill;


        bgCurve.fillMaterial = fillMaterial;
        bgCurve.centerPositionFill = centerPositionFill;
        bgCurve.uvScale = uvScale;
        bgCurve.uvRatio = uvRatio;
        bgCurve.offsetFromCenterFill = offsetFromCenterFill;
        bgCurve.fillColor = fillColor;
        bgCurve.enablePopulate = enablePopulate;
        bgCurve.populateColor = populateColor;
        bgCurve.horizontalPopulate = horizontalPopulate;
        bgCurve.verticalPopulate = verticalPopulate;
        bgCurve.roofPopulate = roofPopulate;
        bgCurve.enablePrefab = enablePrefab;
        bgCurve.yStrecht = yStrecht;
        bgCurve.minStretch = minStretch;
        bgCurve.maxStretch = maxStretch;
        bgCurve.flipClimbingVerticalPrefabs = flipClimbingVerticalPrefabs;
        bgCurve.noStretchCorner = noStretchCorner;
    }
}
