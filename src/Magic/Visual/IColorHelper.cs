using UnityEngine;
using UnityEngine.UI;

namespace Magic.Visual
{
    /// <summary>
    /// Tinting of whole objects: sprites, UI graphics, text meshes, particle systems and IColor
    /// meshes all take the colour.
    /// </summary>
    public static class IColorHelper
    {
        /// <summary>
        /// Colours go and, with applyOnAllChildrenRecursivly, everything under it. Without
        /// applyAlpha each target keeps its own alpha. With applyToControllerOtherObjects and go
        /// holding a controller, the controller's graphics take the colour too.
        /// </summary>
        public static void ApplyColorToGameObject(Color color, GameObject go, bool applyOnAllChildrenRecursivly = false, bool applyAlpha = true, bool applyToControllerOtherObjects = false)
        {
            if (!go)
            {
                return;
            }
            ApplyColorToOne(color, go, applyOnAllChildrenRecursivly, applyAlpha);

            if (applyToControllerOtherObjects)
            {
                Custom2DController controller = go.GetComponent<Custom2DController>();
                if (controller && controller.graphics && controller.graphics != go)
                {
                    ApplyColorToOne(color, controller.graphics, applyOnAllChildrenRecursivly, applyAlpha);
                }
            }
        }

        private static void ApplyColorToOne(Color color, GameObject go, bool recursive, bool applyAlpha)
        {
            foreach (SpriteRenderer sprite in recursive ? go.GetComponentsInChildren<SpriteRenderer>(true) : go.GetComponents<SpriteRenderer>())
            {
                sprite.color = Mix(sprite.color, color, applyAlpha);
            }
            foreach (Graphic graphic in recursive ? go.GetComponentsInChildren<Graphic>(true) : go.GetComponents<Graphic>())
            {
                graphic.color = Mix(graphic.color, color, applyAlpha);
            }
            foreach (TextMesh text in recursive ? go.GetComponentsInChildren<TextMesh>(true) : go.GetComponents<TextMesh>())
            {
                text.color = Mix(text.color, color, applyAlpha);
            }
            foreach (IColor colored in recursive ? go.GetComponentsInChildren<IColor>(true) : go.GetComponents<IColor>())
            {
                colored.myColor = Mix(colored.myColor, color, applyAlpha);
            }
            foreach (ParticleSystem particles in recursive ? go.GetComponentsInChildren<ParticleSystem>(true) : go.GetComponents<ParticleSystem>())
            {
                ParticleSystem.MainModule main = particles.main;
                main.startColor = Mix(main.startColor.color, color, applyAlpha);
            }
        }

        private static Color Mix(Color current, Color color, bool applyAlpha)
        {
            return applyAlpha ? color : new Color(color.r, color.g, color.b, current.a);
        }

        /// <summary>
        /// "RRGGBB", as rich text's color tag takes it.
        /// </summary>
        public static string ColorToHex(Color color)
        {
            return Channel(color.r) + Channel(color.g) + Channel(color.b);
        }

        private static string Channel(float value)
        {
            return Mathf.RoundToInt(Mathf.Clamp01(value) * 255f).ToString("X2");
        }
    }
}
