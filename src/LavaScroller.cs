using UnityEngine;

/// <summary>
/// Scrolls the texture of a lava surface; speedMultiply scales the scroll (LavaActivable blends it).
/// </summary>
[RequireComponent(typeof(Renderer))]
public class LavaScroller : MonoBehaviour
{
    public Vector2 scrollSpeed = new Vector2(0.1f, 0f);
    public string textureName = "_MainTex";
    public float speedMultiply = 1f;

    private Renderer rend;
    private Vector2 offset;

    void Awake()
    {
        rend = GetComponent<Renderer>();
    }

    void Update()
    {
        offset += scrollSpeed * speedMultiply * Time.deltaTime;
        offset.x %= 1f;
        offset.y %= 1f;
        if (rend && rend.material)
        {
            rend.material.SetTextureOffset(textureName, offset);
        }
    }
}
