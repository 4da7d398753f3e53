/*
 * Supplies a copy of a linked mesh's arrays as the builder's mesh data, with each vertex color
 * multiplied by the tint color.
 */
using System;
using UnityEngine;

namespace Magic.Visual
{
    [Serializable]
    public class MeshCreator_FromMeshParameter : MeshCreator
    {
        public Mesh meshLinked;

        public override MeshBuilderV3.MyMesh BuildMesh(MeshBuilderGenericParameters meshBuilderGenericParameters,
            bool isBuild)
        {
            return CopyMesh(meshLinked, meshBuilderGenericParameters.color);
        }

        /// <summary>
        /// Returns null when no mesh is linked, which leaves the builder without a mesh. The
        /// multiplication is per channel: white keeps the colors unchanged, while (1,0,0,1) keeps
        /// only red and alpha.
        /// </summary>
        private MeshBuilderV3.MyMesh CopyMesh(Mesh mesh, Color globalColor)
        {
            if (!mesh) {
                return null;
            }
            Color[] colors = mesh.colors;
            for (int i = 0; i < colors.Length; i++) {
                colors[i] = colors[i] * globalColor;
            }
            MeshBuilderV3.MyMesh myMesh = new MeshBuilderV3.MyMesh {
                vertices = mesh.vertices,
                triangles = mesh.triangles,
                uv = mesh.uv,
                colors = colors,
                normals = mesh.normals
            };
            return myMesh;
        }
    }
}
