// Stand-in for engine and package namespaces that the game only names in `using` lines (UnityEngine.Playables, .Animations, .Timeline): one small type each, so that the namespace exists in the assembly.
using System;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0,
        Playing = 1,
        Delayed = 2
    }
}

namespace UnityEngine.Animations
{
    [Flags]
    public enum Axis
    {
        None = 0,
        X = 1,
        Y = 2,
        Z = 4
    }
}

namespace UnityEngine.Timeline
{
    public partial class TimelineAsset : ScriptableObject
    {
    }
}
