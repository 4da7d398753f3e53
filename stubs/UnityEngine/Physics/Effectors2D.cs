// Stand-in for the engine's 2D effectors and joints: data holders,
// except PlatformEffector2D's one-way rule, which the plain physics step applies.
using System;

namespace UnityEngine
{
    public partial class Effector2D : Behaviour
    {
        public bool useColliderMask { get; set; } = true;

        public int colliderMask { get; set; } = -1;
    }

    public partial class PlatformEffector2D : Effector2D
    {
        public bool useOneWay { get; set; } = true;
        public float surfaceArc { get; set; } = 180f;
        public float rotationalOffset { get; set; }

        // The platform's solid side: its transform's up turned by rotationalOffset degrees.
        internal Vector2 SurfaceUp
        {
            get
            {
                Vector3 up = transform.up;
                float a = rotationalOffset * (MathF.PI / 180f);
                Vector2 u = new Vector2(up.x * MathF.Cos(a) - up.y * MathF.Sin(a), up.x * MathF.Sin(a) + up.y * MathF.Cos(a));
                return Geometry2D.Normalize(u);
            }
        }
    }

    public partial class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
    }

    public partial class AnchoredJoint2D : Joint2D
    {
        public Vector2 connectedAnchor { get; set; }
    }

    public partial class SpringJoint2D : AnchoredJoint2D
    {
        public float distance { get; set; } = 1f;
    }
}
