/// <summary>
/// A component shown under a name of its own.
/// </summary>
public interface IAliasedComponent
{
    string Alias { get; }
}
