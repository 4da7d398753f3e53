/*
 * Splits the scene into depth bands, each drawn by its own camera, so the background and
 * foreground bands render into reduced-size temporary textures with a BlurPostProcess enabled on
 * each, while the playground band renders at its camera's own size. OnEnable picks which band
 * cameras are active for the quality and sets their culling masks and draw order. Each LateUpdate
 * sets the active cameras' clip planes from the ArtSettingScene distances, then calls Initialize
 * to reallocate the textures whenever the scaled resolution changes or a needed texture is
 * missing. OnRenderImage hands the frame to the background post-process, and OnDisable releases
 * the textures.
 */
using UnityEngine;


namespace Magic.Visual
{
    [ExecuteInEditMode]
    public class                                DepthOfField : SingletonMagic<DepthOfField>
    {
        [Header("Debug")]
        public float                            margin;
        public enum eDoFSetting
        {
            full = 0,
            medium = 1,
            low = 2,
        }
        public eDoFSetting                      quality;

        [Header("Main")]
        public Camera                           backgroundCamera;
        public Camera                           nearBackgroundCamera;
        public Camera                           playgroundCamera;
        public Camera                           foregroundCamera;
        public Camera                           nearForegroundCamera;

        public Shader                           Rendering_Blend_Shader;

        public LayerMask                        visibleLayer;

        [HideInInspector] public BlurPostProcess postprocessBackground;
        [HideInInspector] public BlurPostProcess postprocessNearBackground;
        [HideInInspector] public BlurPostProcess postprocessForeground;
        [HideInInspector] public BlurPostProcess postprocessNearForeground;
        Vector2                                 res;
        const int                               divisionHD = 2;
        const int                               division4K = 4;
        /// <summary>
        /// Added to the blur centre's z to give the background camera's far clip plane.
        /// </summary>
        const float                             farBackground = 5000;
        [HideInInspector] public bool           is4k;

        float                                   zCenterBlur;
        /// <summary>
        /// zMargin and zMarginForeground make neighbouring clip ranges overlap so no depth slice
        /// falls between two cameras.
        /// </summary>
        public const float                      zMargin = 1f;
        public const float                      zMarginForeground = 2f;

        bool                                    enableSyncFieldView = true;
        Vector2                                 UpdateResolution()
        {
            // Scales the playground camera's pixel size by globalBlur; for example 1920x1080 with
            // globalBlur 0.5 gives 960x540.
            return new Vector2(playgroundCamera.pixelWidth, playgroundCamera.pixelHeight) * ArtSettingManager.ArtsettingScene.globalBlur;
        }

        ////////////////////////////////////////////////////:
        // LOGIC
        void                                    OnEnable()
        {
            // Full and medium both map to medium and anything else to low, so after this line
            // quality is never full and the full-only cameras below are switched off.
            quality = quality == eDoFSetting.full || quality == eDoFSetting.medium ? eDoFSetting.medium : eDoFSetting.low;

            // Each configured camera takes the next depth, starting at -10, and the playground
            // camera takes the last one, so it draws after the others; with medium quality and all
            // cameras set, background gets -10, foreground -9 and playground -8.
            int                                 layerDepth = -10;

            if (backgroundCamera)
            {
                postprocessBackground = backgroundCamera.GetComponent<BlurPostProcess>();
                if (postprocessBackground)
                {
                    postprocessBackground.enabled = true;
                }
                backgroundCamera.cullingMask = visibleLayer;
                backgroundCamera.depth = layerDepth++;
            }

            if (nearBackgroundCamera)
            {
                // Deactivating the camera's object keeps a band unused at this quality from
                // rendering.
                nearBackgroundCamera.gameObject.SetActive(quality == eDoFSetting.full);
                if (quality == eDoFSetting.full)
                {
                    postprocessNearBackground = nearBackgroundCamera.GetComponent<BlurPostProcess>();
                    if (postprocessNearBackground)
                    {
                        postprocessNearBackground.enabled = true;
                    }
                    nearBackgroundCamera.cullingMask = visibleLayer;
                    nearBackgroundCamera.depth = layerDepth++;
                }
            }

            if (foregroundCamera)
            {
                foregroundCamera.gameObject.SetActive(quality != eDoFSetting.low);
                if (quality != eDoFSetting.low)
                {
                    postprocessForeground = foregroundCamera.GetComponent<BlurPostProcess>();
                    if (postprocessForeground)
                    {
                        postprocessForeground.enabled = true;
                    }
                    foregroundCamera.cullingMask = visibleLayer;
                    foregroundCamera.depth = layerDepth++;
                }
            }

            if (nearForegroundCamera)
            {
                nearForegroundCamera.gameObject.SetActive(quality == eDoFSetting.full);
                if (quality == eDoFSetting.full)
                {
                    postprocessNearForeground = nearForegroundCamera.GetComponent<BlurPostProcess>();
                    if (postprocessNearForeground)
                    {
                        postprocessNearForeground.enabled = true;
                    }
                    nearForegroundCamera.cullingMask = visibleLayer;
                    nearForegroundCamera.depth = layerDepth++;
                }
            }

            // Unlike the band cameras, playgroundCamera is used without a null check, so it must
            // be assigned.
            playgroundCamera.depth = layerDepth++;
            playgroundCamera.cullingMask = visibleLayer;
        }

