/*
 * Edit-mode component that stores an orientation, a frieze material and populated objects.
 */
using UnityEngine;

namespace Magic.Visual
{
    [ExecuteInEditMode]
    public class FriezeSubPrefab : MonoBehaviour
    {
        public Frieze.LevelArtPointType orientation;
        public Material friezeMaterial;
        public PopulatedObject[] populatedObjects;
    }
}
