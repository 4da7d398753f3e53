/// <summary>
/// Singleton component with no members of its own.
/// </summary>
public class ShowControllerGlyphs : SingletonMagic<ShowControllerGlyphs>
{
}
