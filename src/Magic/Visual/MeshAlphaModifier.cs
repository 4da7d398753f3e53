/*
 * Fades each vertex's alpha by where it lies along an axis from start to end, in the same space as
 * the mesh vertices. ApplyModification turns every vertex into a value t: its distance from start
 * divided by the axis length, so t is 0 at start and 1 at end. Linear mode projects the vertex
 * onto the segment first, and Radial mode stretches it across the axis first. t can be inverted,
 * multiplies the existing alpha and then goes through a contrast curve; RGB is kept. ScaleModifier
 * divides the endpoints by a scale, and Reset sets default endpoints.
 */
using UnityEngine;

namespace Magic.Visual
{
    [RequireComponent(typeof(MeshBuilderV3))]
    [ExecuteInEditMode]
    public class MeshAlphaModifier : MonoBehaviour, IScalableModifier, IMeshModifer
    {

        /// <summary>
        /// Linear gives straight bands at right angles to the axis; Radial measures straight-line
        /// distance from start after stretching, which gives elliptical bands around start.
        /// </summary>
        public enum eDeformType { Linear, Radial }


        [HideInInspector]
        public string label;

        public eDeformType type;

        /// <summary>
        /// Read only in Radial mode: it multiplies the coordinate across the axis, so t grows
        /// faster sideways than along the axis.
        /// </summary>
        [Range(1, 10)]
        public float ellipsoideWidth = 3;

        [Range(0, 10)]
        public float contrast = 1;

        public bool invert;

        /// <summary>
        /// Compared directly with mesh vertices, and Vector2.Distance ignores their z.
        /// </summary>
        [HideInInspector]
        public Vector3 start;
        [HideInInspector]
        public Vector3 end;


        public bool enableModifier = true;


        MeshFilter filter;

        public int priority
        {
            get { return 20; }
        }

        public MeshFilter Filter
        {
            get
            {
                filter = filter ?? GetComponent<MeshFilter>();
                return filter;
            }
        }

        MeshRenderer rend;

        public MeshRenderer Rend
        {
            get
            {
                rend = rend ?? this.GetComponent<MeshRenderer>();
                return rend;
            }
        }

        MeshBuilder builder;

        public MeshBuilder Builder
        {
            get
            {
                builder = builder ?? this.GetComponent<MeshBuilder>();
                return builder;
            }
        }

        /// <summary>
        /// Sets a vertical axis 20 units long, centred on the origin.
        /// </summary>
        public void Reset()
        {
            start = new Vector3(0, -10, 0);
            end = new Vector3(0, 10, 0);
        }


        public void ApplyModification(ref MeshBuilderV3.MyMesh mesh)
        {
            if (!enableModifier)
                return;

            var alphas = mesh.colors;
            var vertices = mesh.vertices;
            var newColors = new Color[alphas.Length];

            var invRotation = Quaternion.Inverse(transform.rotation);
            var scale = transform.localScale;

            var transformedStart = invRotation * start;
            var transformedEnd = invRotation * end;

            // The length is measured in xy after undoing the object's rotation; for example, the
            // default endpoints give 20, so invDistance is 0.05.
            var invDistance = 1 / Vector2.Distance(transformedStart, transformedEnd);
            var angle = Helpers.MagicGeometry.AngleFromVector2(transformedStart - transformedEnd, true) + transform.rotation.eulerAngles.z;

            // The pair rotates a vertex so the axis lies on x, then rotates it back, so that only
            // the component across the axis gets scaled.
            var rotationToTrigo = Quaternion.Euler(0, 0, -angle);
            var rotationToTrigoBack = Quaternion.Euler(0, 0, angle);

            var invContrast = 1 / contrast;

            switch (type)
            {
                case eDeformType.Radial:
                    for (int i = 0; i < newColors.Length; i++)
                    {
                        // Works relative to start, then adds start back so the distance below is
                        // taken from start again.
                        var vertex = vertices[i] - start;

                        vertex = rotationToTrigo * vertex;
                        vertex.y *= ellipsoideWidth;
                        vertex = rotationToTrigoBack * vertex;
                        vertex += start;

                        // Example: with start (0,-10) and end (0,10), a vertex at (0,0) gives 10 ×
                        // 0.05 = 0.5.
                        var t = Vector2.Distance(vertex, start) * invDistance;
                        if (invert)
                            t = -t + 1;

                        var alpha = alphas[i];

                        // Contrast example: a stored alpha of 1 with t 0.5 gives 0.5. With
                        // contrast 1 the result is (0.5-0.5)×1+0.5 = 0.5; with contrast 2 it is 0
                        // + 0.5×0.5 = 0.25.
                        newColors[i] = new Color(alpha.r, alpha.g, alpha.b,
                            Mathf.Clamp01((Mathf.Clamp01(alpha.a * t) - 0.5f) * contrast + 0.5f * invContrast));

                    }
                    break;
                case eDeformType.Linear:
                    for (int i = 0; i < newColors.Length; i++)
                    {

                        // A vertex is first clamped to the segment, so t stays between 0 and 1.
                        // For example, a vertex at (3,0) projects to (0,0) and gives t 0.5 for the
                        // default axis.
                        var t = Vector2.Distance(start, Helpers.MagicGeometry.ClosestPointOnSegment(start, end, vertices[i])) * invDistance;
                        if (invert)
                            t = -t + 1;

                        var alpha = alphas[i];

                        newColors[i] = new Color(alpha.r, alpha.g, alpha.b,
                            Mathf.Clamp01((Mathf.Clamp01(alpha.a * t) - 0.5f) * contrast + 0.5f * invContrast));
                    }
                    break;
            }

            // Assigned back through the ref parameter; the caller's mesh struct now holds the new
            // colour array.
            mesh.colors = newColors;

        }

        public bool HasModifications()
        {
            return false;
        }

        /// <summary>
        /// Divides x and y by the given scale and sets z to 0; for example, a scale of 2 on x moves
        /// (4,0,5) to (2,0,0).
        /// </summary>
        public void ScaleModifier(Vector3 scale)
        {
            start = new Vector3(start.x / scale.x, start.y / scale.y, 0);
            end = new Vector3(end.x / scale.x, end.y / scale.y, 0);
        }
    }
}
