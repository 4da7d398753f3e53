/*
 * Every LateUpdate, overwrites chosen axes of position, Euler rotation and scale with either
 * values captured at OnEnable (keepFromStart) or fixed inspector values. Position and rotation use
 * world or local space per flags, while scale is always local, optionally divided through
 * ancestors' scales. lockDirection then flips local X scale so the world X sign matches side.
 */
using UnityEngine;

public class LockGamePosition : MonoBehaviour 
{
    [Header(" --- General --- ")]
    public bool keepFromStart;
    /// <summary>
    /// Applied at every OnEnable, not just the first, since OnEnable runs on each re-enable.
    /// </summary>
    public bool OnlyOneTimeOnStart;

    [Header(" --- Position --- ")]
    public bool lockX;
    public bool lockY;
    public bool lockZ;
    public float xValue;
    public float yValue;
    public float zValue;
    public bool isWorldPosition;
    [Header("--- Rotation ---")]
    public bool lockXRotation;
    public bool lockYRotation;
    public bool lockZRotation;
    public float xRotationValue;
    public float yRotationValue;
    public float zRotationValue;
    public bool isWorldRotation;

    [Header(" --- Scale --- ")]
    public bool lockXScale;
    public bool lockYScale;
    public bool lockZScale;
    /// <summary>
    /// Default 1, so locking a scale axis without editing these leaves unit scale.
    /// </summary>
    public float xScaleValue = 1;
    public float yScaleValue = 1;
    public float zScaleValue = 1;
    public bool isIgnoringParentLocalScale;

    [Header(" --- Direction --- ")]
    public bool lockDirection;
    /// <summary>
    /// Only the sign matters; Mathf.Sign(0) returns 1, so 0 behaves like 1.
    /// </summary>
    public int side = 1;

    Vector3 InitialPosition; //Used if keepFromStart
    Vector3 InitialRotation;
    Vector3 InitialScale;

    Transform trans;
    bool applyingOnce;
    void OnEnable()
    {
        trans = GetComponent<Transform>();

        if (keepFromStart)
        {
            // Captured in the same space LateUpdate writes, and recaptured on each re-enable.
            InitialPosition = isWorldPosition ? trans.position : trans.localPosition;
            InitialRotation = isWorldRotation ? trans.rotation.eulerAngles : trans.localRotation.eulerAngles;
            InitialScale = trans.localScale;
        }
        
        // Applies the lock once at enable; LateUpdate returns early on later frames under this flag.
        if(OnlyOneTimeOnStart)
        {
            applyingOnce = true;
            LateUpdate();
            applyingOnce = false;
        }
    }

    void LateUpdate()
    {
        if(OnlyOneTimeOnStart && !applyingOnce) return;

        // Unlocked axes keep their current values, read in the space they will be written back to.
        Vector3 pos = isWorldPosition ? trans.position : trans.localPosition;   
        Vector3 scale = trans.localScale;
        // eulerAngles returns 0 to 360 values, so unlocked rotation axes round-trip through that
        // range.
        Vector3 rot = isWorldRotation ? trans.rotation.eulerAngles : trans.localRotation.eulerAngles;
        if (keepFromStart)
        {

            if( lockX )
               pos    .x = InitialPosition.x;
            
            if( lockY )
                pos.y = InitialPosition.y;

            if( lockZ )
                pos.z = InitialPosition.z;


            if (lockXRotation)
                rot.x = InitialRotation.x;

            if (lockYRotation)
                rot.y = InitialRotation.y;

            if (lockZRotation)
                rot.z = InitialRotation.z;


            if (lockXScale)
                scale.x = InitialScale.x;

            if (lockYScale)
                scale.y = InitialScale.y;

            if (lockZScale)
                scale.z = InitialScale.z;
        }
        else
        {
            if( lockX )
                pos.x = xValue;
                
            if( lockY )
                pos.y = yValue;
                
            if( lockZ )
                pos.z = zValue;
            
            

            if( lockXRotation )
                rot.x = xRotationValue;
            
            if( lockYRotation )
                rot.y = yRotationValue;
                
            if( lockZRotation )
                rot.z = zRotationValue;

            

            if( lockXScale )
                scale.x = xScaleValue;
            
            if( lockYScale )
                scale.y = yScaleValue;
                
            if( lockZScale )
                scale.z = zScaleValue;

        }

        if( isWorldPosition )
            trans.position = pos;
        else trans.localPosition = pos;


        // Divides each locked axis by each ancestor's absolute scale, so parent (2, 2, 2) with
        // scale 1 gives local 0.5 and world size stays 1; a parent axis of 0 divides by zero.
        if (isIgnoringParentLocalScale)
        {
            Transform temp = trans.parent;
            while (temp)
            {
                scale = new Vector3(lockXScale ? scale.x / Mathf.Abs(temp.localScale.x) : scale.x, lockYScale ? scale.y / Mathf.Abs(temp.localScale.y) : scale.y, lockZScale ? scale.z / Mathf.Abs(temp.localScale.z) : scale.z);
                temp = temp.parent;
            }

            trans.localScale = scale;
        }
        else trans.localScale = scale;

        if (isWorldRotation)
            trans.rotation = Quaternion.Euler(rot);
        else trans.localRotation = Quaternion.Euler(rot);

        if (lockDirection)
        {
            // Uses lossyScale after this frame's scale write; e.g. side 1 under a parent with X
            // scale -1 gives lossy X -1, so local X is negated to make world X positive.
            if (Mathf.Sign(trans.lossyScale.x) != Mathf.Sign(side))
                trans.localScale = new Vector3(-1 * trans.localScale.x, trans.localScale.y, trans.localScale.z);
        }


    }
}
