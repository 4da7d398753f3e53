/*
 * Holds two scene components. PhysicReduction moves a 2D body's mass toward massOrigin + maxMass
 * in FixedUpdate as its rotation, or its offset from a kinematic body, drifts past set limits, and
 * puts the start mass back once both are within limits. ArtSettingScene is a singleton holding the
 * depth distances, blur switches and global blur scale that DepthOfField reads each frame. It also
 * finds the DepthOfField on the main camera on first use.
 */
using UnityEngine;

namespace Magic.Visual
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class                                    PhysicReduction : MonoBehaviour
    {
        public float                                rotationLimit;
        public float                                rotationLimitPower;
        public float                                positionLimit;
        public float                                positionLimitPower;
        public Rigidbody2D                          kinematicRigidbody2D;
        Rigidbody2D                                 r2D;
        float                                       rotOrigin;
        Vector2                                     posOrigin;
        float                                       massOrigin;
        public float                                maxMass;


        private void                                Start()
        {
            r2D = GetComponent<Rigidbody2D>();
            // The rest offset is relative to the kinematic body, so moving that body alone does
            // not count as drift.
            posOrigin = r2D.position - kinematicRigidbody2D.position;
            rotOrigin = r2D.rotation;
            massOrigin = r2D.mass;
        }

        private void                                FixedUpdate()
        {
            var                                     r_diff = Mathf.Abs(r2D.rotation - rotOrigin);
            var                                     p_diff = Vector2.Distance(r2D.position - kinematicRigidbody2D.position, posOrigin);
            var                                     tmpMass = massOrigin;

            if (r_diff > rotationLimit)
            {
                // Mathf.Lerp clamps its factor to 0..1; with rotationLimit 10 and
                // rotationLimitPower 0.05, a 30 degree drift gives (30-10)*0.05 = 1, so mass
                // reaches massOrigin + maxMass and goes no further.
                var                                 power = (r_diff - rotationLimit) * rotationLimitPower;
                tmpMass = Mathf.Lerp(massOrigin, maxMass + massOrigin, power);
            }

            // A positionLimit of zero or less turns the position check off; when it applies, its
            // mass replaces the rotation result rather than adding to it.
            if (positionLimit > 0 && p_diff > positionLimit)
            {
                var                                 power = (p_diff - positionLimit) * positionLimitPower;
                tmpMass = Mathf.Max(massOrigin, Mathf.Lerp(massOrigin, maxMass + massOrigin, power));
            }

            r2D.mass = tmpMass;
        }


    }
    [ExecuteInEditMode]
    public class                                    ArtSettingScene : SingletonMagic<ArtSettingScene>
    {
        public static ArtSettingScene               activeArtsettingScene;
        const eBlurMode                             blurMode = eBlurMode.background;
        public enum eBlurMode : int
        {
            background = 0,     // custom OnPreCull
        }

        public bool                                 enableFluidSimulation;
        public bool                                 blurAll;
        public float                                backgroundDistance = 10;
        public float                                nearBackgroundDistance = 5;
        public float                                foregroundDistance = -5;
        public float                                nearForegroundDistance = -20;
        static DepthOfField                         _depthOfFieldComp;
        public float                                shadowScale = 1;
        public ArtSetting                           defaultArtSetting;
        [HideInInspector] public float              globalBlur = 1f;

        public static DepthOfField                  depthOfFieldComp
        {
            get
            {
                // Unity's == null is also true for a destroyed component, so this static cache is
                // refetched after the camera's DepthOfField is destroyed.
                if (_depthOfFieldComp == null)
                    _depthOfFieldComp = ArtSettingManager.MainCamera.GetComponent<DepthOfField>();
                return _depthOfFieldComp;
            }
        }

        public void                                 Start()
        {
            // Registers itself as the active scene settings only when it is not on the same object
            // as an ArtSettingManager.
            if (GetComponent<ArtSettingManager>() == null)
            {
                activeArtsettingScene = this;
            }
        }
    }
}
