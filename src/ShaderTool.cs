/*
 * Static texture helpers. GradientToTexture2D samples a Gradient into a one-row float texture. The
 * blend methods draw two textures into a render texture through two shared materials built on
 * first use from shaders in GlobalParam.GlobalEditorParam. The materials are reused, so every
 * blend call sets its shader inputs again before the blit.
 */
using UnityEngine;

internal static class ShaderTool
{
    public static Material blend2TexturesMat;

    public static Material blend2TexturesAlphaMat;

    public static Texture2D GradientToTexture2D(Gradient gradient, int resolution)
    {
        // Pixel i samples time i/resolution, so the gradient's end is never sampled exactly. With
        // resolution 4 the samples are 0, 0.25, 0.5 and 0.75.
        float oneOverResolution = 1.0f / resolution;

        // Float RGBA without mipmaps; clamping stops the two ends from wrapping into each other
        // when sampled with bilinear filtering.
        Texture2D gradientTexture = new Texture2D(resolution, 1, TextureFormat.RGBAFloat, false)
        {
            filterMode = FilterMode.Bilinear,
            wrapMode = TextureWrapMode.Clamp
        };

        Color[] colors = new Color[resolution];

        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = gradient.Evaluate(i * oneOverResolution);
        }

        gradientTexture.SetPixels(colors);
        // Apply uploads the pixels set above; without it the texture does not show them.
        gradientTexture.Apply();

        return gradientTexture;
    }

    static void MaterialCheck()
    {
        // Each material is created once and kept in a static field for all later calls.
        if (blend2TexturesMat == null)
            blend2TexturesMat = new Material(GlobalParam.GlobalEditorParam.blend2Textures);
        if (blend2TexturesAlphaMat == null)
            blend2TexturesAlphaMat = new Material(GlobalParam.GlobalEditorParam.blend2TexturesAlpha);
    }


    public static void BlendTextures(Texture textureA, Texture textureB, float amount, RenderTexture targetRenderTexture)
    {
        MaterialCheck();

        blend2TexturesMat.SetTexture("_TextureA", textureA);
        blend2TexturesMat.SetTexture("_TextureB", textureB);
        blend2TexturesMat.SetFloat("_BlendAmount", amount);

        // The source is null because the shader reads both inputs from the material properties set
        // above.
        Graphics.Blit(null, targetRenderTexture, blend2TexturesMat);
    }
    /// <summary>
    /// The body matches the Texture overload; which overload runs depends on the arguments' static
    /// types.
    /// </summary>
    public static void BlendTextures(RenderTexture textureA, RenderTexture textureB, float amount, RenderTexture targetRenderTexture)
    {
        MaterialCheck();

        blend2TexturesMat.SetTexture("_TextureA", textureA);
        blend2TexturesMat.SetTexture("_TextureB", textureB);
        blend2TexturesMat.SetFloat("_BlendAmount", amount);

        Graphics.Blit(null, targetRenderTexture, blend2TexturesMat);
    }

    public static void BlendTexturesAlpha(RenderTexture textureA, RenderTexture textureB, RenderTexture targetRenderTexture)
    {
        MaterialCheck();

        blend2TexturesAlphaMat.SetTexture("_TextureA", textureA);
        blend2TexturesAlphaMat.SetTexture("_TextureB", textureB);

        // Unlike BlendTextures, no blend amount is passed; the material receives only the two
        // textures.
        Graphics.Blit(null, targetRenderTexture, blend2TexturesAlphaMat);
    }
    public static void BlendTexturesAlpha(Texture textureA, Texture textureB, RenderTexture targetRenderTexture)
    {
        MaterialCheck();

        blend2TexturesAlphaMat.SetTexture("_TextureA", textureA);
        blend2TexturesAlphaMat.SetTexture("_TextureB", textureB);

        Graphics.Blit(null, targetRenderTexture, blend2TexturesAlphaMat);
    }
}
