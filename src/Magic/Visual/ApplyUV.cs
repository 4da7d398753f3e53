/*
 * Generates UVs that stretch the mesh's x/y bounding box over the sprite's rectangle inside its
 * texture, and writes them to the ref mesh. Vertex z is ignored; only the x and y extents set the
 * mapping.
 */
using Magic.Helpers;
using UnityEngine;

namespace Magic.Visual
{
    [ExecuteInEditMode]
    public class ApplyUV : MonoBehaviour, IMeshModifer
    {
        public Sprite sprite;

        public int priority { get { return 50; } }

        public void ApplyModification(ref MeshBuilderV3.MyMesh mesh)
        {
            // Without a sprite it warns and leaves the mesh's UVs untouched.
            if (sprite == null)
            {
                MagicDebug.DebugLogWarning(name + " add a sprite reference to the ApplyUV component");
                return;
            }

            Vector2 myTextureInverse = new Vector2(1 / (float)sprite.texture.width, 1 / (float)sprite.texture.height);

            // Example: a 512x256 texture with the sprite rect at (128,0), sized 128x128, gives
            // offsetUV (0.25,0) and scaleUV (0.25,0.5).
            Vector2 offsetUV = new Vector2(sprite.rect.position.x * myTextureInverse.x, sprite.rect.position.y * myTextureInverse.y);
            Vector2 scaleUV = new Vector2(sprite.rect.width * myTextureInverse.x, sprite.rect.height * myTextureInverse.y);

            Vector3[] vertices = mesh.vertices;

            float minX = float.MaxValue;
            float maxX = float.MinValue;
            float minY = float.MaxValue;
            float maxY = float.MinValue;
            for (int i = 0; i < mesh.vertices.Length; i++)
            {
                Vector3 currentPos = mesh.vertices[i];

                // Min and max are checked separately, so every vertex can update both.
                if (currentPos.x < minX)
                {
                    minX = currentPos.x;
                }
                if (currentPos.x > maxX)
                {
                    maxX = currentPos.x;
                }

                if (currentPos.y < minY)
                {
                    minY = currentPos.y;
                }
                if (currentPos.y > maxY)
                {
                    maxY = currentPos.y;
                }
            }

            // Needs at least two distinct x values and two distinct y values; otherwise a
            // difference is zero and its reciprocal is not finite.
            Vector2 invScale = new Vector2(1 / (maxX - minX), 1 / (maxY - minY));
            Vector2 offset = new Vector2(minX, minY);

            Vector2[] uv = new Vector2[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                    // Continuing the example, a vertex at minX gets u 0.25 and one at maxX gets u
                    // 0.5, so the mesh spans exactly the sprite's columns.
                    uv[i] = new Vector2(
                    (vertices[i].x - offset.x) * invScale.x * scaleUV.x + offsetUV.x,
                    (vertices[i].y - offset.y) * invScale.y * scaleUV.y + offsetUV.y
                    ); 
            }

            mesh.uv = uv;

        }

        public bool HasModifications()
        {
            return false;
        }
    }
}
