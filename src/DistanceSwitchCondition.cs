using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Magic;
using Magic.Helpers;
using VelveTec;
using Object = UnityEngine.Object;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class DistanceSwitchCondition : ReferenceSwitchCondition
{
    static readonly Type[] compatibleTypes = new Type[] { typeof(GameObject), typeof(Reference), typeof(Custom2DController) , typeof(Transform)};
    public override Type[] CompatibleTypes { get { return compatibleTypes; } }

    [Space]
    [CustomToolTip("Will check if Objects in reference is at distance of objects (center of objects) in 'ObjectsToCheck' ",15)]
    public MagicMath.FloatConditionType conditionType;
    public float valueToCompare;

    [Space]
    public Object[] objectsToCheck;

    public override void OnEnable()
    {
        respectsConditionCallback[typeof(GameObject)] = (obj) => DistanceCheck(((obj as GameObject).transform));
        respectsConditionCallback[typeof(Transform)] = (obj) => DistanceCheck((obj as Transform));
        respectsConditionCallback[typeof(Custom2DController)] = (obj) => DistanceCheck((obj as Custom2DController).transform);

        base.OnEnable();
    }

    public bool DistanceCheck(Transform transformToCheck)
    {
        if (transformToCheck == null || objectsToCheck == null || objectsToCheck.Count() <= 0)
            return false;

        List<Vector2> refes = new List<Vector2>();
        foreach (Object obj in objectsToCheck)
        {
           
            if (obj is Reference)
            {
                refes.AddRange((obj as Reference).References.Select(refe => ((Vector2)(refe is Component ? (refe as Component).transform : (refe as GameObject).transform).position)).ToList());
            }
            else if (obj is GameObject)
            {
                refes.Add(((obj as GameObject).transform.position));
            }
            else if (obj is Custom2DController)
            {
                refes.Add(((obj as Custom2DController).transform.position));
            }

            if (obj is Transform)
            {
                refes.Add((obj as Transform).position);
            }

        }

        Vector2 center = MagicGeometry.GetCenterOf(refes);

        return (refes.Count() > 0) && MagicMath.CompareValues(((Vector2)transformToCheck.position - center).sqrMagnitude, valueToCompare*valueToCompare, conditionType);
    }
}
