/*
 * Shows onSprite after Activate and offSprite after Deactivate.
 */
using UnityEngine;
using Magic.Helpers;

[RequireComponent(typeof(SpriteRenderer))]
public class ChangeSpriteOnSwitchActivation : Activable
{
    public Sprite onSprite;

    public Sprite offSprite;

    SpriteRenderer spriteRenderer;

    /// <summary>
    /// Each enable resets the sprite to offSprite, whatever the last activation left, and
    /// RequireComponent ensures the renderer lookup finds one.
    /// </summary>
    public void OnEnable()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        spriteRenderer.sprite = offSprite;
    }

    public override void Activate()
    {
        ChangeSprite(true);
    }

    public override void Deactivate()
    {
        ChangeSprite(false);
    }

    void ChangeSprite(bool activated)
    {
        spriteRenderer.sprite = activated ? onSprite : offSprite;
    }
}
