/*
 * Recolors a MeshBuilderV3 mesh's vertex colors with a gradient, as an IMeshModifer with priority
 * 19. The gradient runs from start toward end. In linear mode a vertex's position along the
 * segment picks the gradient value, and in radial mode its elliptical distance from start does.
 * The result either multiplies or is added to the existing colors, and alpha is clamped to 0..1.
 * Reset sets black-to-white defaults, and ScaleModifier keeps the endpoints consistent when the
 * object is rescaled.
 */
using Magic.Helpers;
using UnityEngine;
using UnityEngine.Rendering;

namespace Magic.Visual
{
    [RequireComponent(typeof(MeshBuilderV3))]
    [ExecuteInEditMode]
    public class VertexColorGradient : MonoBehaviour, IScalableModifier, IMeshModifer
    {
        public int priority { get { return 19; } }

        public enum eModeType { Multiply, Add }
        public enum eGradientType { Linear, Radial }

        public bool enableModifier = true;

        public eModeType mode = eModeType.Multiply;
        public eGradientType type = eGradientType.Radial;
        public Gradient gradient;
        /// <summary>
        /// In Add mode and in linear Multiply the gradient is multiplied by this value. In radial
        /// Multiply it is divided by it, through hdr.
        /// </summary>
        [Range(1, 8)]
        public float HDR = 1;

        /// <summary>
        /// Stretches one axis of the rotated offset before the distance is measured, so points with
        /// equal gradient values lie on an ellipse. A value of 1 gives a circle.
        /// </summary>
        [Range(1, 10)]
        public float ellipsoideWidth = 3;

        public bool invert;
        /// <summary>
        /// The endpoints are set by Reset and rescaled by ScaleModifier. Z is ignored in every
        /// distance computed from them.
        /// </summary>
        [HideInInspector]
        public Vector3 start;
        [HideInInspector]
        public Vector3 end;

