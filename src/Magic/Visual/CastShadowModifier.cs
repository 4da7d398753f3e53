/*
 * Controls the visibility of a shadow sprite under a character tracked by FollowGroundNoRaycast.
 * Each frame it hides the sprite while that controller is airborne or jumping, but it never shows
 * it again itself; ShowShadow or FadeIn do that. ForceHidden sets a flag that blocks both show
 * paths until it is cleared.
 */
using Magic.Visual;
using UnityEngine;

namespace Magic.Visual
{
    [RequireComponent(typeof(SpriteRenderer))]
    [RequireComponent(typeof(FollowGroundNoRaycast))]
    public class CastShadowModifier : MonoBehaviour
    {
        [System.Serializable]
        public struct CastShadowMidifierStruct
        {
            public float scaleFadeOut;
            public float scaleFadeIn;
            public Color color;
            public float speed;
        }

        public SpriteRenderer sprite;
        public CastShadowMidifierStruct shadowParams;
        FollowGroundNoRaycast followGroundNoRaycast;
        System.Action state;

        bool forceHidden;
        public void Start()
        {
            followGroundNoRaycast = this.GetComponent<FollowGroundNoRaycast>();


            sprite = GetComponent<SpriteRenderer>();
            state = Hidden;
            // The y scale is three quarters of the others, which flattens the shadow.
            transform.localScale = new Vector3(shadowParams.scaleFadeIn, shadowParams.scaleFadeIn*.75f, shadowParams.scaleFadeIn);
            sprite.color = shadowParams.color;
            
        }

        private void Update()
        {
            // Hiding is checked every frame, so a shadow shown mid-jump is turned off again on the
            // next Update.
            if (!followGroundNoRaycast.controllerToFollow.GetIsGrounded() || followGroundNoRaycast.controllerToFollow.IsJumping)
            {
                sprite.enabled = false;
            }
        }

        void FadeIn()
        {

            // The forced-hidden flag takes priority over fading in.
            if (forceHidden) return;
            sprite.enabled = true;
        }

        void FadeOut()
        {
            sprite.enabled = false;
        }

        void Hidden()
        {
            sprite.enabled = false;
        }


		public void HideShadow()
		{
            sprite.enabled = false;
		}

		public void HideShadowInstant()
		{
            sprite.enabled = false;
		}

		public void ForceHidden(bool force)
		{
            // sprite may still be unassigned here if Start has not run; the flag is stored either
            // way.
            if (sprite)
			{
                sprite.enabled = !force;
            }
            forceHidden = force;
		}

		public void ShowShadow()
		{
			if (forceHidden)
			{
                
                return;
            }
            sprite.enabled = true;
		}

	}    
}
