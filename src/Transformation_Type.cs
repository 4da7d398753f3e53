/// <summary>
/// Transformation transitions handled by TransformationManager.
/// </summary>
public enum Transformation_Type
{
    Eagle_IN,
    Eagle_OUT,
    Tiger_IN,
    Tiger_OUT,
    BigPig_IN,
    BigPig_OUT,
    InflatePig_IN,
    InflatePig_OUT,
}
