// Stand-in for the engine's QualitySettings, RenderSettings, DynamicGI, Gizmos, GUIStyle and Event (UnityEngine): values kept, nothing drawn.
using System;

namespace UnityEngine
{
    public static partial class QualitySettings
    {
        private static readonly string[] levelNames = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private static int level = 5;

        public static string[] names
        {
            get { return (string[])levelNames.Clone(); }
        }

        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static int masterTextureLimit { get; set; }
        public static int pixelLightCount { get; set; } = 4;
        public static float lodBias { get; set; } = 2f;
        public static int maximumLODLevel { get; set; }
        public static float shadowDistance { get; set; } = 150f;
        public static bool softParticles { get; set; }
        public static bool realtimeReflectionProbes { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static int maxQueuedFrames { get; set; } = 2;
        public static ColorSpace activeColorSpace { get; set; } = ColorSpace.Gamma;

        public static void SetQualityLevel(int index)
        {
            SetQualityLevel(index, true);
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            level = Math.Max(0, Math.Min(levelNames.Length - 1, index));
        }

    }

    public enum AnisotropicFiltering
    {
        Disable = 0,
        Enable = 1,
        ForceEnable = 2
    }

    public enum ColorSpace
    {
        Uninitialized = -1,
        Gamma = 0,
        Linear = 1
    }

    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3
    }

    public static partial class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Material skybox { get; set; }
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
    }

    public static partial class DynamicGI
    {
        public static float indirectScale { get; set; } = 1f;
        public static bool synchronousMode { get; set; }

        public static void UpdateEnvironment()
        {
        }
    }

    public static partial class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    /// <summary>A GUI style holder (OnGUI is never called here).</summary>
    [Serializable]
    public sealed partial class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            if (other != null)
            {
                name = other.name;
                fontSize = other.fontSize;
                alignment = other.alignment;
                wordWrap = other.wordWrap;
                richText = other.richText;
                font = other.font;
                fontStyle = other.fontStyle;
            }
        }

        public string name { get; set; } = string.Empty;
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public Font font { get; set; }
        public FontStyle fontStyle { get; set; }
    }

    /// <summary>The GUI event of the immediate-mode GUI; there is never one here (OnGUI is not called).</summary>
    public sealed partial class Event
    {
        public static Event current
        {
            get { return null; }
        }
    }
}
