/// <summary>
/// Console SKU selector.
/// </summary>
public enum SkuPS4
{
    ALPHA,
}
