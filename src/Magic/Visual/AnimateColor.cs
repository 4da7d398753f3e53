/*
 * Cycles a colour through a gradient over time, scaled by amplitude. It writes the colour to an
 * IColor component on the object if there is one, otherwise to its SpriteRenderer. Each instance
 * starts at a random point in the cycle.
 */
using UnityEngine;

namespace Magic.Visual
{
    [RequireComponent(typeof(UpdateMeshBuilderV3))]
    public class AnimateColor : UpdateOnVisible {


        public Gradient gradient;
        public float speed = 1;
        public float amplitude = 1;
        SpriteRenderer spriteRenderer;


        IColor iColor;

        float localTime;

        // Use this for initialization
        public override void StartVisible() {
           
            spriteRenderer = GetComponent<SpriteRenderer>();
            iColor = GetComponent<IColor>();
            // A random start in 0–1 keeps copies of this component from pulsing in step.
            localTime = Random.value;
        }

        // Update is called once per frame
        public override void UpdateVisible() {

            localTime += Time.deltaTime * speed;

            // The modulo wraps the gradient, so speed 1 gives one loop per second. Amplitude
            // scales alpha as well as RGB.
            Color c = gradient.Evaluate(localTime % 1) * amplitude;

            if (iColor != null)
            {
                iColor.myColor = c;

            }
            else if (spriteRenderer)
            {
                spriteRenderer.color = c;
            }
        }
    }
}
