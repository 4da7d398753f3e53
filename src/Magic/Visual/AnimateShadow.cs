using UnityEngine;

namespace Magic.Visual
{
    /// <summary>
    /// The moving cloud shadow over the scene, a camera effect driven by ArtSettingManager: the
    /// shadow texture scrolls and wobbles in the shadow material, whose properties are set each
    /// frame from the art settings.
    /// </summary>
    public class AnimateShadow : MonoBehaviour
    {
        public Material shadowMaterial;

        private float speed;
        private float distortion;
        private float intensity;
        private float intensityOffset;
        private Vector2 scrollSpeed;
        private float scale = 1f;
        private Vector2 scroll;
        private float time;
        private bool initialized;

        public bool UseUnscaledTime { get; set; }

        /// <summary>
        /// Starts the animation over: no scroll, no elapsed time.
        /// </summary>
        public void Initialize()
        {
            scroll = Vector2.zero;
            time = 0f;
            initialized = true;
        }

        public void UpdateParametes(float speed, float distortion, float intensity, float intensityOffset, float scrollSpeedX, float scrollSpeedY, float scale)
        {
            this.speed = speed;
            this.distortion = distortion;
            this.intensity = intensity;
            this.intensityOffset = intensityOffset;
            this.scrollSpeed = new Vector2(scrollSpeedX, scrollSpeedY);
            this.scale = scale;
        }

        void Update()
        {
            if (!initialized)
            {
                Initialize();
            }
            float dt = UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            time += dt * speed;
            scroll += scrollSpeed * dt;
            if (!shadowMaterial)
            {
                return;
            }
            shadowMaterial.SetFloat("_ShadowTime", time);
            shadowMaterial.SetFloat("_ShadowDistorsion", distortion);
            shadowMaterial.SetFloat("_ShadowIntensity", intensity);
            shadowMaterial.SetFloat("_ShadowIntensityOffset", intensityOffset);
            shadowMaterial.SetFloat("_ShadowScale", scale);
            shadowMaterial.SetVector("_ShadowScroll", new Vector4(scroll.x, scroll.y, 0f, 0f));
        }
    }
}
