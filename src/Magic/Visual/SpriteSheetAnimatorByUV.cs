/*
 * Plays a sprite sheet by stepping a renderer material's main-texture offset across an xCol by
 * yCol grid of frames. It runs only when UpdateOnVisible calls UpdateVisible. StartVisible takes
 * the renderer's material, clamps the frame duration, and hooks _OnEnableVisible so the texture
 * scale is reset on every enable. UpdateVisible then advances one or more frames each time the
 * current frame's time has run out.
 */
using UnityEngine;

/// <summary>
/// just a sprite sheet animator component
/// affect the UV
/// </summary>

namespace Magic.Visual
{
    public class SpriteSheetAnimatorByUV : UpdateOnVisible
{
    Material mat;
    public bool isUVframe;

    public int xCol;

    public int yCol;

    public float frameDuration;
    float frameDurationInv;

    public bool timeScaleDependent = true;
    int idMainTex;

    float offsetTextureX;

    float offsetTextureY;

    int countFrameX;

    float nextFrameTime;

    void _OnEnableVisible()
    {
        if (mat == null)
            return;
        idMainTex = Shader.PropertyToID("_MainTex");

        // In frame mode, one cell fills the surface. For example, a 4 by 2 sheet gets a scale of
        // (0.25, 0.5).
        mat.SetTextureScale(idMainTex, isUVframe ? new Vector2(1f / xCol, 1f / yCol) : Vector2.one);
    }

    public override void StartVisible()
    {
        var rend = GetComponent<Renderer>();
        if (rend == null)
            return;

        if (!mat)
            mat = rend.material;
        if (!mat)
            return;

        // The frame duration is clamped to at least 0.02 seconds, so frameDurationInv stays
        // finite.
        frameDuration = Mathf.Max(.02f, frameDuration);
        frameDurationInv = 1f / frameDuration;

        OnEnableVisible += _OnEnableVisible;
        _OnEnableVisible();
    }

    public override void UpdateVisible()
    {
        if (mat == null)
            return;

        var t = (timeScaleDependent) ? Time.time : Time.unscaledTime;

        if (nextFrameTime > t)
            return;

        // This counts how many frames are owed since the due time. Example: with a duration of 0.1
        // and t 0.25 past due, ceil(2.5) gives 3 frames.
        var d = Mathf.CeilToInt((t - nextFrameTime) * frameDurationInv);
        for (var i = 0; i < d; i++)
        {
            offsetTextureX = (offsetTextureX + 1f / xCol) % 1f;
            if (++countFrameX < xCol)
                continue;

            // After a full row, the vertical offset moves down one row. Because % keeps the sign,
            // it stays in (-1, 0]; for example, with yCol 2 it goes -0.5, then -1 % 1 gives 0.
            offsetTextureY = (offsetTextureY - 1f / yCol) % 1f;
            countFrameX = 0;
        }

        mat.SetTextureOffset(idMainTex, new Vector2(offsetTextureX, offsetTextureY));

        // The next due time is counted from now rather than from the old due time, so late frames
        // do not pile up.
        nextFrameTime = t + frameDuration;
    }
}
}
