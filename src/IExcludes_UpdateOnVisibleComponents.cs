/// <summary>
/// Marker: UpdateOnVisibleComponents leaves the components that carry it alone.
/// </summary>
public interface IExcludes_UpdateOnVisibleComponents
{
}