        void                                    OnDisable()
        {
            // Returns the temporary textures to Unity's pool while the effect is off.
            ReleaseRenderTexture();
        }

        void                                    ReleaseRenderTexture()
        {
            if (backgroundCamera && backgroundCamera.targetTexture)
            {
                RenderTexture.ReleaseTemporary(backgroundCamera.targetTexture);
                // Clearing targetTexture after releasing stops the camera writing to a texture it
                // no longer owns, and lets IsPipelineComponentOK see it as missing.
                backgroundCamera.targetTexture = null;
            }

            if (nearBackgroundCamera && nearBackgroundCamera.targetTexture)
            {
                RenderTexture.ReleaseTemporary(nearBackgroundCamera.targetTexture);
                nearBackgroundCamera.targetTexture = null;
            }

            if (foregroundCamera && foregroundCamera.targetTexture)
            {
                RenderTexture.ReleaseTemporary(foregroundCamera.targetTexture);
                foregroundCamera.targetTexture = null;
            }

            if (nearForegroundCamera && nearForegroundCamera.targetTexture)
            {
                RenderTexture.ReleaseTemporary(nearForegroundCamera.targetTexture);
                nearForegroundCamera.targetTexture = null;
            }
        }

        public void                             Initialize()
        {
            // Starts from a clean state so repeated calls don't hold on to the previous
            // temporaries; every texture here has no depth buffer and uses
            // ArtSettingManager.RTFormat.
            ReleaseRenderTexture();

            if (quality == eDoFSetting.full)
            {
                nearBackgroundCamera.targetTexture = RenderTexture.GetTemporary((int)res.x, (int)res.y, 0, ArtSettingManager.RTFormat);
            }
            // is4k is set by IsPipelineComponentOK when the scaled width exceeds 2000; at 3840
            // wide the background texture is 3840/4 = 960 wide, and in HD at 1920 it is 1920/2 =
            // 960, so both land at a similar size.
            if (is4k)
            {
                backgroundCamera.targetTexture = RenderTexture.GetTemporary((int)res.x / division4K, (int)res.y / division4K, 0, ArtSettingManager.RTFormat);
                if (quality == eDoFSetting.medium)
                {
                    foregroundCamera.targetTexture = RenderTexture.GetTemporary((int)res.x / division4K, (int)res.y / division4K, 0, ArtSettingManager.RTFormat);
                }
                if (quality == eDoFSetting.full)
                {
                    // The near foreground band is halved once more, for example 3840/4/2 = 480
                    // wide.
                    nearForegroundCamera.targetTexture = RenderTexture.GetTemporary(((int)res.x / division4K) / divisionHD, ((int)res.y / division4K) / divisionHD, 0, ArtSettingManager.RTFormat);
                }
            }
            else
            {
                backgroundCamera.targetTexture = RenderTexture.GetTemporary((int)res.x / divisionHD, (int)res.y / divisionHD, 0, ArtSettingManager.RTFormat);
                backgroundCamera.targetTexture.name = "backgroundCamera.targetTexture";
                // Create allocates the GPU texture now rather than on first use.
                backgroundCamera.targetTexture.Create();

                if (quality == eDoFSetting.medium)
                {
                    foregroundCamera.targetTexture = RenderTexture.GetTemporary((int)res.x / divisionHD, (int)res.y / divisionHD, 0, ArtSettingManager.RTFormat);
                    foregroundCamera.targetTexture.name = "foregroundCamera.targetTexture";
                    foregroundCamera.targetTexture.Create();
                }
                if (quality == eDoFSetting.full)
                {
                    nearForegroundCamera.targetTexture = RenderTexture.GetTemporary(((int)res.x / divisionHD) / divisionHD, ((int)res.y / divisionHD) / divisionHD, 0, ArtSettingManager.RTFormat);
                    nearForegroundCamera.targetTexture.name = "nearForegroundCamera.targetTexture";
                    nearForegroundCamera.targetTexture.Create();
                }
            }
        }

