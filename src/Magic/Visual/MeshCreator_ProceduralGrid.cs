/*
 * Generates a flat grid of resolutionX by resolutionY vertices, sized and UV-mapped to the
 * sprite's region of its texture. With no sprite it is a 100 by 100 unit plane mapped to UVs 0–1.
 * Vertex positions are shifted so the sprite pivot lands on the origin, or the center point when
 * there is no sprite. flipX and flipY mirror the UVs and the crop offset, and tiling and offset
 * adjust the UVs. Every vertex gets the tint color.
 */
using System;
using UnityEngine;

namespace Magic.Visual
{
    [Serializable]
    public class MeshCreator_ProceduralGrid : MeshCreator, ISprite
    {
        public Sprite sprite;

        public int resolutionX = 4;
        public int resolutionY = 4;

        public bool flipX;
        public bool flipY;

        public Vector2 tiling = Vector2.one;
        public Vector2 offset = Vector2.zero;
        public Vector2 center = new Vector2(0.5f, 0.5f);

        public Sprite Sprite {
            get => sprite;
            set => sprite = value;
        }

        public override MeshBuilderV3.MyMesh BuildMesh(MeshBuilderGenericParameters meshBuilderGenericParameters,
            bool isBuild)
        {
            return CreatePlane(meshBuilderGenericParameters);
        }

