/*
 * Groups the point textures and edit colour for polylines into one ScriptableObject asset.
 */
using UnityEngine;

[SerializeField]
public class Polyline2DParam : ScriptableObject
{
    [Header("Textures")]
    public Texture pointTex;
    public Texture selectedPointTex;
    public Texture deletePointTex;
    public Texture flyoverPointTex;

    public Color   polyLineEditionColor;
}
