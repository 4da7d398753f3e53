/// <summary>
/// What the OverrideSpineMaterial action overrides, or RemoveOverride to undo it.
/// </summary>
public enum OverrideSpineMaterialType
{
    Slot,
    Renderer,
    RemoveOverride,
}
