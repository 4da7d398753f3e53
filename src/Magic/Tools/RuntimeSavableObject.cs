/*
 * Plain serialized save settings for one object: flags for whether and how it is saved, linked
 * instance IDs hidden from the Inspector, and a stored position, rotation and scale.
 */
using UnityEngine;

namespace Magic.Tools
{
    public class RuntimeSavableObject : MonoBehaviour, IExcludes_UpdateOnVisibleComponents
    {
        public bool needToBeSaved = true;
        public bool transformSaved = true;
        public bool enable;
        public bool onlySaveTransform;

        [HideInInspector]
        public int linkedInstanceID;

        [HideInInspector]
        public int parentLinkedInstanceID;

        [HideInInspector]
        public Vector3 runtimePosition;

        [HideInInspector]
        public Quaternion runtimeRotation;

        [HideInInspector]
        public Vector3 runtimeScale;
    }
}
