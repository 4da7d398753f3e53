using UnityEngine;

namespace Magic.Visual
{
    /// <summary>
    /// Keeps the camera's picture at targetAspect on any screen: black bars top and bottom on a
    /// narrower screen, left and right on a wider one.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class CameraRatioChange : MonoBehaviour
    {
        public float targetAspect = 16f / 9f;

        private Camera cam;
        private int lastWidth;
        private int lastHeight;

        void Awake()
        {
            cam = GetComponent<Camera>();
        }

        void OnEnable()
        {
            lastWidth = 0;
            lastHeight = 0;
        }

        void OnDisable()
        {
            if (cam)
            {
                cam.rect = new Rect(0f, 0f, 1f, 1f);
            }
        }

        void Update()
        {
            if (!cam || Screen.height <= 0 || (Screen.width == lastWidth && Screen.height == lastHeight))
            {
                return;
            }
            lastWidth = Screen.width;
            lastHeight = Screen.height;
            float ratio = ((float)Screen.width / Screen.height) / targetAspect;
            if (ratio < 1f)
            {
                cam.rect = new Rect(0f, (1f - ratio) * 0.5f, 1f, ratio);
            }
            else
            {
                float width = 1f / ratio;
                cam.rect = new Rect((1f - width) * 0.5f, 0f, width, 1f);
            }
        }
    }
}
