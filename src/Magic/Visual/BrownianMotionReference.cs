/*
 * Holds one serialized BrownianMotion reference on a GameObject.
 */
using UnityEngine;

namespace Magic.Visual
{
    public class BrownianMotionReference : MonoBehaviour
    {
        public BrownianMotion brownianMotion;
    }
}
