/*
 * Build settings given to a MeshCreator: a material, a shader and an HDR tint color.
 */
using System;
using UnityEngine;

namespace Magic.Visual
{
    [Serializable]
    public class MeshBuilderGenericParameters
    {
        public Material material;
        public Shader shader;

        [ColorUsage(true, true, 0f, 1000f, 0f, 1000f)]
        public Color color = Color.white;
    }
}
