using UnityEngine;

namespace Magic.Visual
{
    /// <summary>
    /// The camera's lens gradient: a top and a bottom colour plane and a hotspot, children of the
    /// camera whose colours ArtSettingManager sets.
    /// </summary>
    public class LensFilter : MonoBehaviour
    {
        public Renderer top;
        public Renderer bottom;
        public Renderer hotspot;

        public Color topColor = Color.clear;
        public Color bottomColor = Color.clear;
        public Color hotspotColor = Color.clear;

        private Vector3 hotspotLocalPosition;
        private bool hotspotPositionKept;

        void Awake()
        {
            KeepHotspotPosition();
        }

        private void KeepHotspotPosition()
        {
            if (hotspot && !hotspotPositionKept)
            {
                hotspotLocalPosition = hotspot.transform.localPosition;
                hotspotPositionKept = true;
            }
        }

        /// <summary>
        /// Puts the hotspot back where it sits in front of the camera, whatever moved it.
        /// </summary>
        public void LockHotSpotPosition()
        {
            KeepHotspotPosition();
            if (hotspot)
            {
                hotspot.transform.localPosition = hotspotLocalPosition;
            }
        }

        /// <summary>
        /// Gives each plane its colour.
        /// </summary>
        public void UpdateLens()
        {
            SetColor(top, topColor);
            SetColor(bottom, bottomColor);
            SetColor(hotspot, hotspotColor);
        }

        private static void SetColor(Renderer rend, Color color)
        {
            if (rend && rend.material)
            {
                rend.material.color = color;
            }
        }
    }
}
