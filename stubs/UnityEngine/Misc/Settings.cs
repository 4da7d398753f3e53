// Stand-in for the engine's QualitySettings, RenderSettings, DynamicGI, Gizmos, GUIStyle and Event (UnityEngine): values kept, nothing drawn.
using System;

namespace UnityEngine
{
    public static partial class QualitySettings
    {
        private static readonly string[] levelNames = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private static int level = 5;

        public static int vSyncCount { get; set; } = 1;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            level = Math.Max(0, Math.Min(levelNames.Length - 1, index));
        }

    }

    public static partial class RenderSettings
    {
        public static bool fog { get; set; }
        public static Material skybox { get; set; }
    }

    public static partial class DynamicGI
    {
        public static void UpdateEnvironment()
        {
        }
    }

    public static partial class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    /// <summary>A GUI style holder (OnGUI is never called here).</summary>
    [Serializable]
    public sealed partial class GUIStyle
    {
    }

    /// <summary>The GUI event of the immediate-mode GUI; there is never one here (OnGUI is not called).</summary>
    public sealed partial class Event
    {
    }
}
