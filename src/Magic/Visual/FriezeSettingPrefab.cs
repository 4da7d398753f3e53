/*
 * Holds frieze placement data with no methods: hidden start and end transforms, a visual, a
 * sprite, a point type, an optional base name, a width ratio and a margin adjustment, plus private
 * constant offsets.
 */
using UnityEngine;

namespace Magic.Visual
{
    [ExecuteInEditMode]
    public class FriezeSettingPrefab : MonoBehaviour
    {
        [HideInInspector]
        public Transform start;

        [HideInInspector]
        public Transform end;

        public GameObject mainVisual;

        public Sprite sprite;


        public BGCurveToBoxCollider.LevelArtPointType friezeModel;

        public string baseNameOptional;

        public float widthRatio = 1;

        public float marginAdjust;

        private const float margin = 3.5f;
        private const float cornerMargin = 3.5f;
        private const float cornerOrderingAdjust = 0.05f;

        private const float positionZ = 1;
        private const float positionY = -0.3f;

        private const float orderingZ = -2;
    }


}
