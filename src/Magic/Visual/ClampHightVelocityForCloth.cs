/*
 * Scales how strongly the Cloth reacts to world movement from the distance the object moved since
 * the last frame. That distance goes through slowDownPhysic, and the result picks a point between
 * the min and max scales.
 */
using UnityEngine;

namespace Magic.Visual
{
    [RequireComponent(typeof(Cloth))]
    public class ClampHightVelocityForCloth : MonoBehaviour
    {
        public AnimationCurve slowDownPhysic;
        public float worldAccelerationScaleMax;
        public float worldAccelerationScaleMin;
        Cloth cloth;
        Vector3 lastPosition;
        Transform trans;

        void Start()
        {
            cloth = GetComponent<Cloth>();
            trans = GetComponent<Transform>();
        }
        void Update()
        {
            var currentPosition = trans.position;
            // The distance is per frame, so it depends on frame rate; lastPosition starts at zero,
            // so the first frame measures from the world origin.
            var accc = Vector3.Distance(lastPosition, currentPosition);
            lastPosition = currentPosition;
            // Example: min 0.2, max 1 and a curve value of 0.5 give a scale of 0.6.
            cloth.worldVelocityScale = Mathf.Lerp(worldAccelerationScaleMin, worldAccelerationScaleMax, slowDownPhysic.Evaluate(accc));
        }
    }
}
