/*
 * Turns the assigned sprite's vertices, triangles and UVs into a mesh, optionally mirrored, with
 * every vertex given the generic colour; with no sprite it returns null.
 */
using Magic.Helpers;
using UnityEngine;

namespace Magic.Visual
{
	[System.Serializable]
	public class MeshCreator_Sprite : MeshCreator, ISprite
	{
		public Sprite sprite;
		public bool flipX;
		public bool flipY;

		public Sprite Sprite { get { return sprite; } set { sprite = value; } }


		public override MeshBuilderV3.MyMesh BuildMesh(MeshBuilderGenericParameters meshBuilderGenericParameters, bool isBuild)
		{
			if (sprite == null)
				return null;

            Sprite s = sprite;

			Vector3[] sv3 = s.vertices.toVector3Array();
			for (int k = 0; k < sv3.Length; k++)
			{
				// Each flip negates one coordinate of every vertex, mirroring about the local
				// origin.
				if (flipX)
					sv3[k].x *= -1.0f;
				if (flipY)
					sv3[k].y *= -1.0f;
			}

			Color[] c = new Color[s.vertices.Length];
			for (int k = 0; k < s.vertices.Length; k++)
			{
				c[k] = meshBuilderGenericParameters.color; ;
			}

			MeshBuilderV3.MyMesh mesh = new MeshBuilderV3.MyMesh()
			{
				vertices = sv3, triangles = s.triangles.ToInt(), colors = c, uv = s.uv
			};
			s = null;
			return mesh;
		}

	}

	
}
