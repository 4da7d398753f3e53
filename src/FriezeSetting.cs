/*
 * Asset that holds frieze tuning data: a profile curve, trigger prefab references, and numeric
 * defaults for ground, profile step, center and fill offsets, and back stretch, editable per
 * asset.
 */
using UnityEngine;

// The script is attached to an Asset in the Project folder
[SerializeField]

public class FriezeSetting : ScriptableObject
{
    public AnimationCurve profile;
    public GameObject cornerTriggerPrefab;
    public GameObject cliffTriggerPrefab;
    public GameObject cornerTriggerBlockPrefab;
    public GameObject cornerCliffTriggerPrefab;
    public GameObject cliffTriggeBlockrOnlyPrefab;
    public float groundCenter = 0.8f;
    public float groundHeight = 5f;
    public int profileStep = 4;
    public float offsetFromCenterFrieze = -2.5f;
    public float centerPositionFrieze = 2.5f;
    public float centerFill = 2.484f;
    public float offsetFromCenterFill = -4.98f;
    public float backFriezeStrech = 1.05f;
}
