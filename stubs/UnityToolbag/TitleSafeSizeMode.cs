// Stand-in for UnityToolbag's title-safe area size mode (the real package can't be had here).
namespace UnityToolbag
{
    public enum TitleSafeSizeMode
    {
        Pixels,
        Percentage
    }
}
