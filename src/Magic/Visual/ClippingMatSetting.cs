/*
 * Once at Start, gives the sprite the global clipping material and writes the clipping transform's
 * world height into its _yClip property. Errors are logged with the object name rather than
 * thrown.
 */
using Magic.Helpers;
using System;
using UnityEngine;

namespace Magic.Visual
{
    public class ClippingMatSetting : MonoBehaviour {

        public Transform clipping;
        void Start() {
            var spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer)
            {
                if (GlobalEditorParam.instance.clippingMaterial && clipping)
                {
                    try
                    {
                        spriteRenderer.sharedMaterial = GlobalEditorParam.instance.clippingMaterial;
                        
                        // Reading material makes a per-renderer copy of the shared material, so
                        // _yClip is set for this sprite only.
                        if (spriteRenderer.material && spriteRenderer.material.HasProperty("_yClip"))
                        {
                            // The height is read once, so later movement of clipping is not
                            // followed.
                            spriteRenderer.material.SetFloat("_yClip", clipping.position.y);
                        }
                    }
                    catch (Exception e)
                    {

                        MagicDebug.DebugLogError("Error in ClippingMatSetting in " + gameObject.name + " clipping : " + clipping + "   " + e.Message + e.StackTrace);
                    }
                }
            }
        }	
    }
}
