/*
 * Animates a grid spritesheet on a per-object copy of the renderer's material, so other users of
 * the shared material stay unchanged. Texture scale shows one cell; each Update moves the X offset
 * one cell and wraps, and each wrap steps the Y offset down one row.
 */
using UnityEngine;

public class AnimateSpritesheet : MonoBehaviour {
    public int xRow = 0;
    public int yRow = 0;
    float xRowInv;
    float yRowInv;
 
    Material mat;    
    float offsetTextureX;
    float offsetTextureY;
 
    void Start() {
        var renderer = GetComponent<Renderer>();
        mat = Instantiate(renderer.material);
        mat.SetTextureScale("_MainTex", new Vector2(1 / (float)xRow, 1 / (float)yRow));
        renderer.material = mat;
        xRowInv = 1 / (float)xRow;
        yRowInv = 1 / (float)yRow;
        offsetTextureY = 1;
    }

 
    void Update() {
        UpdateFrame();
        mat.SetTextureOffset("_MainTex", new Vector2(offsetTextureX, offsetTextureY));
    }
    private void UpdateFrame() {
        // With xRow = 4 the X offset runs 0.25, 0.5, 0.75, 0; only the step that lands on 0 falls
        // through to move Y.
        offsetTextureX = (offsetTextureX + xRowInv) % 1;
        if (offsetTextureX > 0) {
            return;
        }
        offsetTextureY = (offsetTextureY -yRowInv) % 1;
    }
}
