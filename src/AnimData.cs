/*
 * Stores one animator data block as an asset serialized in binary.
 */
using Magic;
using UnityEngine;

[PreferBinarySerialization]
public class AnimData : ScriptableObject
{
    public CustomAnimator.AllAnimatorData data;
}