        MeshFilter filter;
        /// <summary>
        /// Filter, Rend and Builder look up their component on first use and keep it.
        /// </summary>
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
                rend = rend ?? GetComponent<MeshRenderer>();
                return rend;
            }
        }

        MeshBuilderV3 builder;
        public MeshBuilderV3 Builder
        {
            get
            {
                builder = builder ?? GetComponent<MeshBuilderV3>();
                return builder;
            }
        }


        /// <summary>
        /// Unity calls Reset when the component is added or reset from the inspector. It sets a
        /// black-to-white opaque gradient and endpoints 20 units apart on the y axis.
        /// </summary>
        public void Reset()
        {
            gradient = new Gradient();
            GradientColorKey[] colorKey;
            GradientAlphaKey[] alphaKey;
            colorKey = new GradientColorKey[2];
            colorKey[0].color = Color.black;
            colorKey[0].time = 0.0f;
            colorKey[1].color = Color.white;
            colorKey[1].time = 1.0f;
            alphaKey = new GradientAlphaKey[2];
            alphaKey[0].alpha = 1.0f;
            alphaKey[0].time = 0.0f;
            alphaKey[1].alpha = 1.0f;
            alphaKey[1].time = 1.0f;
            gradient.SetKeys(colorKey, alphaKey);

            start = new Vector3(0, -10, 0);
            end = new Vector3(0, 10, 0);

            // A dark builder color, for example black with grayscale 0, switches to Add mode with
            // HDR 2, so the gradient adds light instead of multiplying a near-black color.
            if(Builder.meshBuilderGenericParameters.color.grayscale < 0.4f)
            {
                mode = eModeType.Add;
                HDR = 2;
            }
        }

        public void ApplyModification(ref MeshBuilderV3.MyMesh meshParam)
        {
            // When disabled, the incoming colors are left untouched.
            if(!enableModifier)
            {
                return;
            }

            Color[] colorsTemp = meshParam.colors;
            // The output is sized from the color array. The vertex array must hold at least that
            // many entries, or the indexing below fails.
            Color[] colors = new Color[colorsTemp.Length];
            Vector3[] vertices = meshParam.vertices;

            Quaternion rotationCorrection = Quaternion.Inverse(transform.rotation);

            Vector3 scale = transform.localScale;
            Vector3 startTemp = rotationCorrection * (start);
            Vector3 endTemp = rotationCorrection* (end);

            // Rotation preserves distance, so this is 1 / |end − start| in xy. The defaults
            // (0,−10) and (0,10) give 1/20 = 0.05, so el reaches 1 at 20 units. Equal endpoints
            // make this infinite.
            float length = 1 / Vector2.Distance(startTemp, endTemp);
            // preRotation and postRotation are an inverse pair built from this angle, which adds
            // the object's z rotation to the angle of the rotated start−end vector.
            float angleStart = MagicGeometry.AngleFromVector2(startTemp - endTemp, true) + transform.rotation.eulerAngles.z;
            Quaternion preRotation = Quaternion.Euler(0, 0, -angleStart);
            Quaternion postRotation = Quaternion.Euler(0, 0, angleStart);
            float hdr = 1 / HDR;

            switch (type)
            {
                case eGradientType.Radial:
                    switch (mode)
                    {
                        case eModeType.Multiply:
                            for (int i = 0; i < colors.Length; i++)
                            {
                                // The vertex is moved into start-relative space, rotated,
                                // stretched on y, rotated back and shifted again, so only its
                                // distance from start changes.
                                Vector3 distort = vertices[i] - start;
                                distort = preRotation * distort;
                                distort.y *= ellipsoideWidth;
                                distort = postRotation * distort;
                                distort += start;


                                // With the default endpoints, a distorted point 10 units from
                                // start gives el = 10 × 0.05 = 0.5.
                                float el = Vector2.Distance(distort, start) * length;
                                // Invert mirrors the gradient position, el → 1 − el, so 0.2
                                // becomes 0.8.
                                if(invert)
                                    el = (1 - el * 1) * 1;

                                colors[i] = colorsTemp[i] *    gradient.Evaluate(el)   *   hdr;
                                // Only alpha is clamped. RGB may go above 1, which leaves room for
                                // HDR-bright colors.
                                colors[i].a = Mathf.Clamp01(colors[i].a);
                            }
                            break;

                        case eModeType.Add:
                            for (int i = 0; i < colors.Length; i++)
                            {
                                Vector3 distort = vertices[i] - start;
                                distort = preRotation * distort;
                                distort.y *= ellipsoideWidth;
                                distort = postRotation * distort;
                                distort += start;

                                float el = Vector2.Distance(distort, start) * length;
                                // In Add mode the mirror is applied when invert is false, so by
                                // default Add samples the gradient in the opposite direction from
                                // Multiply.
                                if (!invert)
                                    el = (1 - el * 1) * 1;

                                colors[i] = colorsTemp[i] + gradient.Evaluate(el) * HDR;

                                colors[i].a = Mathf.Clamp01(colors[i].a);
                            }
                            break;
                    }
                    break;

                case eGradientType.Linear:
                    switch (mode)
                    {
                        case eModeType.Multiply:
                            for (int i = 0; i < colors.Length; i++)
                            {
                                // The vertex is projected onto the start–end segment, and its
                                // distance from start is then scaled by length to pick the
                                // gradient position.
                                float el = (Vector2.Distance(start, MagicGeometry.ClosestPointOnSegment(start, end, vertices[i]))) * length;
                                if (invert)
                                    el = (1 - el * 1) * 1;
                                colors[i] = colorsTemp[i] * gradient.Evaluate(el) * HDR;
                                colors[i].a = Mathf.Clamp01(colors[i].a);
                            }
                            break;

                        case eModeType.Add:
                            for (int i = 0; i < colors.Length; i++)
                            {
                                float el = Vector2.Distance(start, MagicGeometry.ClosestPointOnSegment(start, end, vertices[i])) * length;
                                if (!invert)
                                    el = (1 - el * 1) * 1;

                                colors[i] = colorsTemp[i] + gradient.Evaluate(el) * HDR;
                                colors[i].a = Mathf.Clamp01(colors[i].a);
                            }
                            break;
                    }
                    break;

                default:
                    break;
            }


            // The new array replaces the colors in the struct passed by ref.
            meshParam.colors = colors;
        }

        public bool HasModifications()
        {
            return false;
        }

        /// <summary>
        /// Dividing the endpoints by the scale keeps the gradient fixed in world size. A scale of
        /// (2, 2, 1) turns end (0,10) into (0,5). Z is reset to 0, and a zero scale component gives
        /// infinite coordinates.
        /// </summary>
        public void ScaleModifier(Vector3 scale)
        {
            start = new Vector3(start.x / scale.x, start.y / scale.y, 0);
            end = new Vector3(end.x / scale.x, end.y / scale.y, 0);
        }
    }
}
