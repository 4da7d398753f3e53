/*
 * PlayMaker action that, on state entry, either plays an art-setting sphere intensity animation or
 * adds or removes an art setting through the ArtSettingManager singleton, then finishes. When the
 * ArtSetting and ArtSettingSphere are not assigned, they are taken from components on the owner
 * target. With useSphere, any earlier intensity coroutine is stopped first, and the sphere is
 * enabled before the coroutine starts and disabled by the coroutine's completion callback.
 */
using Magic;
using VelveTec;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Visual"), Tooltip("Activate or deactivate art setting.")]
    public class ActivateArtSetting : FsmStateAction
    {
        [Tooltip("If this is set, the sphere will be enabled when starting then disabled when changes are done.")]
        public bool toggleShpereActivation = true;
        public FsmOwnerDefault gameObject;
        public bool useSphere;
        public bool activate = true;
        public FsmFloat changesDuration = 3f;

        public Magic.Visual.ArtSetting artsetting;
        public Magic.Visual.ArtSettingSphere artSphere;
        public AnimationCurve intensityOverTime;

        private Coroutine changeSphereIntensity;

        // Code that runs on entering the state.
        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);

            if (go == null)
            {
                return;
            }

            if (artsetting == null)
            {
                artsetting = go.GetComponent<Magic.Visual.ArtSetting>();
            }

            if (artSphere == null)
            {
                artSphere = go.GetComponent<Magic.Visual.ArtSettingSphere>();
            }

            // In sphere mode with activate off, the running coroutine is only stopped and the
            // sphere's enabled state is left as it is.
            if (useSphere)
            {
                StopSphereCoroutine();

                if (activate)
                {
                    EnableSphere();
                    // DisableSphere is passed as the completion callback, so the sphere is
                    // switched off only after the intensity curve has played for changesDuration
                    // seconds.
                    changeSphereIntensity = StartCoroutine(TordeLinAnimation.ChangeArtSphereIntensity(artSphere,
                        intensityOverTime,
                        changesDuration.Value, DisableSphere));
                }
            }
            else if (activate)
            {
                SingletonMagic<Magic.Visual.ArtSettingManager>.singleton.AddDirectArtSetting(artsetting, false);
            }
            else
            {
                SingletonMagic<Magic.Visual.ArtSettingManager>.singleton.RemoveEffectOfArtSetting(artsetting);
            }
            Finish();
        }

        private void EnableSphere()
        {
            // Both sphere toggles do nothing when toggleShpereActivation is off or no sphere was
            // found.
            if (toggleShpereActivation && artSphere)
            {
                artSphere.enabled = true;
            }
        }

        private void DisableSphere()
        {
            if (toggleShpereActivation && artSphere)
            {
                artSphere.enabled = false;
            }
        }

        private void StopSphereCoroutine()
        {
            if (changeSphereIntensity != null)
            {
                StopCoroutine(changeSphereIntensity);
            }
        }
    }
}
