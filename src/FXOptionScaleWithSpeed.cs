using UnityEngine;

/// <summary>
/// An FX optinon which scales the FX prefab with the avatar speed.
/// </summary>
[System.Serializable]
public class FXOptionScaleWithSpeed : FXOptionDependOnSpeed
{
    private Vector3 normalScale;

    /// <summary>
    /// The method which gets fired when the FX gets displayed on the character.
    /// </summary>
    public override void OnActivation(CustomBehavior cntrlr)
    {
        base.OnActivation(cntrlr);
        // Captured on every activation, so this option must see the prefab at its rest scale, or a
        // shrunk scale becomes the new normal.
        normalScale = FX.transform.localScale;
    }

    /// <summary>
    /// The method wihich gets fired when the FX gets hidden on the character.
    /// </summary>
    public override void OnDeactivation()
    {
        base.OnDeactivation();
        // Puts the rest scale back before the object goes back to the pool.
        FX.transform.localScale = normalScale;
    }

    /// <summary>
    /// A method which gets fired every frame.
    /// </summary>
    public override void Update()
    {
        base.Update();
        // speedScale of 0 gives zero size and 1 gives full size; for example 0.5 with normal scale
        // (2,2,2) gives (1,1,1). Lerp clamps the value to 0..1.
        FX.transform.localScale = Vector3.Lerp(Vector3.zero, normalScale, speedScale);
    }
}
