/*
 * Wobbles the object's local position around where it was on Awake. It samples curves x and y at
 * an advancing time and scales them by amplitude, leaving z unchanged. It runs through the
 * inherited visible-only update.
 */
using UnityEngine;

namespace Magic.Visual
{
    [System.Serializable]
    public class AnimateMove : UpdateOnVisible
    {

        public float Amplitude { get { return amplitude; } set { amplitude = value; } }
        public float Speed { get { return speed; } set { speed = value; } }
        public AnimationCurve x, y;
        public bool isRandomizeStart = true;
        public float amplitude = 1;
        public float speed = 1;
        public float biasSpeedMul = 0.05f;
        public float biasAmpliMul = 0.05f;

        Vector3 origin;

        float animationTime = 0;
        float time;

        public override void StartVisible()
        {
        }


        public void Reset()
        {
            // When the component is reset, empty curves are filled with the project's default
            // random curves.
            if (x.length == 0) x = GlobalParam.GlobalEditorParam.defaultRandomCurve1;
            if (y.length == 0) y = GlobalParam.GlobalEditorParam.defaultRandomCurve2;
        }
        public void Awake()
        {
            always = false;

            // The wobble is always relative to this starting local position, captured once.
            origin = transform.localPosition;

            // A random offset of 0–10 desynchronises copies of this component.
            animationTime += Random.value * 10;
        }

        public override void UpdateVisible()
        {
            animationTime += Time.deltaTime * speed;
            transform.localPosition = new Vector3(
                    x.Evaluate(animationTime) * amplitude + origin.x,
                    y.Evaluate(animationTime) * amplitude + origin.y,
                    transform.localPosition.z);

        }
        public void SetActivate(bool isActivated)
        {
            this.enabled = isActivated;
        }

        /// <summary>
        /// Groups the curve and scale settings of a move animation.
        /// </summary>
        public struct AnimateMoveValues
        {
            public AnimationCurve x, y;
            public float amplitude, speed;
        }

    }
}
