/*
 * Draws a LineRenderer from this object to target whose points trail behind as either end moves.
 * Initialize lays pointResolution points evenly on the straight line between them. Each LateUpdate
 * then eases every point toward its evenly spaced spot, faster near this object's end. OnEnable
 * clears init so the line is rebuilt straight on the next update, and the first LateUpdate after
 * enabling is skipped.
 */
using UnityEngine;

namespace Magic.Visual
{
    [RequireComponent(typeof(LineRenderer))]
    public class LineLatency : MonoBehaviour
    {
        public int pointResolution;
        public Transform target;
        public float latency = 1f;
        public float minLatency = 0.2f;

        LineRenderer line;
        Vector3[] currentPoints;
        Vector3[] lastPoints;

        Vector3 startPosition;
        Vector3 endPosition;

        float ivPointResolutionMinusOne;
        float ivPointResolution;

        public bool firstFrame;
        public bool init;

        private void OnEnable()
        {
            firstFrame = true;
            init = false;
        }

        void Initialize()
        {
            if (line == null)
            {
                line = GetComponent<LineRenderer>();
            }

            // Keeps at least two points, so the divisor pointResolution - 1 below is never zero.
            pointResolution = Mathf.Max(2, pointResolution);

            currentPoints = new Vector3[pointResolution];
            lastPoints = new Vector3[pointResolution];

            startPosition = transform.position;
            endPosition = target.transform.position;

            ivPointResolutionMinusOne = 1f / (pointResolution - 1);
            ivPointResolution = 1f / (pointResolution);

            for (int i = 0; i < pointResolution; i++)
            {
                currentPoints[i] = Vector3.Lerp(startPosition, endPosition, ivPointResolutionMinusOne * i);
                lastPoints[i] = currentPoints[i];
            }

            line.positionCount = pointResolution;
            line.SetPositions(currentPoints);

            init = true;
        }

        /// <summary>
        /// Runs Initialize on every inspector change, so a resized pointResolution gets matching
        /// arrays. It also forces world-space positions, since the points are stored as world
        /// coordinates.
        /// </summary>
        public void OnValidate()
        {
            Initialize();
            line.useWorldSpace = true;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;
            line.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
            line.alignment = LineAlignment.TransformZ;
        }

        void LateUpdate()
        {
            if (firstFrame)
            {
                firstFrame = false;
                return;
            }

            if (!init)
            {
                Initialize();
            }

            startPosition = transform.position;
            endPosition = target.transform.position;

            
            float actualLatency = latency * Time.deltaTime;

            for (int i = 0; i < pointResolution; i++)
            {
                // Example with 4 points, latency 1 and a 0.02 s frame: point 0 uses Lerp(0.2, 1,
                // 0.02) = 0.216, and point 3 uses (1 - 0.75) * 0.02 = 0.005, giving 0.204. Every
                // point moves at least minLatency of the way each frame.
                float adaptativeLatency = Mathf.Lerp(minLatency, 1f, (ivPointResolution * -i + 1f) * actualLatency);

                currentPoints[i] = Vector3.Lerp(
                    currentPoints[i],
                    Vector3.Lerp(startPosition, endPosition, ivPointResolutionMinusOne * i),
                    adaptativeLatency
                    );
            }

            line.SetPositions(currentPoints);
        }
    }
}
