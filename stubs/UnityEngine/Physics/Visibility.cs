// Stand-in for the engine's visibility answers: Renderer.isVisible, OnBecameVisible/OnBecameInvisible and
// CullingGroup, all answered from the enabled cameras' view volumes once a frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Renderer
    {
        [NonSerialized] internal bool m_SeenByCamera;

        /// <summary>True when the renderer is drawn (enabled, active) and inside an enabled camera's view that shows its layer.</summary>
        public bool isVisible
        {
            // Worked out anew on each read from the enabled cameras' view volumes. Unity's value
            // also turns true when the renderer is drawn only for shadows or, in the editor, by a
            // Scene view camera; this stub counts neither.
            get { return Visibility.Sees(this); }
        }
    }

    public partial struct BoundingSphere
    {
        public Vector3 position;
        public float radius;

        public BoundingSphere(Vector3 pos, float rad)
        {
            position = pos;
            radius = rad;
        }
    }

    public partial struct CullingGroupEvent
    {
        internal int m_Index;
        internal bool m_WasVisible;
        internal bool m_IsVisible;
        internal int m_PrevDistance;
        internal int m_CurrentDistance;

        public bool isVisible
        {
            get { return m_IsVisible; }
        }
    }

    public partial class CullingGroup : IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);

        private static readonly List<CullingGroup> groups = new List<CullingGroup>();
        private BoundingSphere[] spheres = new BoundingSphere[0];
        private int count;
        private bool[] visible = new bool[0];
        private int[] bands = new int[0];
        private float[] distances = new float[0];
        private Vector3 referencePoint;
        private Transform referenceTransform;
        private bool disposed;

        public CullingGroup()
        {
            Visibility.Hook();
            groups.Add(this);
        }

        public StateChanged onStateChanged { get; set; }

        public Camera targetCamera { get; set; }

        public bool enabled { get; set; } = true;

        public void Dispose()
        {
            disposed = true;
            groups.Remove(this);
        }

        public void SetBoundingSpheres(BoundingSphere[] array)
        {
            spheres = array ?? new BoundingSphere[0];
            count = spheres.Length;
            visible = new bool[spheres.Length];
            bands = new int[spheres.Length];
        }

        public void SetBoundingSphereCount(int count)
        {
            this.count = Math.Max(0, Math.Min(count, spheres.Length));
        }

        public bool IsVisible(int index)
        {
            return index >= 0 && index < count && visible[index];
        }

        private int Band(Vector3 position)
        {
            if (distances.Length == 0)
            {
                return 0;
            }
            Vector3 r = referenceTransform != null ? referenceTransform.position : referencePoint;
            float d = Vector3.Distance(r, position);
            for (int i = 0; i < distances.Length; i++)
            {
                if (d < distances[i])
                {
                    return i;
                }
            }
            return distances.Length;
        }

        // Recomputes each sphere against the target camera and reports the changes.
        internal void Refresh()
        {
            if (disposed || !enabled)
            {
                return;
            }
            Camera cam = targetCamera;
            bool camLive = cam != null && cam.enabled && cam.gameObject.activeInHierarchy;
            for (int i = 0; i < count && i < spheres.Length; i++)
            {
                bool now = camLive && cam.Sees(spheres[i].position, spheres[i].radius);
                int band = Band(spheres[i].position);
                if (now != visible[i] || band != bands[i])
                {
                    CullingGroupEvent e = new CullingGroupEvent
                    {
                        m_Index = i,
                        m_WasVisible = visible[i],
                        m_IsVisible = now,
                        m_PrevDistance = bands[i],
                        m_CurrentDistance = band
                    };
                    visible[i] = now;
                    bands[i] = band;
                    StateChanged handler = onStateChanged;
                    if (handler != null)
                    {
                        handler(e);
                    }
                    if (disposed)
                    {
                        return;
                    }
                }
            }
        }

        internal static void ResetAll()
        {
            groups.Clear();
        }

        internal static void RefreshAll()
        {
            CullingGroup[] list = groups.ToArray();
            for (int i = 0; i < list.Length; i++)
            {
                list[i].Refresh();
            }
        }
    }

    internal static class Visibility
    {
        private static bool hooked;

        internal static void Hook()
        {
            if (hooked)
            {
                return;
            }
            hooked = true;
            EngineHost.FrameUpdate += Refresh;
            EngineHost.ResetHooks += Reset;
        }

        private static void Reset()
        {
            Camera.ResetAll();
            CullingGroup.ResetAll();
        }

        internal static bool Sees(Renderer renderer)
        {
            if (renderer == null || !renderer.enabled || renderer.gameObject == null || !renderer.gameObject.activeInHierarchy)
            {
                return false;
            }
            Camera[] cams = Camera.allCameras;
            Bounds b = renderer.bounds;
            int layerBit = 1 << renderer.gameObject.layer;
            for (int i = 0; i < cams.Length; i++)
            {
                if ((cams[i].cullingMask & layerBit) != 0 && cams[i].Sees(b))
                {
                    return true;
                }
            }
            return false;
        }

        // Once a frame: OnBecameVisible / OnBecameInvisible for renderers whose answer changed, then the culling groups.
        private static void Refresh()
        {
            Renderer[] renderers = Object.FindObjectsOfType<Renderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer r = renderers[i];
                bool now = Sees(r);
                if (now != r.m_SeenByCamera)
                {
                    r.m_SeenByCamera = now;
                    PhysicsWorld2D.Send(r.gameObject, now ? "OnBecameVisible" : "OnBecameInvisible", null);
                }
            }
            CullingGroup.RefreshAll();
        }
    }
}
