// Stand-in for the engine's Rigidbody2D: velocity, forces and gravity integrated each fixed step by the plain physics.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Rigidbody2D : Component
    {
        [NonSerialized] private Vector2 velocityField;
        [NonSerialized] private float angularVelocityField;
        private float massField = 1f;
        private RigidbodyType2D bodyTypeField = RigidbodyType2D.Dynamic;
        [NonSerialized] private bool awake = true;
        [NonSerialized] internal Vector2 forceSum;
        [NonSerialized] internal float torqueSum;
        [NonSerialized] internal bool hasMovePosition;
        [NonSerialized] internal Vector2 movePositionTarget;
        [NonSerialized] internal bool hasMoveRotation;
        [NonSerialized] internal float moveRotationTarget;

        public Rigidbody2D()
        {
            PhysicsWorld2D.Register(this);
        }

        internal override void EngineEnable()
        {
            base.EngineEnable();
            PhysicsWorld2D.Register(this);
        }

        public Vector2 velocity
        {
            get { return velocityField; }
            set { velocityField = value; }
        }

        public float angularVelocity
        {
            get { return angularVelocityField; }
            set { angularVelocityField = value; }
        }

        public float mass
        {
            get { return massField; }
            set { massField = Math.Max(0.0001f, value); }
        }

        public float drag { get; set; }

        public float angularDrag { get; set; } = 0.05f;

        public float gravityScale { get; set; } = 1f;

        /// <summary>
        /// Internal field in this stub, where Unity exposes inertia as a public property; here it
        /// stays 1 unless code sets it, while Unity by default derives it from the body's mass and
        /// colliders.
        /// </summary>
        internal float inertia = 1f;

        public RigidbodyConstraints2D constraints { get; set; }

        public bool freezeRotation
        {
            get { return (constraints & RigidbodyConstraints2D.FreezeRotation) != 0; }
            set
            {
                constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation;
            }
        }

        public RigidbodyType2D bodyType
        {
            get { return bodyTypeField; }
            set { bodyTypeField = value; }
        }

        public bool isKinematic
        {
            get { return bodyTypeField == RigidbodyType2D.Kinematic; }
            set { bodyTypeField = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }

        public bool simulated { get; set; } = true;

        public RigidbodyInterpolation2D interpolation { get; set; }

        public Vector2 centerOfMass { get; set; }

        /// <summary>
        /// Unity exposes worldCenterOfMass as a public read-only property; this stub makes it
        /// internal.
        /// </summary>
        internal Vector2 worldCenterOfMass
        {
            get { return GetRelativePoint(centerOfMass); }
        }

        public Vector2 position
        {
            get
            {
                Vector3 p = transform.position;
                return new Vector2(p.x, p.y);
            }
            set
            {
                Vector3 p = transform.position;
                transform.position = new Vector3(value.x, value.y, p.z);
            }
        }

        /// <summary>The angle about z, in degrees.</summary>
        public float rotation
        {
            get { return transform.eulerAngles.z; }
            set
            {
                Vector3 e = transform.eulerAngles;
                transform.eulerAngles = new Vector3(e.x, e.y, value);
            }
        }

        public void AddForce(Vector2 force)
        {
            AddForce(force, ForceMode2D.Force);
        }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (bodyTypeField != RigidbodyType2D.Dynamic)
            {
                return;
            }
            if (mode == ForceMode2D.Impulse)
            {
                velocityField = new Vector2(velocityField.x + force.x / massField, velocityField.y + force.y / massField);
            }
            else
            {
                forceSum = new Vector2(forceSum.x + force.x, forceSum.y + force.y);
            }
            awake = true;
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position)
        {
            AddForceAtPosition(force, position, ForceMode2D.Force);
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode)
        {
            AddForce(force, mode);
            Vector2 r = Geometry2D.Sub(position, worldCenterOfMass);
            AddTorque(Geometry2D.Cross(r, force) * (180f / MathF.PI), mode);
        }

        /// <summary>Torque in degrees per second squared per unit of inertia.</summary>
        public void AddTorque(float torque)
        {
            AddTorque(torque, ForceMode2D.Force);
        }

        public void AddTorque(float torque, ForceMode2D mode)
        {
            if (bodyTypeField != RigidbodyType2D.Dynamic)
            {
                return;
            }
            if (mode == ForceMode2D.Impulse)
            {
                angularVelocityField += torque / Math.Max(0.0001f, inertia);
            }
            else
            {
                torqueSum += torque;
            }
            awake = true;
        }

        public void MovePosition(Vector2 position)
        {
            hasMovePosition = true;
            movePositionTarget = position;
        }

        public void MoveRotation(float angle)
        {
            hasMoveRotation = true;
            moveRotationTarget = angle;
        }

        public Vector2 GetPointVelocity(Vector2 point)
        {
            Vector2 r = Geometry2D.Sub(point, worldCenterOfMass);
            float w = angularVelocityField * (MathF.PI / 180f);
            return new Vector2(velocityField.x - w * r.y, velocityField.y + w * r.x);
        }

        /// <summary>
        /// Unity makes GetRelativePoint and GetRelativeVector public; this stub makes both
        /// internal.
        /// </summary>
        internal Vector2 GetRelativePoint(Vector2 relativePoint)
        {
            return Geometry2D.Add(position, GetRelativeVector(relativePoint));
        }

        internal Vector2 GetRelativeVector(Vector2 relativeVector)
        {
            float a = rotation * (MathF.PI / 180f);
            return new Vector2(relativeVector.x * MathF.Cos(a) - relativeVector.y * MathF.Sin(a), relativeVector.x * MathF.Sin(a) + relativeVector.y * MathF.Cos(a));
        }

        public bool IsAwake()
        {
            return awake;
        }

    }
}
