// Stand-in for the engine's Camera, Screen and Resolution: a fixed 1920x1080 screen and the camera's
// orthographic or perspective projection from its transform, used by the point conversions and visibility.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public enum TransparencySortMode
    {
        Default = 0,
        Perspective = 1,
        Orthographic = 2,
        CustomAxis = 3
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    public partial struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public int refreshRate { get; set; }

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public static partial class Screen
    {
        private static int widthField = 1920;
        private static int heightField = 1080;
        private static FullScreenMode modeField = FullScreenMode.FullScreenWindow;

        static Screen()
        {
            EngineHost.ResetHooks += Reset;
        }

        // EngineHost.Reset: back to the fixed 1920x1080 full screen.
        private static void Reset()
        {
            widthField = 1920;
            heightField = 1080;
            modeField = FullScreenMode.FullScreenWindow;
        }

        public static int width
        {
            get { return widthField; }
        }

        public static int height
        {
            get { return heightField; }
        }

        public static bool fullScreen
        {
            get { return modeField != FullScreenMode.Windowed; }
            set { modeField = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        }

        /// <summary>The modes of the fixed display the stand-in reports, smallest first.</summary>
        public static Resolution[] resolutions
        {
            get
            {
                return new Resolution[]
                {
                    new Resolution { width = 1280, height = 720, refreshRate = 60 },
                    new Resolution { width = 1600, height = 900, refreshRate = 60 },
                    new Resolution { width = 1920, height = 1080, refreshRate = 60 }
                };
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            if (width > 0 && height > 0)
            {
                // The new size takes effect at once in this stub; in Unity a resolution change is
                // applied only when the current frame ends.
                widthField = width;
                heightField = height;
            }
            modeField = fullscreenMode;
        }
    }

    public partial class Camera : Behaviour
    {
        private static readonly List<Camera> cameras = new List<Camera>();
        private float aspectField = -1f;
        private Rect rectField = new Rect(0f, 0f, 1f, 1f);

        public Camera()
        {
            cameras.Add(this);
            Visibility.Hook();
        }

        internal static void ResetAll()
        {
            cameras.Clear();
        }

        private static List<Camera> Live()
        {
            cameras.RemoveAll(c => c == null);
            List<Camera> live = new List<Camera>();
            for (int i = 0; i < cameras.Count; i++)
            {
                Camera c = cameras[i];
                if (c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy)
                {
                    live.Add(c);
                }
            }
            live.Sort((a, b) => a.depth.CompareTo(b.depth));
            return live;
        }

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                List<Camera> live = Live();
                for (int i = 0; i < live.Count; i++)
                {
                    if (live[i].CompareTag("MainCamera"))
                    {
                        return live[i];
                    }
                }
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get { return Live().ToArray(); }
        }

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public RenderTexture targetTexture { get; set; }

        public bool allowHDR { get; set; }

        public bool allowMSAA { get; set; }

        public bool useOcclusionCulling { get; set; } = true;

        public TransparencySortMode transparencySortMode { get; set; }

        public Vector3 transparencySortAxis { get; set; } = new Vector3(0f, 0f, 1f);

        public float aspect
        {
            get { return aspectField > 0f ? aspectField : (float)pixelWidth / Math.Max(1, pixelHeight); }
            set { aspectField = value; }
        }

        public Rect rect
        {
            get { return rectField; }
            set { rectField = value; }
        }

        private float TargetWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        private float TargetHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        public Rect pixelRect
        {
            get
            {
                float w = TargetWidth;
                float h = TargetHeight;
                float x0 = Math.Clamp(rectField.x, 0f, 1f);
                float y0 = Math.Clamp(rectField.y, 0f, 1f);
                float x1 = Math.Clamp(rectField.x + rectField.width, 0f, 1f);
                float y1 = Math.Clamp(rectField.y + rectField.height, 0f, 1f);
                return new Rect(x0 * w, y0 * h, (x1 - x0) * w, (y1 - y0) * h);
            }
            set
            {
                float w = TargetWidth;
                float h = TargetHeight;
                rectField = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        public int pixelWidth
        {
            get { return (int)Math.Round(pixelRect.width); }
        }

        public int pixelHeight
        {
            get { return (int)Math.Round(pixelRect.height); }
        }

        // ---- projection ----

        // Half extents of the view at a depth along the view direction.
        private void HalfExtents(float viewDepth, out float halfW, out float halfH)
        {
            if (orthographic)
            {
                halfH = orthographicSize;
            }
            else
            {
                halfH = MathF.Tan(fieldOfView * 0.5f * (MathF.PI / 180f)) * viewDepth;
            }
            halfW = halfH * aspect;
        }

        // A world point in the camera's frame: x right, y up, z along the view direction (unscaled).
        internal Vector3 ToView(Vector3 world)
        {
            Transform t = transform;
            Vector3 d = new Vector3(world.x - t.position.x, world.y - t.position.y, world.z - t.position.z);
            return Quaternion.Inverse(t.rotation) * d;
        }

        internal Vector3 FromView(Vector3 view)
        {
            Transform t = transform;
            Vector3 d = t.rotation * view;
            Vector3 p = t.position;
            return new Vector3(p.x + d.x, p.y + d.y, p.z + d.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = ToView(position);
            float halfW, halfH;
            HalfExtents(orthographic ? 1f : v.z, out halfW, out halfH);
            if (Math.Abs(halfW) < 1e-12f || Math.Abs(halfH) < 1e-12f)
            {
                return new Vector3(0.5f, 0.5f, v.z);
            }
            return new Vector3(0.5f + v.x / (2f * halfW), 0.5f + v.y / (2f * halfH), v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfW, halfH;
            HalfExtents(orthographic ? 1f : position.z, out halfW, out halfH);
            Vector3 v = new Vector3((position.x - 0.5f) * 2f * halfW, (position.y - 0.5f) * 2f * halfH, position.z);
            return FromView(v);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / Math.Max(1f, r.width), (position.y - r.y) / Math.Max(1f, r.height), position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        /// <summary>Whether an axis-aligned box is at least partly inside the camera's view volume.</summary>
        internal bool Sees(Bounds b)
        {
            return GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(this), b);
        }

        internal bool Sees(Vector3 center, float radius)
        {
            Plane[] planes = GeometryUtility.CalculateFrustumPlanes(this);
            for (int i = 0; i < planes.Length; i++)
            {
                if (planes[i].GetDistanceToPoint(center) < -radius)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public partial struct Plane
    {
        private Vector3 normalField;
        private float distanceField;

        public Plane(Vector3 inNormal, float d)
        {
            normalField = inNormal.normalized;
            distanceField = d;
        }

        public Plane(Vector3 a, Vector3 b, Vector3 c)
        {
            normalField = Vector3.Cross(b - a, c - a).normalized;
            distanceField = -Vector3.Dot(normalField, a);
        }

        public Vector3 normal
        {
            get { return normalField; }
            set { normalField = value; }
        }

        public float distance
        {
            get { return distanceField; }
            set { distanceField = value; }
        }

        public float GetDistanceToPoint(Vector3 point)
        {
            return Vector3.Dot(normalField, point) + distanceField;
        }
    }

    public static partial class GeometryUtility
    {
        /// <summary>The six planes of the camera's view volume (left, right, bottom, top, near, far), normals inwards.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Plane[] planes = new Plane[6];
            CalculateFrustumPlanes(camera, planes);
            return planes;
        }

        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
        {
            float n = camera.nearClipPlane;
            float f = camera.farClipPlane;
            Vector3 nbl = camera.ViewportToWorldPoint(new Vector3(0f, 0f, n));
            Vector3 nbr = camera.ViewportToWorldPoint(new Vector3(1f, 0f, n));
            Vector3 ntl = camera.ViewportToWorldPoint(new Vector3(0f, 1f, n));
            Vector3 ntr = camera.ViewportToWorldPoint(new Vector3(1f, 1f, n));
            Vector3 fbl = camera.ViewportToWorldPoint(new Vector3(0f, 0f, f));
            Vector3 fbr = camera.ViewportToWorldPoint(new Vector3(1f, 0f, f));
            Vector3 ftl = camera.ViewportToWorldPoint(new Vector3(0f, 1f, f));
            Vector3 ftr = camera.ViewportToWorldPoint(new Vector3(1f, 1f, f));
            Vector3 inside = (nbl + ntr + fbl + ftr) * 0.25f;
            planes[0] = Facing(nbl, fbl, ntl, inside);
            planes[1] = Facing(nbr, ntr, fbr, inside);
            planes[2] = Facing(nbl, nbr, fbl, inside);
            planes[3] = Facing(ntl, ftl, ntr, inside);
            planes[4] = Facing(nbl, ntl, nbr, inside);
            planes[5] = Facing(fbl, fbr, ftl, inside);
        }

        private static Plane Facing(Vector3 a, Vector3 b, Vector3 c, Vector3 inside)
        {
            Plane p = new Plane(a, b, c);
            if (p.GetDistanceToPoint(inside) < 0f)
            {
                p = new Plane(-p.normal, -p.distance);
            }
            return p;
        }

        /// <summary>False when the box lies wholly behind one of the planes.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center;
            Vector3 e = bounds.extents;
            for (int i = 0; i < planes.Length; i++)
            {
                Vector3 n = planes[i].normal;
                float r = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (planes[i].GetDistanceToPoint(c) < -r)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
