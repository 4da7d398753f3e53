// The scenes are not in the repository: the start creates in code the objects that the boot
// code expects in them.
using UnityEngine;

static class Scenes
{
    public const string First = "Splash";

    public static void Register()
    {
    }
}
