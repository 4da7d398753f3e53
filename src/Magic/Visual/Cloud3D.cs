/*
 * Holds settings for a textured cloud and a helper that builds one tilted quad per cloud particle,
 * sized from a scale and rim ratio, rotated and placed at the particle, with per-corner tinted
 * colors and UVs on a random row of a sprite sheet. Initialize caches components and the
 * frame-size inverses that the quad builder reads.
 */
using System;
using UnityEngine;

namespace Magic.Visual{
	[RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]
	[Obsolete("Use Could3D_V2 instead")]
	public class Cloud3D : MonoBehaviour {

		private struct Vertex {
			public Vector3 pos;
			public readonly Vector3 norm;
			public readonly Color col;

			public Vertex( Vector3 pos, Vector3 norm, Color col ) {
				this.pos  = pos;
				this.norm = norm;
				this.col  = col;
			}
		}

		[Header("Particules size")]
		public float minimal = 10.0f;
		public float randomFactor = 5.0f;

		public Mesh meshCloud;

		[Range(0.0f,128.0f)]
		public float zLimit;

		[Range(0.0f,1.0f)]
		public float rimScale = 0.2f; //Ratio (0-1) scale of each meshes according to their size.

		[Range(1,32)]
		public int densityDivision = 2;//Scale of the try of the mesh according to render texture resolution.

		[Header("Material &  Colors")]
		public Material mat3DCloud;
		[ColorUsage(true,true,0,8,0.125f,3)]
		public Color    mainColor = Color.white;
		public Color    randomColorA;
		public Color    randomColorB;
		public float    randomColorIntensity;

		[Header("Sprite Animation")]
		public int    framesX;
		public int    framesY;
		private float framesXinv;
		private float framesYinv;


		private MeshFilter   myMesheFilter;
		private MeshRenderer myMeshRenderer;


		//ANIMATE

		float offsetTextureX;
		float offsetTextureY;
		int   countFrameX;



		public void Awake()
		{
			gameObject.tag  = ("DynamicArt");
		}

		void Start(){}

		void Initialize () 
		{
			
			if (!myMesheFilter)   myMesheFilter   = GetComponent<MeshFilter>();
			if (!myMeshRenderer)  myMeshRenderer  = GetComponent<MeshRenderer>();
			
			framesXinv = 1f / framesX;
			// These give one frame's UV width and height; e.g. 4 frames gives 0.25.
			framesYinv = 1f / framesY;
		}





		public void MakeMesh() //Doesnt work anymore for now.
		{

		}


		//Creates a plane mesh which stands vertically like a cross but symetrical.
		Mesh CreatePlaneMesh(Cloud3D.Vertex vertex,Quaternion orientation,float scale,float rim)
		{


			// The height half-extent is scale times the larger of rim and rimScale; the width
			// moves 75% of the way from that toward scale. E.g. scale 10, rim 0.1, rimScale 0.2:
			// threshold 2, width half-extent 2 + 0.75*8 = 8.
			float threshold = scale * Mathf.Max(rim, rimScale);
			float scaleThresholded = Mathf.Lerp(threshold, scale, 0.75f);
			Mesh nMesh = new Mesh();
			// The top corners sit threshold*0.5 back along local Z, tilting the quad, before
			// orientation and the particle position are applied.
			Vector3[] meshVertices= new Vector3[]
			{
				orientation * new Vector3( scaleThresholded, -threshold, 0f) + vertex.pos,
				orientation * new Vector3( scaleThresholded,  threshold,-threshold*0.5f) + vertex.pos,

				orientation * new Vector3(-scaleThresholded, -threshold, 0f) + vertex.pos,
				orientation * new Vector3(-scaleThresholded,  threshold,-threshold*0.5f) + vertex.pos,


			};

			// Each corner draws its own random mix of randomColorA and randomColorB, blends it
			// into the particle color by randomColorIntensity, then multiplies by mainColor.
			Color[] meshColors = new Color[]
			{
				Color.Lerp(vertex.col, Color.Lerp(randomColorA,randomColorB, UnityEngine.Random.value),randomColorIntensity) * mainColor,
				Color.Lerp(vertex.col, Color.Lerp(randomColorA,randomColorB,UnityEngine.Random.value),randomColorIntensity) * mainColor,

				Color.Lerp(vertex.col, Color.Lerp(randomColorA,randomColorB, UnityEngine.Random.value),randomColorIntensity) * mainColor,
				Color.Lerp(vertex.col, Color.Lerp(randomColorA,randomColorB,UnityEngine.Random.value),randomColorIntensity) * mainColor
			};


			Vector2 uvAdd        = new Vector2(framesXinv, framesYinv);
			// Picks a whole row: e.g. framesY 4 and a random 0.6 floor to 2, so V spans 0.5 to
			// 0.75; U always covers the first column, 0 to framesXinv.
			float nOffSet = (int)(UnityEngine.Random.value * framesY) / (float)framesY;

			Vector2[] meshUv   = new Vector2[]
			{
				new Vector2 (uvAdd.x, uvAdd.y + nOffSet),
				new Vector2 (uvAdd.x, nOffSet),
				new Vector2 (0.0f   , uvAdd.y + nOffSet),
				new Vector2 (0.0f   , nOffSet),
			};

			// The corners are bottom-right, top-right, bottom-left and top-left, so the two
			// triangles share the edge from 1 to 2.
			int[] triangles = new int[]
			{
				0, 1, 2,
				2, 1, 3
			};

			
			
			nMesh.vertices  = meshVertices;
			nMesh.colors    = meshColors;
			nMesh.uv        = meshUv;
			nMesh.triangles = triangles;
			
			return nMesh;
		}

		public void OnValidate()
		{
		}

	}
}
