/*
 * Feeds a motion vector to the object's material as _velocityParams.xy. The vector is the position
 * change since the last visible update times force, plus continousForce rotated by the object's
 * rotation and scaled by frame time.
 */
using UnityEngine;

namespace Magic.Visual
{
    [RequireComponent(typeof(MeshBuilderV3))]
    public class VelocityMaterialUpdater : UpdateOnVisible
    {
        public float force = 5;
        public Vector2 continousForce;

        //material
        Material mat;

        Transform trans;
        Vector2 lastPosition;
        Vector2 currentPosition;
        Vector2 velocity;
        const float limitVelocity = 30f;


        /// <summary>
        /// Only x and y are ever set; z and w stay 0.
        /// </summary>
        Vector4 velocityParams = new Vector4();


        int velocityParamsID;


        public override void StartVisible()
        {
            trans = GetComponent<Transform>();
            // Renderer.material gives this object its own material instance, so the vector affects
            // only this renderer.
            mat = GetComponent<Renderer>().material;
            velocityParamsID = Shader.PropertyToID("_velocityParams");
        }

        public override void UpdateVisible()
        {
            if (mat == null) return;

            currentPosition = trans.position;

            // The position term is change per update, not per second. For example, a move of 0.1
            // units right with force 5 gives x 0.5, and continousForce (0, 1) at 0.02 s adds 0.02
            // to y when the object is unrotated.
            velocity = (currentPosition - lastPosition) * force +
                (Vector2)((trans.rotation * continousForce) * Time.deltaTime);

            lastPosition = currentPosition;

            velocityParams.x = velocity.x;
            velocityParams.y = velocity.y;

            mat.SetVector(velocityParamsID, velocityParams);
        }
    }
}
