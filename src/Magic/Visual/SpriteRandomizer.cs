/*
 * Each time the component is enabled, it picks one entry of sprites at random. The pick goes to
 * the SpriteRenderer if there is one, otherwise to the MeshBuilder parameters matching its build
 * type. Awake caches both components. InitRandomizer can supply a caller's System.Random; it must
 * run before OnEnable to be used, otherwise a new Random is made on the first enable.
 */
using System;
using UnityEngine;


namespace Magic.Visual
{
    /// <summary>
    /// Component who switch sprite.
    /// </summary>
    public class SpriteRandomizer : MonoBehaviour
    {
        public Sprite[] sprites;
        private SpriteRenderer spriteRenderer;
        private MeshBuilder meshBuilder;

        private System.Random randomizer;

        private void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            meshBuilder = GetComponent<MeshBuilder>();
        }


        private void OnEnable()
        {
            // An empty array leaves the current sprite untouched.
            if (sprites.Length <= 0) return;

            if (randomizer == null)
            {
                randomizer = new System.Random();
            }

            if (spriteRenderer)
            {
                // Next's upper bound is exclusive, so any index from 0 to Length-1 can come out.
                spriteRenderer.sprite = sprites[randomizer.Next(0, sprites.Length)];
            }
            else if (meshBuilder != null)
            {
                if (meshBuilder.MeshBuildType == MeshBuilder_Type.proceduralGrid)
                {
                    meshBuilder.proceduralGridParameters.sprite = sprites[randomizer.Next(0, sprites.Length)];
                }
                else
                {
                    // Build types other than proceduralGrid and sprite receive no sprite.
                    if (meshBuilder.MeshBuildType == MeshBuilder_Type.sprite)
                    {
                        meshBuilder.spriteParameters.sprite = sprites[randomizer.Next(0, sprites.Length)];
                    }
                }

                return;
            }

        }

        public void InitRandomizer(System.Random randomizer)
        {
            // Sharing one seeded Random across several randomizers makes their picks repeat from
            // run to run.
            this.randomizer = randomizer;
        }
    }
}
