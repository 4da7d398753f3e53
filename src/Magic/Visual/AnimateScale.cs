/*
 * Makes this object's local X and Y scale wobble around the scale captured in StartVisible. Two
 * curves are sampled at (Time.time + a per-instance random offset) * speed and multiplied by
 * amplitude; Z is left as is.
 */
using UnityEngine;

namespace Magic.Visual {
	public class AnimateScale : UpdateOnVisible, IAnimateSpeed, IAnimateAmplitude {


		public float amplitude = 1;
		public float speed = 1;
		public AnimationCurve x;
		public AnimationCurve y;
		public bool homothetic;
		Transform trans;
		Vector3 origin;
		float randomizeStart;

		public float Speed {
			get {
				return speed;
			}
			set {
				speed = value;
			}
		}
		public float Amplitude {
			get {
				return amplitude;
			}
			set {
				amplitude = value;
			}
		}

		public void Awake() {
			always = false;
			if (!trans) {
				trans = GetComponent<Transform>();
			}
			// An offset of 0 to 10 seconds keeps instances that share the same curves out of step.
			randomizeStart = Random.value * 10;
		}

		public override void StartVisible() {
			origin = transform.localScale;
			// Empty curves are replaced by global default curves, so an unset curve still
			// animates.
			if (x.length == 0) {
				x = GlobalParam.GlobalEditorParam.defaultRandomCurve1;
			}
			if (y.length == 0) {
				y = GlobalParam.GlobalEditorParam.defaultRandomCurve2;
			}
		}

		public override void UpdateVisible() {
			float timeAfterRandomized = (Time.time + randomizeStart) * speed;

			// Homothetic mode uses the x curve for both axes, so scaling stays uniform; with
			// amplitude 0.2, a curve value of 0.5 and origin 1, both axes become 1.1.
			if (homothetic) {
				trans.localScale = new Vector3(x.Evaluate(timeAfterRandomized) * amplitude + origin.x, x.Evaluate(timeAfterRandomized) * amplitude + origin.y, trans.localScale.z);
			} else {
				trans.localScale = new Vector3(x.Evaluate(timeAfterRandomized) * amplitude + origin.x, y.Evaluate(timeAfterRandomized) * amplitude + origin.y, trans.localScale.z);
			}
		}
	}
}
