/*
 * Coroutine helpers that change force, rotation, torque, alpha, intensity and tint over time. Most
 * of them loop while a normalized t = (Time.time - startTime) / duration is at most 1, so the last
 * pass runs with t slightly above 1 before the loop ends. Physics helpers yield the shared
 * fixed-update wait and run once per physics step, while visual helpers yield null and run once
 * per frame. ChangeRotationRoutine is not a coroutine: it advances one step per call, keeps its
 * state in a parameters object and reports progress through a handle.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace VelveTec
{
    public static class TordeLinAnimation
    {
        /// <summary>
        /// One instance shared by every physics coroutine here, so yielding it allocates no new
        /// wait.
        /// </summary>
        public static WaitForFixedUpdate wait = new WaitForFixedUpdate();

        /// <summary>
        /// Pushes the body on each physics step for duration seconds, scaled by forceCurve at t
        /// when a usable curve is given, and stops early when toMove or the validity check fails.
        /// </summary>
        public static IEnumerator ApplyForce(CustomBehavior toMove, Vector2 force, float duration, AnimationCurve forceCurve = null, bool checkIfGrounded = false)
        {
            var startTime = Time.time;
            float t = 0f;
            Vector2 initialForce = force;
            // A curve counts only if it has at least one key; without one, the unscaled force is
            // applied on every step.
            var goodCurve = forceCurve != null && forceCurve.keys.Count() > 0 && forceCurve.length > 0;

            while (t <= 1)
            {
                t = (Time.time - startTime) / duration;

                // With a zero duration the first t is 0/0 = NaN, so the curve is skipped, the
                // initial force is applied once, and NaN <= 1 ends the loop.
                if (goodCurve && !float.IsNaN(t))
                {
                    force = initialForce * forceCurve.Evaluate(t);
                }

                // Only a downward part is dropped while grounded. Without a usable curve, force is
                // never rebuilt, so once zeroed it stays zero for the rest of the run.
                if (checkIfGrounded && toMove.GetIsGrounded() && force.y < 0)
                {
                    force.y = 0;
                }

                // A destroyed toMove converts to false, which breaks the loop.
                if (toMove && Magic.Helpers.MagicGeometry.IsValid (force))
                {
                    toMove.AddForceToRigidBody(force);
                }
                else
                {
                    break;
                }

                yield return wait;
            }
        }

        /// <summary>
        /// Turns by rotateValue degrees about z on every physics step, so the total depends on the
        /// step count: with a 0.02 s step and a duration of 1, the turn is roughly 50 times
        /// rotateValue.
        /// </summary>
        public static IEnumerator ApplyRotation(CustomBehavior toRotate, float rotateValue, float duration, bool returnToIdentyAfterEnd = false)
        {
            var startTime = Time.time;
            float t = 0f;
            while (t <= 1)
            {
                t = (Time.time - startTime) / duration;

                toRotate.transform.Rotate(0, 0, rotateValue);

                yield return wait;
            }

            // The optional ease back to identity uses the same duration and is started on
            // toRotate, so it runs under that behaviour.
            if(returnToIdentyAfterEnd)
                toRotate.StartCoroutine(Magic.Helpers.MagicAnimation.ChangeRotationTo(toRotate.transform, Quaternion.identity, duration));
        }

        /// <summary>
        /// Quaternion.Lerp clamps t, so the final pass with t above 1 sets endRot exactly.
        /// </summary>
        [System.Obsolete("will break rigidbody interpolation because of coroutine fixedupdate not working")]
        public static IEnumerator ChangeRotationTo(CustomBehavior toRot, Quaternion endRot, float timeToRot)
        {
            var startRot = toRot.GetRotation();
            var startTime = Time.time;

            float t = 0f;
            while (t <= 1)
            {
                t = (Time.time - startTime) / timeToRot;

                toRot.SetRotation(Quaternion.Lerp(startRot, endRot, t));

                yield return wait;
            }
        }

        /// <summary>
        /// State carried between ChangeRotationRoutine calls; the first call overwrites startTime
        /// and startRot.
        /// </summary>
        public class ChangeRotationRoutineParameters
        {
            public CustomBehavior toRot;
            public float startTime;
            public Quaternion startRot;
            public Quaternion endRot;
            public float timeToRot;
        }

        /// <summary>
        /// Assume first ratio is 0....
        /// </summary>
        public static void ChangeRotationRoutine(Magic.Helpers.MagicUtility.Handle<float> ratio, object parameters)
        {
            // Bad parameters set ratio straight to 1.
            if (parameters == null || !(parameters is ChangeRotationRoutineParameters))
            {
                ratio.value = 1;
                return;
            }

            var param = parameters as ChangeRotationRoutineParameters;

            if(param.toRot == null)
            {
                ratio.value = 1;
                return;
            }

            // The start state is captured only when ratio is exactly 0; otherwise whatever
            // startRot and startTime the object already holds are used.
            if(ratio.value == 0)
            {
                param.startRot = param.toRot.GetRotation();
                param.startTime = Time.time;
            }

            // rat measures real elapsed time, and Lerp clamps it, so the body rests at endRot
            // after timeToRot even while ratio is still climbing.
            var rat = (Time.time - param.startTime) / param.timeToRot;

            // The ratio step below, with a 0.02 s physics step: timeToRot 0.5 gives 0.02 / max(1,
            // 0.52) = 0.02 per call, so ratio reaches 1 after 50 calls; timeToRot 2 gives 0.02 /
            // 2.02, about 101 calls.
            param.toRot.SetRotation(Quaternion.Lerp(param.startRot, param.endRot, rat));


            // ratio reaches 1 after one second, or on the step that reaches endRot when timeToRot
            // is longer.
            ratio.value += Time.fixedDeltaTime / Mathf.Max(1f, param.timeToRot + Time.fixedDeltaTime);
        }



        /// <summary>
        /// Adds rotateValue as torque on each physics step until duration passes, so the total
        /// grows with the step count.
        /// </summary>
        public static IEnumerator AddTorque(Custom2DController toRotate, float rotateValue, float duration)
        {
            var startTime = Time.time;
            float t = 0f;
            while (t <= 1)
            {
                t = (Time.time - startTime) / duration;

                toRotate.AddTorqueToRigidBody(rotateValue);

                yield return wait;
            }
        }

        /// <summary>
        /// Once per frame, sets the alpha of every slot, or only of slots whose ToString() equals
        /// slotToApply. The clamped Lerp leaves alpha at newAlpha on the last pass.
        /// </summary>
        public static IEnumerator FadeAlphaSkeleton (Spine.Unity.SkeletonAnimator skeleton, float startingAlpha, float newAlpha, float timeToFade, System.Action tolauchAtEnd = null, string slotToApply = "")
        {
            // A missing animator or skeleton skips the fade, but the callback still runs.
            if (skeleton && skeleton.skeleton != null)
            {
                var startTime = Time.time;
                float t = 0f;
                while (t <= 1)
                {
                    t = (Time.time - startTime) / timeToFade;

                    foreach(var slot in skeleton.skeleton.Slots)
                    {
                        if(slotToApply == string.Empty || slot.ToString () == slotToApply)
                            slot.A = Mathf.Lerp(startingAlpha, newAlpha, t);
                    }

                    yield return null;
                }
            }

            if(tolauchAtEnd != null)
            {
                tolauchAtEnd();
            }

        }

        /// <summary>
        /// Unlike the animator overload, a missing graphic ends at once without running the
        /// callback.
        /// </summary>
        public static IEnumerator FadeAlphaSkeleton(Spine.Unity.SkeletonGraphic skeleton, float startingAlpha, float newAlpha, float timeToFade, System.Action tolauchAtEnd = null)
        {
            if (!skeleton)
                yield break;
            
            var startTime = Time.time;
            float t = 0f;
            while (t <= 1)
            {
                t = (Time.time - startTime) / timeToFade;

                // color is a struct, so it is copied, edited and assigned back.
                var newColor = skeleton.color;
                newColor.a = Mathf.Lerp(startingAlpha, newAlpha, t);
                skeleton.color = newColor;

                yield return null;
            }

            if (tolauchAtEnd != null)
            {
                tolauchAtEnd();
            }

        }
        public static IEnumerator UnFreezeAnim (Custom2DController controller2D, float time)
        {
            // WaitForSeconds uses scaled time, so a lower time scale delays the unfreeze.
            yield return new WaitForSeconds(time);

            controller2D.UnFreezeAnimation();
        }

        /// <summary>
        /// Same delay as UnFreezeAnim, but it clears the Frozen flag instead.
        /// </summary>
        public static IEnumerator UnFreezePhysic(Custom2DController controller2D, float time)
        {
            yield return new WaitForSeconds(time);

            controller2D.Frozen = false;
        }


        /// <summary>
        /// Same slot fade as the animator overload, but skeleton is used without a null check.
        /// </summary>
        public static IEnumerator FadeAlphaSkeleton (Spine.Skeleton skeleton, float startingAlpha, float newAlpha, float timeToFade, System.Action tolauchAtEnd = null, string slotToApply = "")
        {
            var startTime = Time.time;
            float t = 0f;
            while (t <= 1)
            {
                t = (Time.time - startTime) / timeToFade;

                foreach(var slot in skeleton.Slots)
                {
                    if(slotToApply == string.Empty || slot.ToString () == slotToApply)
                        slot.A = Mathf.Lerp(startingAlpha, newAlpha, t);
                }

                yield return null;
            }

            if(tolauchAtEnd != null)
            {
                tolauchAtEnd();
            }

        }

        /// <summary>
        /// Sets each skeleton's overall alpha; skeletons is enumerated again on every frame.
        /// </summary>
        public static IEnumerator FadeAlphaSkeleton(System.Collections.Generic.IEnumerable<Spine.Skeleton> skeletons, float startingAlpha, float newAlpha, float timeToFade, System.Action tolauchAtEnd = null)
        {
            var startTime = Time.time;
            float t = 0f;
            while (t <= 1)
            {
                t = (Time.time - startTime) / timeToFade;

                foreach (var skeleton in skeletons)
                {
                    skeleton.A = Mathf.Lerp(startingAlpha, newAlpha, t);
                }

                yield return null;
            }

            if (tolauchAtEnd != null)
            {
                tolauchAtEnd();
            }
        }

        public static IEnumerator ChangeArtSphereIntensity (Magic.Visual.ArtSettingSphere artSphere, AnimationCurve intensityDuringTime, float duration, System.Action toPlayAtEnd = null)
        {
            // A null sphere or curve, or a duration of zero or less, skips everything, including
            // toPlayAtEnd.
            if (artSphere != null && intensityDuringTime != null && duration > 0)
            {
                var startTime = Time.time;
                float t = 0f;
                while (t <= 1)
                {
                    t = (Time.time - startTime) / duration;

                    // The last frame evaluates the curve just past 1, where the curve's wrap
                    // setting decides the final intensity.
                    artSphere.intensity = intensityDuringTime.Evaluate(t);

                    yield return null;
                }

                if (toPlayAtEnd != null)
                {
                    toPlayAtEnd();
                }
            }
        }

        /// <summary>
        /// Alternates the tint between two colours by phase length until totalDuration passes, then
        /// ends on color1.
        /// </summary>
        public static IEnumerator SwitchBetweenColors (Spine.Skeleton spineSkeleton, Color color1, Color color2, float timeInColor1, float timeInColor2, float totalDuration, bool firstIsColor2 = false)
        {
            if(spineSkeleton == null)
                yield break;
            
            //starting with color 1
            bool isColor1 = !firstIsColor2;

            if(isColor1)
                spineSkeleton.SetColor(color1);
            else
                spineSkeleton.SetColor(color2);

            float t = 0f;
            float totalTime = 0f;
            while(totalTime <= totalDuration)
            {
                totalTime += Time.deltaTime;
                t += Time.deltaTime;

                // Phase time restarts at zero on each switch and drops the overshoot: with
                // timeInColor1 at 0.1 and 0.03 s frames, color2 starts on the fourth frame, at
                // 0.12 s.
                if(isColor1)
                {
                    if(t > timeInColor1)
                    {
                        t = 0f;
                        spineSkeleton.SetColor(color2);
                        isColor1 = false;
                    }
                }
                else
                {
                    if(t > timeInColor2)
                    {
                        t = 0f;
                        spineSkeleton.SetColor(color1);
                        isColor1 = true;
                    }
                }

                yield return null;
            }

            spineSkeleton.SetColor(color1);
        }

        /// <summary>
        /// Same timing as SwitchBetweenColors: the first phase applies preset1, the second removes
        /// it, and the preset is removed at the end.
        /// </summary>
        public static IEnumerator IntermitentColors(PixelShaderPresets shaderPresetComp, string preset1, float timeInColor1, float timeInColor2, float totalDuration, bool firstIsColor2 = false)
        {
            if (shaderPresetComp == null)
                yield break;

            //starting with color 1
            bool isColor1 = !firstIsColor2;

            // Starting in the color-2 phase leaves the preset off until that phase ends.
            if (isColor1)
                shaderPresetComp.ApplyChange(preset1, 1f, 1f);

            float t = 0f;
            float totalTime = 0f;
            while (totalTime <= totalDuration)
            {
                totalTime += Time.deltaTime;
                t += Time.deltaTime;

                if (isColor1)
                {
                    if (t > timeInColor1)
                    {
                        t = 0f;
                        shaderPresetComp.RemoveChanges(preset1);
                        isColor1 = false;
                    }
                }
                else
                {
                    if (t > timeInColor2)
                    {
                        t = 0f;
                        shaderPresetComp.ApplyChange(preset1, 1f, 1f);
                        isColor1 = true;
                    }
                }

                yield return null;
            }

            shaderPresetComp.RemoveChanges(preset1);
        }
    }
}
