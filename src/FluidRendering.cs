/*
 * Renders a fluid surface with its own material built from shader. Each frame it passes Fluid2D's
 * blended texture to the material and animates two distortion phases half a cycle apart, plus a
 * blend weight between them. The material is created on enable and destroyed on disable.
 */
using UnityEngine;

public class FluidRendering : MonoBehaviour
{
    public Fluid2D Fluid2D;
    
    public Shader shader;
    public Color color;
    public Texture2D texture;

    Material mat;

    int idDistorsionA;
    int idDistorsionB;
    int idAlphaAB;


    public float distorsionIntensity = 0.7f;
    public float speed = 1.5f;


    void Start()
    {

    }
    void OnEnable()
    {
        Setup();
    }

    void OnDisable()
    {
        // Unity's overloaded == treats the destroyed material as null, so the next OnEnable
        // creates a new one.
        DestroyMaterial(ref mat);
    }

    void Setup()
    {
        CreateMaterial(ref mat, shader);

        GetComponent<Renderer>().material = mat;

        idDistorsionA = Shader.PropertyToID("_DistorsionA");
        idDistorsionB = Shader.PropertyToID("_DistorsionB");

        mat.SetTexture("_TextureA", texture);
        mat.SetTexture("_TextureB", texture);

        idAlphaAB = Shader.PropertyToID("_AlphaAB");
    }

    void Update()
    {
        mat.SetTexture("_Texture",Fluid2D.GetFluid_Blend_Tex());

        // Cycle phase in 0–1. With speed 1.5, one cycle lasts 1 / (1.5 × 0.1) ≈ 6.7 s.
        float time = Time.time * speed * 0.1f % 1;

        AnimateMaterialValue(mat, time);
    }

    void AnimateMaterialValue(Material mat, float time)
    {

        mat.SetFloat(idDistorsionA, time * distorsionIntensity);
        // Phase B runs half a cycle behind A, so the two wrap back to zero at different times.
        mat.SetFloat(idDistorsionB, (time + 0.5f) % 1 * distorsionIntensity);

        // A triangle wave: 1 at time 0, where A wraps; 0 at time 0.5, where B wraps; and 0.5 at
        // times 0.25 and 0.75.
        float alphaAB = time < 0.5f ? Mathf.Lerp(1, 0, time * 2) : Mathf.Lerp(0, 1, (time - 0.5f) * 2);

        mat.SetFloat(idAlphaAB, alphaAB);
    }

    void CreateMaterial(ref Material mat_, Shader shader_)
    {
        if (mat_ == null)
        {
            mat_ = new Material(shader_);
        }
    }

    void DestroyMaterial(ref Material mat_)
    {
        if (mat_ != null)
        {
            DestroyImmediate(mat_);
        }
    }
}
