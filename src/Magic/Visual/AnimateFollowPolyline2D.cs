/*
 * Moves the object along the smoothed world-space points of a polyline in a loop, and eases its
 * rotation toward the segment it is on. The points are read once in Start, so later edits to the
 * polyline are not picked up.
 */
using UnityEngine;

namespace Magic.Visual
{
    public class AnimateFollowPolyline2D : MonoBehaviour
    {

        public PolyLine2D pathPolyline2D;
        Vector3[] path;


        float currentGlobalDistance = 0;
        float startTime = 0;
        public float speed = 1;
        public float rotateSpeed = 6;


        Transform trans;
        float stepDistance;
        float animationTime;


        public void Start()
        {
            trans = GetComponent<Transform>();
            if (pathPolyline2D)
                path = pathPolyline2D.GetSmoothPointsWorldSpace();
            if (path != null)
                stepDistance = 1f / path.Length;
        }

        public void OnEnable()
        {
            startTime = Time.time;
            animationTime = 0;
        }

        public void Update()
        {

            animationTime += Time.deltaTime * speed;

            // Keeps progress in [stepDistance, 1). Skipping the first step makes distanceInt at
            // least 1, so index distanceInt − 1 is valid. For example, with 10 points stepDistance
            // is 0.1; animationTime 0.45 gives 0.55 and distance 5.5, so the object sits halfway
            // from point 4 to point 5.
            currentGlobalDistance = animationTime % (1.0f - stepDistance) + stepDistance;

            float distance = currentGlobalDistance * path.Length;

            int distanceInt = (int)(distance);

            distance -= distanceInt;


            trans.position = Vector3.Lerp(path[distanceInt - 1],
                path[distanceInt], distance);


            if (rotateSpeed != 0)
                trans.rotation = Quaternion.Slerp(trans.rotation,
                    Quaternion.LookRotation(Vector3.forward, path[distanceInt - 1] - path[distanceInt])
                    , Time.deltaTime * rotateSpeed);

        }



    }
}