        private MeshBuilderV3.MyMesh CreatePlane(MeshBuilderGenericParameters meshBuilderGenericParameters)
        {
            // Texel size converts pixels into 0–1 texture space; without a sprite it is 1, so the
            // UV area is the whole texture.
            Vector2 spriteTexelSize = sprite
                                    ? new Vector2(1f / sprite.texture.width, 1f / sprite.texture.height)
                                    : Vector2.one;
            Rect currentRect;
            currentRect = new Rect();
            if (sprite) {
                currentRect = sprite.textureRect;
            }
            // Start and size of the sprite's packed rectangle in UV space; e.g. a 64-pixel-wide
            // rect at x 128 in a 512-wide texture gives start 0.25 and size 0.125.
            Vector2 spriteOffsetRaw =
                    sprite ? new Vector2(currentRect.position.x * spriteTexelSize.x, currentRect.position.y * spriteTexelSize.y) : Vector2.zero;
            Vector2 spriteSize = sprite ? new Vector2(currentRect.width * spriteTexelSize.x, currentRect.height * spriteTexelSize.y) : Vector2.one;

            // Without a sprite unitRatio is 100, so the plane below becomes 100 by 100 units.
            float unitRatio = sprite ? 1f / sprite.pixelsPerUnit : 100f;

            // Plane size in world units equals sprite rect pixels divided by pixelsPerUnit; for
            // example, 256 pixels at 100 pixels per unit gives 2.56 units.
            Vector3 planeSize = sprite
                                    ? new Vector3(sprite.rect.width * unitRatio, sprite.rect.height * unitRatio, 10f)
                                    : new Vector3(unitRatio / spriteTexelSize.x, unitRatio / spriteTexelSize.y, 10f);
            // Spacing between grid lines; e.g. 2.56 units over 4 columns gives 2.56 / 3 ≈ 0.853
            // per step.
            Vector2 totalCut = new Vector2(planeSize.x / (resolutionX - 1), planeSize.y / (resolutionY - 1));
            Vector2 cropRatioPlane = Vector2.one;
            // textureRect is smaller than rect when borders are cropped; the ratio shrinks the
            // spacing so the grid covers only the kept area, e.g. 60 of 100 pixels gives 0.6.
            if (sprite) {
                cropRatioPlane.x = sprite.textureRect.width / sprite.rect.width;
                cropRatioPlane.y = sprite.textureRect.height / sprite.rect.height;
                totalCut = new Vector2(totalCut.x * cropRatioPlane.x, totalCut.y * cropRatioPlane.y);
            }


            // UV step per grid index, e.g. 1/3 for a resolution of 4.
            Vector2 offsetGrid = new Vector2(1f / (resolutionX - 1), 1f / (resolutionY - 1));



            int totalLength = resolutionX * resolutionY;

            // Pixel distance from the rect's corner to the cropped area, mirrored about the rect
            // center when flipped. Example: rect x 0, width 100 and textureRect x 10, width 60
            // give 10 unflipped, and flipped 10 − 2·(40 − 50) = 30, the opposite margin.
            Vector2 cropOffset = Vector2.zero;
            if (sprite) {
                if (flipX) {
                    cropOffset.x = sprite.textureRect.x - sprite.rect.x -
                                   (sprite.textureRect.x + sprite.textureRect.width * 0.5f -
                                    (sprite.rect.x + sprite.rect.width * 0.5f)) * 2f;
                }
                else {
                    cropOffset.x = sprite.textureRect.x - sprite.rect.x;
                }
                if (flipY) {
                    cropOffset.y = sprite.textureRect.y - sprite.rect.y -
                                   (sprite.textureRect.y + sprite.textureRect.height * 0.5f -
                                    (sprite.rect.y + sprite.rect.height * 0.5f)) * 2f;
                }
                else {
                    cropOffset.y = sprite.textureRect.y - sprite.rect.y;
                }
            }

            Vector3 offsetCenterPivot = Vector3.zero;
            // With a sprite this reduces to (pivot − cropOffset) / pixelsPerUnit, e.g. pivot 50
            // and crop 10 at 100 ppu give 0.4. Without a sprite it is the center fraction of the
            // plane, 50 units for center 0.5.
            offsetCenterPivot = sprite
                                    ? new Vector3(planeSize.x * ((sprite.pivot.x - cropOffset.x) * cropRatioPlane.x) / currentRect.width,
                                                  planeSize.y * ((sprite.pivot.y - cropOffset.y) * cropRatioPlane.y) / currentRect.height, 0)
                                    : new Vector3(planeSize.x * center.x, planeSize.y * center.y, 0);

            Vector3[] vertices = new Vector3[totalLength];
            Vector2[] uvs = new Vector2[totalLength];
            Color[] colors = new Color[totalLength];

            // Sized for six indices per vertex; the loops below fill
            // (resolutionX−1)·(resolutionY−1)·6 entries and leave the rest zero.
            int[] triangles = new int[totalLength * 6];

            for (int i = 0; i < resolutionX; i++) {
                Color vertexColor = meshBuilderGenericParameters.color;
                for (int j = 0; j < resolutionY; j++) {
                    // Positions start at zero and step by totalCut, then shift by the pivot
                    // offset.
                    Vector3 pos = new Vector3(i * totalCut.x, j * totalCut.y, 0) -
                                  offsetCenterPivot;
                    // A flip reverses the index, so column i reads the UV of column
                    // resolutionX−1−i. UV = index · sprite UV size · tiling / (resolution−1) +
                    // sprite start + offset.
                    Vector2 uv =
                            new Vector2(((flipX ? i * -1 + resolutionX - 1 : i) * spriteSize.x) * tiling.x *
                                        offsetGrid.x + spriteOffsetRaw.x + offset.x,
                                        ((flipY ? j * -1 + resolutionY - 1 : j) * spriteSize.y) * tiling.y *
                                        offsetGrid.y + spriteOffsetRaw.y + offset.y);
                    // Row-major index with x varying fastest; on a 4×4 grid, i 2 and j 1 give 6.
                    int currentPos = i + j * resolutionX;
                    uvs[currentPos] = uv;
                    vertices[currentPos] = pos;
                    colors[currentPos] = vertexColor;
                }
            }
            int currentTri = 0;
            // Each cell becomes two triangles sharing the diagonal from (i, j+1) to (i+1, j); e.g.
            // cell 0,0 on a 4-wide grid gives 0,4,1 and 4,5,1.
            for (int i = 0; i < resolutionX - 1; i++) {
                for (int j = 0; j < resolutionY - 1; j++) {
                    //first half
                    triangles[currentTri++] = i + j * resolutionX;
                    triangles[currentTri++] = i + (j + 1) * resolutionX;
                    triangles[currentTri++] = i + 1 + j * resolutionX;
                    //other half
                    triangles[currentTri++] = i + (j + 1) * resolutionX;
                    triangles[currentTri++] = i + 1 + (j + 1) * resolutionX;
                    triangles[currentTri++] = i + 1 + j * resolutionX;
                }
            }

            // No normals are set, so the builder leaves them out of the Mesh.
            MeshBuilderV3.MyMesh myMesh = new MeshBuilderV3.MyMesh {
                                  vertices = vertices,
                                  uv = uvs,
                                  triangles = triangles,
                                  colors = colors
                          };

            return myMesh;
        }
    }
}
