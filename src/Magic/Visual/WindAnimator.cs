/*
 * Sways a set of child transforms around their starting rotations, driven by an animation curve
 * over time and a signed wind value. VisWindAnimator collects and initializes every
 * VisWindAnimatorParam beneath it at Start, then rotates each one on every frame its renderer is
 * visible. The param component only records its transform and starting Euler angles.
 */
namespace Magic.Visual
{
    using UnityEngine;

    public class VisWindAnimator : MonoBehaviour
    {
        public AnimationCurve rotationAnim;

        public float windDirection;
        private float _windPower;

        Renderer rend;

        public VisWindAnimatorParam[] nodes;

        // Use this for initialization
        void Start ()
        {
            nodes = GetComponentsInChildren<VisWindAnimatorParam> ();
            foreach (VisWindAnimatorParam n in nodes)
                n.Initialize ();

            rend = GetComponent<Renderer> ();

            if (!rend) {
				Magic.Helpers.MagicDebug.DebugLogWarning ("VisWindAnimator must have a Renderer", null);
			}
        }

        void RotateTrans(VisWindAnimatorParam n)
        {
            // Per-node speed stretches time along the curve, and a speed of 0 holds the curve at
            // its value for time 0.
            float _rotationTmp = rotationAnim.Evaluate (Time.time * n.speed);

            // Sway scales with the wind's magnitude, while z also gets a steady lean with the
            // wind's sign. For example, windDirection -2, amplitude.z 5 and a curve value of 0.3
            // give origin.z + 3 - 10.
            n.trans.localRotation = Quaternion.Euler (n.origin.x + _rotationTmp * n.amplitude.x * _windPower,
                n.origin.y + _rotationTmp * n.amplitude.y * _windPower,
                n.origin.z + _rotationTmp * _windPower * n.amplitude.z  + windDirection * n.amplitude.z);
        }



		void Update ()
		{
			// Without a Renderer, the nodes animate every frame.
			if (rend && !rend.isVisible)
				return;

			_windPower = Mathf.Abs (windDirection);

			foreach (VisWindAnimatorParam n in nodes)
				RotateTrans (n);
		}
	}

	public class VisWindAnimatorParam : MonoBehaviour
	{
		public float speed = 0f;
		public Vector3 amplitude;

		[HideInInspector]public Transform trans;
		[HideInInspector]public Vector3 origin;

		/// <summary>
		/// Must run before the node is rotated, since RotateTrans reads trans and origin.
		/// </summary>
		public void Initialize ()
		{
			trans = GetComponent<Transform> ();
			origin = trans.localRotation.eulerAngles;
		}
	}



}
