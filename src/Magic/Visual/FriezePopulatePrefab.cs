/*
 * Holds frieze population data with no methods: a point type, a material, populated objects, a
 * cached editor object with its name constant, and a 1 by 0.2 scale.
 */
using UnityEngine;

namespace Magic.Visual
{
    [ExecuteInEditMode]
    public class FriezePopulatePrefab : MonoBehaviour
    {
        public BGCurveToBoxCollider.LevelArtPointType orientation;

        public Material friezeMaterial;

        public PopulatedObject[] populatedObjects;

        private GameObject editorFreize;
        private const string editorFreizeName = "editorFreize";

        private Vector2 friezeScale = new Vector2(1, 0.2f);
    }
}
