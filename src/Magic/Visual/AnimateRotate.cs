/*
 * Rocks the object around z by sampling curve z over a looping 0–1 time, scaled by amplitude and
 * added to its starting angle. With customPivotEnable, Awake inserts a new parent at the pivot and
 * rotates that parent instead, so the object swings around the pivot. AddForce nudges speed and
 * swing for one update only. The biases it accumulates are clamped, applied and then cleared at
 * the end of each UpdateVisible.
 */
using UnityEngine;

namespace Magic.Visual
{
    [System.Serializable]
    public class AnimateRotate : UpdateOnVisible, ICoreAnimate
    {
        public float Speed { get { return speed; } set { speed = value; } }
        public float Amplitude { get { return amplitude; } set { amplitude = value; } }

        public bool customPivotEnable;
        public Vector3 pivot;

        public AnimationCurve z;

        public bool isAffectedByGlobalSpeed = false;
        public bool useUnscalledTime = false;

        private float forceGlobalBias = 0;
        private float amplitudeBias = 0;
        private float speedBias = 0;

        public float amplitude = 1;
        public float speed = 1;
        public float biasSpeedMul = 0.2f;
        public float biasAmpliMul = 0.2f;
        public bool isRandomizeStart = true;
        [SerializeField]
        private float randomizeStart;
        private float time;
        [SerializeField]
        private float animationTime;
        [SerializeField]
        private Transform parentRotator;
        [SerializeField]
        private float originZ;

        public void SetActivate(bool isActivated)
        {
            this.enabled = isActivated;
        }
        public void Awake()
        {
            always = false;
            // A random phase in 0–1 when isRandomizeStart is set, so copies of this component do
            // not swing together.
            randomizeStart = isRandomizeStart ? Random.value : 0;
            animationTime += randomizeStart;
            mode = eMode.LateUpdate;

            if (customPivotEnable)
            {
                originZ = 0;
                // The pivot is given in the object's local space. The new parent keeps world
                // position when it joins the old parent and when it takes the object, so nothing
                // moves visibly. originZ is 0 because the new parent starts unrotated.
                parentRotator = new GameObject("Rotation").transform;
                parentRotator.position = transform.TransformPoint(pivot);

                if (transform.parent != null)
                {
                    parentRotator.SetParent(transform.parent, true);
                }

                transform.SetParent(parentRotator, true);
            }
            else
            {
                // Without a custom pivot the object rotates itself, and its world z angle becomes
                // the base angle.
                originZ = transform.rotation.eulerAngles.z;
                parentRotator = transform;
            }

            // An empty curve becomes a single zero key, so the object holds originZ.
            if (z.length == 0)
            {
                z = new AnimationCurve();
                z.AddKey(0, 0);
            }

        }

        public override void UpdateVisible()
        {
            speedBias = Mathf.Clamp(speedBias, -5, 5);
            amplitudeBias = Mathf.Clamp(amplitudeBias, -30, 30);
            
            // With useUnscalledTime the swing continues while the time scale is 0.
            animationTime += (useUnscalledTime ? Time.unscaledDeltaTime : Time.deltaTime)
                * (speed + speedBias);
            time = animationTime % 1;

            // For example, a curve value of 0.5, amplitude 20, bias 3 and originZ 10 give 23
            // degrees.
            if(parentRotator)
                parentRotator.localRotation =
                    Quaternion.AngleAxis(z.Evaluate(time) * amplitude + amplitudeBias + originZ,
                                         Vector3.forward);

            // Biases last a single update, so callers must call AddForce every frame to keep an
            // effect going.
            forceGlobalBias = 0;
            amplitudeBias = 0;
            speedBias = 0;
        }

        /// <summary>
        /// The speed bias grows with the force's magnitude. The swing bias grows with magnitude
        /// times how closely the force lines up with the object's current left, so a push to the
        /// left gives positive values and a push to the right negative ones. For example, a force
        /// of 10 straight along left adds 2 to speed and 2 degrees to swing with the default 0.2
        /// multipliers.
        /// </summary>
        public void AddForce(Vector2 force)
        {
            var magnitude = force.magnitude;
            speedBias += magnitude * biasSpeedMul;

            float dotAngle = Vector2.Dot(transform.rotation * Vector2.left, force.normalized);
            amplitudeBias += dotAngle * magnitude * biasAmpliMul;
        }
    }
}
