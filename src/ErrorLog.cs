/// <summary>
/// Category of a logged asset error (ErrorDataLog keeps one list per category).
/// </summary>
public enum ErrorLog
{
    Bundle,
    Sound,
    Anim,
    Fx,
    Other,
}
