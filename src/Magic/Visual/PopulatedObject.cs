/*
 * Data-only component that holds placement and randomization settings. It has no behavior of its
 * own, so its fields are meant to be read and written elsewhere.
 */
using UnityEngine;
using Magic.Helpers;

namespace Magic.Visual
{
    public class PopulatedObject : MonoBehaviour
    {

        public Vector3 position;
        [HideInInspector]
        public Vector3 scale;
        [HideInInspector]
        public float localAngleZ;

        [HideInInspector]
        public GameObject go;



        public bool straight;
        /// <summary>
        /// The inspector limits the random rotation range to 0–180 degrees.
        /// </summary>
        [Range(0, 180)]
        public float angleRandomizer;
        /// <summary>
        /// The inspector keeps both ends of the scale range between 0 and 10.
        /// </summary>
        [MinMaxRange(0, 10)]
        public MinMaxRange scaleRandomizer;

        public Vector3 spreadBox;
        [HideInInspector]
        public Vector3 spreadNormalized;
        /// <summary>
        /// The inspector keeps both ends of the density range between 1 and 30.
        /// </summary>
        [MinMaxRange(1, 30)]
        public MinMaxRange spreadDensity;

        public bool randomFlipX;

        // COLOR
        public bool
        enableColor;
        [ShowOnCondition("enableColor", false)]
        public Gradient colorRandom;
        /// <summary>
        /// Hidden from the inspector, so these arrays are expected to be filled by code.
        /// </summary>
        [HideInInspector]
        public MeshBuilderV3[] meshbuilders;
        [HideInInspector]
        public SpriteRenderer[] spriteRenderers;
        [Range(0.0f, 1.0f)]
        public float blendFriezeOrientation = 1;

        [Header("Random")]
        [Range(0.0f, 1.0f)]
        public float probability = 1;
    }
}
