/*
 * Simulates a cloth strip as a grid of Verlet-integrated vertices joined by distance constraints,
 * and redraws it as a dynamic mesh. Start builds the grid, constraints and UVs, pins column 0,
 * then runs LateUpdate a set number of times. Each LateUpdate puts the pinned column on the line
 * from attachedA to attachedB, runs fixed 0.02 s substeps of integration then constraint solving,
 * and writes the positions to the mesh; a large anchor jump teleports the whole cloth instead.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Magic.Visual
{
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class ClothVerlet : MonoBehaviour,IColor
{

	public Transform attachedA;
	public Transform attachedB;
	public float segmentLength = 1.0f;
	
	[Range(2,20)]
	public int resolutionX = 10;
	[Range(2,20)]
	public int resolutionY = 4;
	private float resolutionXinv;
	private float resolutionYinv;
	public AnimationCurve massGradiant;
	public int iterationBeforeStart;
	public int solverIterations = 1;
	public Vector3 globalForce;

	private Vertex[,] vertices;
	private List<Constraint> constraints;
	private float TimeRemainder = 0.0f;
	private const float SubstepTime = 0.02f;
	public float speedLimit = 1.0f;

	public Color color;
	public Color myColor
	{
		get { return color; }
		set
		{
			color = value;

			// Skips until Start has built the grid and mesh; vertices.Length counts all
			// resolutionX*resolutionY entries, matching colors.
			if (vertices != null && meshFilter != null && meshFilter.sharedMesh != null)
			{

				for (int i = 0; i < vertices.Length; i++)
				{
					colors[i] = color;
				}

				meshFilter.sharedMesh.colors = colors;

			}
		}
	}

	MeshFilter meshFilter;
	Vector3[] meshVertices;
	int[] triangles;
	Vector2[] texcoords;
	Color[] colors;

	Transform myTrans;
	void Start()
	{

		myTrans = GetComponent<Transform>();

		vertices = new Vertex[resolutionY, resolutionX];
		constraints = new List<Constraint>();
		resolutionXinv = 1 / (float)(resolutionX - 1);
		resolutionYinv = 1 / (float)(resolutionY - 1);

		float posY = segmentLength;
		float posX = segmentLength;
		Vector3 transPosition = myTrans.position;


		//Create Points
		for (int y = 0; y < resolutionY; y++)
		{
			posX = segmentLength;
			
			for (int x = 0; x < resolutionX; x++)
			{
				// The row index advances world X through posY and the column index lowers world Y
				// through posX, so each row hangs down. Mass is massGradiant at 1 -
				// x/(resolutionX-1): 1 at column 0, 0 at the last column.
				vertices[y, x] = new Vertex(new Vector3(posY + transPosition.x, posX + transPosition.y, transPosition.z), massGradiant.Evaluate((x * resolutionXinv * -1f) + 1f));

				
				// Rows are linked only at the first and last columns, plus each neighbour pair
				// within a row; a 10x4 grid gets 4*9 + 2*3 = 42 constraints.
				if (x == 0 || x == resolutionX - 1)
				{
					if (y > 0) constraints.Add(new Constraint(vertices[y - 1, x], vertices[y, x]));
				}
				
				if (x > 0) constraints.Add(new Constraint(vertices[y, x - 1], vertices[y, x]));
				posX -= segmentLength;
			}
			posY += segmentLength;
		}


		//Disable first Points
		for (int i = 0; i < resolutionY; i++)
		{
			// Column 0 is pinned: integration and the solver leave it alone, and LateUpdate places
			// it between the two anchors.
			vertices[i, 0].bFree   = false;
			
		}


		//Produce Mesh
		meshFilter     = GetComponent<MeshFilter>();
		meshVertices   = new Vector3[vertices.Length];
		triangles      = new int[vertices.Length   * 6];
		texcoords      = new Vector2[vertices.Length];
		colors         = new Color[vertices.Length];

		for (int i = 0; i < vertices.Length; i++)
		{
			colors[i] = color;
		}

		
		meshFilter.sharedMesh = new Mesh();
		meshFilter.sharedMesh.MarkDynamic(); 
		PreBuildMesh();

		UpdateVertexPosition();
		
		//Evaluate constantly at start something before rendering
		for (int i = 0; i < iterationBeforeStart; i++)
		{
			LateUpdate();
		}

	}


	private Vector3 lastPosition;
    void LateUpdate()
    {

		Vector3 attachedAPosition = attachedA.position;
		Vector3 attachedBPosition = attachedB.position;
		
		// lastPosition is a Vector3, so the comparison includes the anchor's Z.
		float travelDistance = Vector3.Distance(attachedAPosition, lastPosition);
		
		lastPosition = attachedAPosition;

		// A jump larger than speedLimit, including the first call while lastPosition is still
		// zero, collapses every vertex onto anchor A instead of simulating the stretch.
		if ( travelDistance > speedLimit)
		{
			TeleportVertices(attachedAPosition);
			UpdateVertexPosition();
			return;
		}


		//Set first position vertices
		for (int i = 0; i < resolutionY; i++)
		{
			// Equal current and last positions give the pinned vertices no velocity; row i sits at
			// i/(resolutionY-1) along A to B.
			vertices[i, 0].currentPosition = 
			vertices[i, 0].lastPosition    = Vector3.Lerp(attachedAPosition, attachedBPosition, i*resolutionYinv);
		}


		//Evaluate
		float iTimeStepSize = Mathf.Max(SubstepTime, 0.005f);
		// Fixed-step accumulator with a step of 0.02: a 0.05 delta runs two substeps and carries
		// 0.01 to the next frame. The strict > makes an exact 0.02 wait for more time.
		TimeRemainder += Time.deltaTime;

		while (TimeRemainder > iTimeStepSize)
		{
			PreformSubstep(iTimeStepSize);
			TimeRemainder -= iTimeStepSize;
		}


		UpdateVertexPosition();
	}

	void OnValidate()
	{
		Start();//Show same as in start.
	}

	void PreformSubstep(float InSubstepTime)
	{
		// First, we need to apply global forces (gravity)
		VerletIntegrate(InSubstepTime);

		SolveConstraints();
	}

	void VerletIntegrate(float InSubstepTime)
	{
		float iTimeStepSizeSquared = InSubstepTime * InSubstepTime;


		for (int i = 0; i < resolutionY; i++)
		{
			for (int j = 0; j < resolutionX; j++)
			{
				// Velocity is multiplied by the vertex mass, so mass acts as velocity retention: 1
				// keeps all of it, 0 leaves only the globalForce term, scaled by dt squared.
				if (vertices[i, j].bFree)
				{
					// Applies some amount of velocity from last frame
					Vector3 Velocity  = vertices[i,j].currentPosition - vertices[i,j].lastPosition;
					// Calculate the new position by extrapolating based on our current position, frame velocity, and global forces (gravity)
					Vector3 TempVector = vertices[i,j].currentPosition + (Velocity * vertices[i,j].mass) + (iTimeStepSizeSquared * globalForce);
					// Finally, we now set our last position to our previous position, and our new position to our solved new position
					vertices[i,j].lastPosition = vertices[i,j].currentPosition;
					vertices[i,j].currentPosition = TempVector;	
				}
	
			}
		}

	}

	void SolveConstraints()
	{
		Vector3 TempVector;
		float TempDistance;
		float TempError;

		for (int i = 0; i < solverIterations; i++)
		{


			for (int j = 0; j < constraints.Count; j++)
			{
				TempVector   = constraints[j].v2.currentPosition - constraints[j].v1.currentPosition;
				TempDistance = TempVector.magnitude;
				// Relative error, (length - rest) / length; a zero length gives no correction.
				TempError    = TempDistance > 0f ? (TempDistance - constraints[j].lengh) / TempDistance : 0f;

	

				// Both free: each end takes half the correction, e.g. rest 1 and length 2 give
				// error 0.5, each moves 0.25 of the vector and the gap becomes 1. One pinned: the
				// free end takes all of it. Both pinned: skipped.
				if (constraints[j].v1.bFree && constraints[j].v2.bFree)
				{
					constraints[j].v1.currentPosition += (TempError *0.5f)* TempVector;
					constraints[j].v2.currentPosition -= (TempError *0.5f) * TempVector;
				}
				else if (constraints[j].v1.bFree)
				{
					constraints[j].v1.currentPosition += TempError * TempVector;
				}
				else if (constraints[j].v2.bFree)
				{
					constraints[j].v2.currentPosition -= TempError * TempVector;
				}

			}
		}

	}

	void UpdateVertexPosition()
	{
		//Move Vertices to mesh
		
		Vector3 positionOffset = myTrans.position - new Vector3(0,0,0.25f);//0.25f is offset to keep (shader) Z component in front.

		// Only the transform position is subtracted, so this object's rotation and scale are not
		// undone; vertex index i is y*resolutionX + x.
		for (int i = 0, y = 0; y < resolutionY; y++)
		{
			for (int x = 0; x < resolutionX; x++, i++)
			{
				meshVertices[i]= vertices[y, x].currentPosition - positionOffset;
			}
		}
		
		meshFilter.sharedMesh.Clear(false);
		meshFilter.sharedMesh.vertices  = meshVertices;
		meshFilter.sharedMesh.uv        = texcoords;
		meshFilter.sharedMesh.triangles = triangles;
		meshFilter.sharedMesh.colors    = colors;
	}

	void TeleportVertices(Vector3 pos)
	{
		// Every vertex lands on one point with zero velocity; the next normal frame re-pins column
		// 0 and the rest falls from there.
		for (int i = 0; i < resolutionY; i++)
		{
			for (int j = 0; j < resolutionX; j++)
			{
				vertices[i, j].currentPosition =
				vertices[i, j].lastPosition = pos;
			}
		}
	}


	void PreBuildMesh()
	{
		
		Vector3 transPosition = myTrans.position;
		
		for (int i = 0, t = 0, y = 0; y < resolutionY ; y++)
		{
			for (int x = 0; x < resolutionX; x++, i++)
			{
				
				//UV
				texcoords[i] = new Vector2(x * resolutionXinv,  (y) * (-resolutionYinv));
				// The last row and column only get UVs; every other vertex starts a quad. V runs
				// from 0 to -1 down the rows.
				if (x >= resolutionX - 1 || y >= resolutionY - 1) continue;


				//TRIANGLE
				int incX = x + 1;
				int incYmulres = (y + 1) * resolutionX ;
				int ymulres = y * resolutionX;
				
				// Two triangles per quad from top-left index x + y*resolutionX; with resolutionX
				// 10 the first quad is 0,10,1 and 10,11,1.
				triangles[t++] = x + ymulres;
				triangles[t++] = x + incYmulres;
				triangles[t++] = incX + ymulres;
				
				triangles[t++] = x + incYmulres;
				triangles[t++] = incX + incYmulres;
				triangles[t++] = incX + ymulres;


			}
		}
	}
}

//---------STRUCTURES--------------
public class Vertex
{
	public Vector3 lastPosition;
	public Vector3 currentPosition;

	public float   mass;
	public bool    bFree = true;

	public Vertex(Vector3 position,float mass)
	{
		lastPosition    = position;
		currentPosition = position;
		this.mass       = mass;
	}
}

public class Constraint
{

	public Vertex v1;
	public Vertex v2;
	public float  lengh;

	public Constraint(Vertex v1, Vertex v2)
	{
		this.v1   = v1;
		this.v2   = v2;
		lengh     = (Vector3.Distance(v1.currentPosition,v2.currentPosition));
	}
}

}
