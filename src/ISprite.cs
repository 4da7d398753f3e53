using UnityEngine;

/// <summary>
/// A mesh creator drawn from a sprite.
/// </summary>
public interface ISprite
{
    Sprite Sprite { get; set; }
}