        void                                    OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            if (postprocessBackground)
            {
                // Runs the background post-process on this camera's image, passing the scene's
                // globalBlur along.
                postprocessBackground.ApplyPostProcess(src, dest, ArtSettingManager.ArtsettingScene.globalBlur);
            }
        }

        bool                                    IsPipelineComponentOK()
        {
            // Returns false to request Initialize; a size change also stores the new resolution
            // and 4K flag so Initialize allocates at that size.
            var                                 newRes = UpdateResolution();

            // This check returns before res is updated, so a missing near background texture alone
            // triggers reallocation at the stored size.
            if (quality == eDoFSetting.full && nearBackgroundCamera.targetTexture == null)
            {
                return false;
            }
            if (newRes.x != res.x || newRes.y != res.y || backgroundCamera.targetTexture == null)
            {
                res = newRes;
                // Widths above 2000 pixels switch to the quarter-size 4K textures.
                is4k = res.x > 2000;
                return false;
            }
            return true;
        }

        void                                    LateUpdate()
        {
            UpdateResolution();
            if (enableSyncFieldView)
            {
                backgroundCamera.fieldOfView = playgroundCamera.fieldOfView;
                // The blur centre follows this object's z, and the clip planes below are measured
                // from it.
                zCenterBlur = transform.position.z;
            }

            var                                 artSettingScene = ArtSettingManager.ArtsettingScene;

            // Worked medium example with zCenterBlur -10, backgroundDistance 10 and
            // foregroundDistance -5: background clips 10+10-1 = 19 to 5000-10 = 4990, playground 3
            // to 21, foreground 1 to 5, so each neighbouring pair overlaps by 2.
            switch (quality)
            {
                case eDoFSetting.full:
                    // + Background far ==================================================================
                    backgroundCamera.nearClipPlane = artSettingScene.backgroundDistance - zCenterBlur - zMargin;
                    backgroundCamera.farClipPlane = farBackground + zCenterBlur;
                    // + Background near =================================================================
                    nearBackgroundCamera.nearClipPlane = artSettingScene.nearBackgroundDistance - zCenterBlur - zMargin;
                    // Each band's far plane sits a margin beyond the next farther band's near
                    // plane, chaining the five ranges from 1 out to the far background.
                    nearBackgroundCamera.farClipPlane = backgroundCamera.nearClipPlane + zMargin;
                    // + Playground ======================================================================
                    playgroundCamera.nearClipPlane = artSettingScene.foregroundDistance - zCenterBlur - zMarginForeground;
                    playgroundCamera.farClipPlane = nearBackgroundCamera.nearClipPlane + zMarginForeground;
                    // + Foreground far ==================================================================
                    foregroundCamera.nearClipPlane = artSettingScene.nearForegroundDistance - zCenterBlur - zMarginForeground;
                    foregroundCamera.farClipPlane = playgroundCamera.nearClipPlane + zMarginForeground;
                    // + Foreground near =================================================================
                    nearForegroundCamera.nearClipPlane = 1;
                    nearForegroundCamera.farClipPlane = foregroundCamera.nearClipPlane + zMarginForeground;
                    break;
                case eDoFSetting.medium:
                    backgroundCamera.nearClipPlane = artSettingScene.backgroundDistance - zCenterBlur - zMargin;
                    backgroundCamera.farClipPlane = farBackground + zCenterBlur;
                    playgroundCamera.nearClipPlane = artSettingScene.foregroundDistance - zCenterBlur - zMarginForeground;
                    playgroundCamera.farClipPlane = backgroundCamera.nearClipPlane + zMarginForeground;
                    foregroundCamera.nearClipPlane = 1;
                    foregroundCamera.farClipPlane = playgroundCamera.nearClipPlane + zMarginForeground;
                    break;
                case eDoFSetting.low:
                    // With blurAll, the background camera starts at 1.01 and the playground covers
                    // only 1 to 1.01, so almost the whole scene lands in the background band;
                    // otherwise the two meet at the background distance with no overlap.
                    backgroundCamera.nearClipPlane = artSettingScene.blurAll ? 1.01f : artSettingScene.backgroundDistance - zCenterBlur;
                    backgroundCamera.farClipPlane = farBackground + zCenterBlur;
                    playgroundCamera.nearClipPlane = 1;
                    playgroundCamera.farClipPlane = artSettingScene.blurAll ? 1.01f : backgroundCamera.nearClipPlane;
                    break;
                default:
                    break;
            }

            // Checked every frame, so a window resize or a globalBlur change reallocates the
            // textures on the next LateUpdate.
            if (!IsPipelineComponentOK())
            {
                Initialize();
            }
        }
    }
}
