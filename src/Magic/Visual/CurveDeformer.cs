/*
 * Offsets each vertex's z by curve(t) times Z, where t is a distance relative to the start-to-end
 * segment divided by the segment's length. Linear mode measures from start to the point
 * MagicGeometry.ClosestPointOnSegment returns. Radial mode measures the distance from start after
 * scaling one rotated axis by ellipsoideWidth. Reset copies the default curve keys from
 * MeshBuilderSettingAccess.param and places start and end 20 units apart on y; ScaleModifier
 * divides both points by a scale.
 */
using Magic.Helpers;
using UnityEngine;

namespace Magic.Visual
{
	[RequireComponent(typeof(MeshBuilderV3))]
    public class CurveDeformer : MonoBehaviour, IScalableModifier, IMeshModifer
    {
        public enum eDeformType
        {
            Linear,
            Radial
        }

        [HideInInspector]
        public string label;

        public bool enableModifier = true;
        
        [Header("Distorsion")]
        public eDeformType type;
        public AnimationCurve curve;
        public bool invert;
		[HideInInspector]
		public Vector3 start;
		[HideInInspector]
		public Vector3 end;

        private MeshFilter filter;
        private MeshRenderer rend;
        private MeshBuilder builder;

        [Header("Space")]
        public float Z = 1;
        [Range(1, 10)]
        public float ellipsoideWidth = 3;
		
        public int priority { get { return 20; } }

		public MeshFilter Filter
		{
			get
			{
				// The ?? operator tests only for a real null reference, so, unlike Unity's bool
				// check, it does not fetch a destroyed cached component again.
				filter = filter ?? GetComponent<MeshFilter>();
				return filter;
			}
		}

		public MeshRenderer Rend
		{
			get
			{
				rend = rend ?? GetComponent<MeshRenderer>();
				return rend;
			}
		}

		public MeshBuilder Builder
		{
			get
			{
				builder = builder ?? GetComponent<MeshBuilder>();
				return builder;
			}
		}

		public void Reset()
		{
			curve = new AnimationCurve();

			foreach (Keyframe k in MeshBuilderSettingAccess.param.DefaultVertexModifierCurve.keys)
			{
				curve.AddKey(k);
			}

			start = new Vector3(0, -10, 0);
			end = new Vector3(0, 10, 0);
		}

        public void ApplyModification(ref MeshBuilderV3.MyMesh mesh)
        {
            if (!enableModifier)
            {
                return;
            }

			Vector3[] vertices = mesh.vertices;
			Vector3[] newVertices = new Vector3[vertices.Length];

			Quaternion parentRotInv = Quaternion.Inverse(transform.rotation);
			Vector3 parentScale = transform.localScale;

			Vector3 pStart = parentRotInv*start;
			Vector3 pEnd = parentRotInv*end;

			// Only x and y enter the length, so start and end sharing the same x and y make this
			// reciprocal infinite.
			float inverseDistance = 1/Vector2.Distance(pStart, pEnd);

			float angleBarrel = MagicGeometry.AngleFromVector2(pStart - pEnd) + transform.rotation.eulerAngles.z;
			Quaternion reverseBarrel1 = Quaternion.Euler(0,0,-angleBarrel);
			Quaternion reverseBarrel2 = Quaternion.Euler(0,0,angleBarrel);

			switch (type)
			{
				case eDeformType.Radial:
				for (int i = 0; i < newVertices.Length; i++)
				{
					// The offset from start is rotated by the negative barrel angle, has its y
					// multiplied by ellipsoideWidth, is rotated back and loses its z. Distance
					// along that rotated y axis therefore counts ellipsoideWidth times more.
					Vector3 localVertice = vertices[i]-start;
					localVertice = reverseBarrel1 * localVertice;
					localVertice = new Vector3(localVertice.x, localVertice.y * ellipsoideWidth);
					localVertice = reverseBarrel2 * localVertice;						
					localVertice = localVertice + start;

					float distance = Vector2.Distance(localVertice, start) * inverseDistance;

					if (invert)
						distance = distance * (-1) + 1;

					newVertices[i] = new Vector3(vertices[i].x, vertices[i].y, vertices[i].z + curve.Evaluate(distance) * Z);
				}
				break;
				case eDeformType.Linear:
				for (int i = 0; i < newVertices.Length; i++)
				{
					// Example with start (0,-10,0) and end (0,10,0): if the returned point is
					// (0,5,0), t = 15/20 = 0.75, or 0.25 with invert, and z grows by curve(t)
					// times Z.
					Vector3 lineBundlePoint = MagicGeometry.ClosestPointOnSegment(start, end, mesh.vertices[i]);
					float distance = Vector2.Distance(start, lineBundlePoint) * inverseDistance;

					if (invert)
						distance = distance * (-1) + 1;

					newVertices[i] = new Vector3(vertices[i].x, vertices[i].y, vertices[i].z + curve.Evaluate(distance) * Z);
				}
				break;
			}

			mesh.vertices = newVertices;
        }

        public bool HasModifications()
        {
            return false;
        }

        public void ScaleModifier(Vector3 scale)
        {
			// Divides each point by the matching scale axis and zeroes z; a zero scale component
			// gives a non-finite point.
			start = new Vector3(start.x / scale.x, start.y / scale.y, 0);
			end = new Vector3(end.x / scale.x, end.y / scale.y, 0);
        }
    }

}
