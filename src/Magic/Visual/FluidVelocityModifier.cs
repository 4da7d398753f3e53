/*
 * Encodes a per-vertex 2D flow vector into the red and green channels of a mesh built by
 * MeshBuilderV3, keeping each vertex's alpha. The vector sums a linear push along the rotated end
 * direction, a swirl around the local origin, a radial push and, when the dynamic terms are
 * nonzero, forces from this object's movement and rotation since the last frame. Update measures
 * that motion and raises a flag that HasModifications reports once and clears, and
 * ApplyModification writes the colours.
 */
using UnityEngine;

namespace Magic.Visual
{
	[RequireComponent(typeof(MeshBuilderV3))]
	[ExecuteInEditMode]
	public class FluidVelocityModifier : MonoBehaviour, IMeshModifer
	{
		#region Fields
		[Header("Force")]
		public float linear;
		public float rotation;
		public float radial;
		public float dynamic;
		public float dynamicRotation;
		

		private Vector2 lastPosition;
		private Vector2 currentPosition;
		private Vector2 dynamicForce;

		private float lastRotationZ;
		private float currentRotationZ;
		private float dynamicRotationForce;

		[HideInInspector]
		public Vector3 start;
		[HideInInspector]
		public Vector3 end;

		private MeshFilter filter;
		private MeshRenderer rend;
		private MeshBuilderV3 builder;
		private Transform trans;

		private bool somethingAsChange;

		private Vector2 lastForce;
		private float lastRotationForce;
		#endregion Fields


		#region MyProperties
		public int priority { get { return 19; } }

		public MeshFilter Filter
		{
			get
			{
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

		public MeshBuilderV3 Builder
		{
			get
			{
				builder = builder ?? GetComponent<MeshBuilderV3>();
				return builder;
			}
		}
		#endregion MyProperties


		#region MonobehaviorMethod
		public void Reset()
		{
			start = new Vector3(0, 0, 0);
			end = new Vector3(0, 10, 0);
		}

		public void Awake()
		{
			torqueRot = Quaternion.Euler(0, 0, 10);

			gameObject.layer = 26;

			// Disable the comoponent if it's not necessary to use update (dynamic, dynamicRot equals to 0
			if (dynamic == 0.0f && dynamicRotation == 0.0f)
				enabled = false;
			else
				enabled = true;
		}

		public void Update()
		{
			if (trans == null)
				trans = GetComponent<Transform>();

			if (dynamic != 0.0f)
			{
				currentPosition = trans.position;
				// Frame displacement times dynamic; moving 0.1 units with dynamic 5 gives a force
				// of magnitude 0.5.
				dynamicForce = (currentPosition - lastPosition) * dynamic;
				lastPosition = currentPosition;
			}

			if (dynamicRotation != 0.0f)
			{
				currentRotationZ = transform.rotation.eulerAngles.z;
				dynamicRotationForce = currentRotationZ - lastRotationZ;

				// Wraps the angle change into -180..180, so turning from 350 to 10 degrees gives
				// +20 instead of -340.
				if (dynamicRotationForce > 180f) dynamicRotationForce -= 360f;
				else if (dynamicRotationForce < -180f) dynamicRotationForce += 360f;

				// The sign depends on which half of the circle the current angle lies in.
				dynamicRotationForce *= currentRotationZ > 180 ? dynamicRotation : -dynamicRotation;
				lastRotationZ = currentRotationZ;
			}


			// Only a change in either dynamic force marks a modification, so steady motion stops
			// being reported after one frame.
			if (lastForce != dynamicForce || lastRotationForce != dynamicRotationForce)
			{
				somethingAsChange = true;

				lastForce = dynamicForce;
				lastRotationForce = dynamicRotationForce;
			}
		}

		private Quaternion torqueRot;

		public void ApplyModification(ref MeshBuilderV3.MyMesh meshParam)
		{
			if (trans == null)
				trans = GetComponent<Transform>();

			Vector3[] vertices = meshParam.vertices;

			Color[] originColor = meshParam.colors;
			Color[] modifiedColor = new Color[originColor.Length];

			// The end point rotated into world orientation sets the linear direction; the Reset
			// default (0,10,0) with linear 1 and no rotation yields (0,10).
			Vector2 allFluidVector = trans.rotation * end * linear;
			
			allFluidVector += dynamicForce;

			float rotationValue = rotation + dynamicRotation * dynamicRotationForce;

			for (int i = 0; i < modifiedColor.Length; i++)
			{
				Vector2 sourcePos = vertices[i];

				// The difference between the vertex rotated 10 degrees and the original
				// vertex, scaled by rotationValue.
				Vector2 attractForceVector = rotationValue != 0.0f ? ((Vector2) (torqueRot * (Vector3) sourcePos) - sourcePos) * rotationValue : Vector2.zero;

				// Pushes outward from the local origin in proportion to distance, or inward when
				// radial is negative.
				attractForceVector += radial != 0 ? sourcePos * radial : Vector2.zero;

				attractForceVector += allFluidVector;

				// Components can fall outside 0..1 because Color holds plain floats.
				modifiedColor[i] = new Color(attractForceVector.x, attractForceVector.y, 0.0f, originColor[i].a);
			}

			meshParam.colors = modifiedColor;
		}

		public bool HasModifications()
		{
			// Reading the flag clears it, so each change is reported to the first caller only.
			if (somethingAsChange == true)
			{
				somethingAsChange = false;
				return true;
			}
			else
			{
				return false;
			}
		}

		#endregion MonobehaviorMethod
	}
}
