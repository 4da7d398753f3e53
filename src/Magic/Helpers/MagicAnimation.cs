/*
 * Coroutine helpers that drive Transforms, Rigidbody2D bodies, colors, alphas, material floats,
 * Animator layer weights and CanvasGroup alpha over time, plus a few Animator extension checks.
 * Most coroutines follow one pattern: capture a start value and start time, then on each yielded
 * frame compute a progress t = elapsed / duration and interpolate toward the target. They loop
 * while t <= 1, so the last pass runs with t just above 1, and the clamping Lerp lands exactly on
 * the target. Callers must run these with StartCoroutine; only CrossFadeAlphaCanvasGroup starts
 * its own coroutine, on the MonoBehaviour it extends. The two static yield instructions are shared
 * by every call instead of being created per yield.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Magic.Helpers
{
	public static class MagicAnimation 
	{
		/// <summary>
		/// Yielded by ApplyForce and ApplyTorque so that each step resumes after a physics update;
		/// one shared instance serves every caller.
		/// </summary>
		private static WaitForFixedUpdate wait = new WaitForFixedUpdate();
		/// <summary>
		/// Zero-second realtime wait, yielded in place of null by the FadeAlpha overloads when
		/// realTime is true.
		/// </summary>
		private static WaitForSecondsRealtime waitRealTime = new WaitForSecondsRealtime(0);

		/// <summary>
		/// Exits at once if the animator is missing or layer index has no state with that name,
		/// checked by its hash. Otherwise it waits while the animator speed is zero or negative, so
		/// a state requested while frozen still plays once playback resumes. blend is the
		/// normalized transition duration passed to CrossFade.
		/// </summary>
		public static IEnumerator PlayAnimatorStateWhenPossible(Animator animator, string state, float blend = 0, int index = 0)
		{
			if (!animator || !animator.HasState(index, Animator.StringToHash(state))) yield break;
			while (animator && animator.speed <= 0) yield return null;
			// The animator is checked again because it may have been destroyed during the wait.
			if (animator) animator.CrossFade(state, blend);
		}
		
		/// <summary>
		/// Moves linearly in world space from the position at the first frame to endPos, over
		/// timeToMove seconds of scaled time. For example, with timeToMove 2, one second in gives t
		/// = 0.5, which is halfway.
		/// </summary>
		public static IEnumerator MoveToTarget(Transform toMove, Vector3 endPos, float timeToMove, bool destroyAtEnd = false)
		{
			Vector3 startPos = toMove.position;
			float startTime = Time.time;
			float t = 0.0f;
		
			while(t <= 1.0f)
			{
				// A zero duration makes t infinite, and Vector3.Lerp clamps it to 1, so the object
				// snaps to endPos on the first frame and the loop ends.
				t = timeToMove == 0 ? float.PositiveInfinity : (Time.time - startTime) / timeToMove;

				toMove.position = Vector3.Lerp(startPos, endPos, t);
				yield return null;
			}
			
			// Runs only after the final pass has placed the object at endPos.
			if(destroyAtEnd) Object.Destroy(toMove.gameObject);
		}
		
		/// <summary>
		/// Tweens a single world axis. The other two axes are reread from the current position
		/// every frame, so other movement on those axes is kept rather than overwritten.
		/// </summary>
		public static IEnumerator ChangeCoordinateTo(Transform toMove, float endPos, float timeToMove, MagicMath.Coordinate coordinate)
		{
			Vector3 startPos = toMove.position;
			float startTime = Time.time;
			float t = 0.0f;
		
			while(t <= 1.0f)
			{
				t = (Time.time - startTime) / timeToMove;

				// A coordinate value that matches no case moves nothing, but the loop still runs
				// for the full duration.
				switch (coordinate)
				{
					case MagicMath.Coordinate.x:
						toMove.position = new Vector3(Mathf.Lerp(startPos.x, endPos, t), toMove.position.y, toMove.position.z);
						break;
					case MagicMath.Coordinate.y:
						toMove.position = new Vector3(toMove.position.x, Mathf.Lerp(startPos.y, endPos, t), toMove.position.z);
						break;
					case MagicMath.Coordinate.z:
						toMove.position = new Vector3(toMove.position.x, toMove.position.y, Mathf.Lerp(startPos.z, endPos, t));
						break;
				}

				yield return null;
			}
		}
		
		/// <summary>
		/// Applies Mathf.SmoothStep to each component, which clamps ratio to 0..1 and eases in and
		/// out. For example, ratio 0.25 gives 3(0.0625) - 2(0.015625) = 0.15625 of the way from
		/// origin to target.
		/// </summary>
		public static Vector3 SmoothStep(Vector3 origin, Vector3 target, float ratio)
		{
			Vector3 ret;
			ret.x = Mathf.SmoothStep(origin.x, target.x, ratio);
			ret.y = Mathf.SmoothStep(origin.y, target.y, ratio);
			ret.z = Mathf.SmoothStep(origin.z, target.z, ratio);
			return ret;
		}

		/// <summary>
		/// Same per-component ease as the Vector3 overload, for x and y only.
		/// </summary>
		public static Vector2 SmoothStep(Vector2 origin, Vector2 target, float ratio)
		{
			Vector2 ret;
			ret.x = Mathf.SmoothStep(origin.x, target.x, ratio);
			ret.y = Mathf.SmoothStep(origin.y, target.y, ratio);
			return ret;
		}
		
		/// <summary>
		/// The start rotation is captured when the coroutine first runs. Quaternion.Lerp clamps t,
		/// so the last pass sets exactly endRot.
		/// </summary>
		public static IEnumerator ChangeRotationTo(Transform toRot, Quaternion endRot, float timeToRot)
		{
			Quaternion startRot = toRot.rotation;
			float startTime = Time.time;
			float t = 0.0f;
		
			while(t <= 1.0f)
			{
				t = (Time.time - startTime) / timeToRot;

				toRot.rotation = Quaternion.Lerp(startRot, endRot, t);
				yield return null;
			}
		}

		/// <summary>
		/// Lerps from the given startRot, not from the current rotation, so the object jumps to
		/// startRot on the first frame if the two differ.
		/// </summary>
		public static IEnumerator ChangeRotationTo(Transform toRot, Quaternion endRot, float timeToRot, Quaternion startRot)
		{
			float startTime = Time.time;
			float t = 0.0f;
		
			while(t <= 1.0f)
			{
				t = (Time.time - startTime) / timeToRot;

				toRot.rotation = Quaternion.Lerp(startRot, endRot, t);
				yield return null;
			}
		}

		/// <summary>
		/// Without a curve, the scale lerps linearly and clamped to endScale. With a curve, the
		/// scale is start + curve(t) * (end - start), and the curve value is not clamped. A curve
		/// value of 1.2 at t = 0.5 overshoots the target by 20% of the change, and the final scale
		/// is whatever the curve gives at the last t, which is just above 1.
		/// </summary>
		public static IEnumerator ChangeScaleTo(Transform toScale, Vector3 endScale, float timeToChange, AnimationCurve curveToFollow = null)
		{
			Vector3 startScale = toScale.localScale;
			float startTime = Time.time;
			float t = 0.0f;
		
			while(t <= 1.0f)
			{
				t = (Time.time - startTime) / timeToChange;
				if (curveToFollow != null)
				{
					// The delta depends only on captured values, so it is the same every frame.
					var refVector = endScale - startScale;
					toScale.localScale = startScale + curveToFollow.Evaluate(t) * refVector;
				}
				else toScale.localScale = Vector3.Lerp(startScale, endScale, t);
				yield return null;
			}
		}

		/// <summary>
		/// Progress grows only on frames where the condition holds, so the tween pauses while the
		/// condition is false and resumes from the same point later. A null condition counts as
		/// always true. Elapsed time is accumulated from scaled deltaTime.
		/// </summary>
		public static IEnumerator ChangeScaleToWithCondition(Transform toScale, Vector3 endScale, float timeToChange, AnimationCurve curveToFollow = null, System.Func<bool> condition = null)
		{
			Vector3 startScale = toScale.localScale;
			float time = 0;
			float t = 0.0f;
		
			while (t <= 1.0f)
			{
				if (condition == null || condition.Invoke())
				{
					// t is computed before this frame's delta is added, so the first applied frame
					// uses t = 0, which is startScale.
					t = (time) / timeToChange;
					if (curveToFollow != null)
					{
						var refVector = endScale - startScale;
						toScale.localScale = startScale + curveToFollow.Evaluate(t) * refVector;
					}
					else toScale.localScale = Vector3.Lerp(startScale, endScale, t);
					time += Time.deltaTime;
				}
				
				yield return null;
			}
		}
		
		/// <summary>
		/// Tweens a float through the handle's value member, so any code holding the same handle
		/// sees each intermediate value. The curve option works as in ChangeScaleTo: start +
		/// curve(t) * (end - start), without clamping.
		/// </summary>
		public static IEnumerator ChangeValueTo(MagicUtility.Handle<float> toChange, float endValue, float timeToChange, AnimationCurve curveToFollow = null)
		{
			float start = toChange.value;
			float startTime = Time.time;
			float t = 0.0f;
		
			while(t <= 1.0f)
			{
				t = (Time.time - startTime) / timeToChange;
				if (curveToFollow != null)
				{
					var refVector = endValue - start;
					toChange.value = start + curveToFollow.Evaluate(t) * refVector;
				}
				else toChange.value = Mathf.Lerp(start, endValue, t);
				yield return null;
			}
		}
		
		/// <summary>
		/// Uses the given startScale instead of the current scale, so the first frame sets the
		/// scale from startScale.
		/// </summary>
		public static IEnumerator ChangeScaleTo(Transform toScale, Vector3 endScale, float timeToChange, Vector3 startScale, AnimationCurve curveToFollow = null)
		{
			float startTime = Time.time;
			float t = 0.0f;
		
			while(t <= 1.0f)
			{
				t = (Time.time - startTime) / timeToChange;
				if (curveToFollow != null)
				{
					var refVector = endScale - startScale;
					toScale.localScale = startScale + curveToFollow.Evaluate(t) * refVector;
				}
				else toScale.localScale = Vector3.Lerp(startScale, endScale, t);
				yield return null;
			}
		}
		
		/// <summary>
		/// Adds a force on every physics step for duration seconds of scaled time. A duration of
		/// zero or less applies nothing. The loop stops early if the body is destroyed or
		/// MagicGeometry.IsValid rejects the force.
		/// </summary>
		public static IEnumerator ApplyForce(Rigidbody2D toMove, Vector2 force, float duration, AnimationCurve forceCurve = null)
		{
			float startTime = Time.time;
			float t = 0f;
			Vector2 initialForce = force;
			while (t <= 1 && duration > 0)
			{
				t = (Time.time - startTime) / duration;
				// The curve scales the initial force only when it has keys and t is a number.
				// Otherwise the force from the previous step, which starts as the initial force,
				// is applied unchanged.
				if (forceCurve != null && forceCurve.keys.Count() > 0 && forceCurve.length > 0 && !float.IsNaN(t))
					force = initialForce * forceCurve.Evaluate(t);
				if (toMove && MagicGeometry.IsValid(force)) toMove.AddForce(force);
				else break;
				yield return wait;
			}
		}

		/// <summary>
		/// Adds the same torque on every physics step until duration seconds of scaled time have
		/// passed.
		/// </summary>
		public static IEnumerator ApplyTorque(Rigidbody2D toRotate, float torqueValue, float duration)
		{
			float startTime = Time.time;
			float t = 0;

			while (t <= 1)
			{
				t = (Time.time - startTime) / duration;
				
				toRotate.AddTorque(torqueValue);
				yield return wait;
			}
		}
		
        /// <summary>
        /// Fades only the alpha. Both Lerp endpoints reuse each renderer's current RGB, so colors
        /// are kept. With realTime, unscaledTime drives the fade, so it still progresses when
        /// timeScale is 0. The object is deactivated after the last pass.
        /// </summary>
        public static IEnumerator FadeAlpha(IEnumerable<SpriteRenderer> renderers, float startingAlpha, float newAlpha, float timeToFade,
            GameObject desactivateAtEnd, bool realTime = false)
        {
            float startTime = realTime ? Time.unscaledTime : Time.time;
            float t = 0;
            while (t <= 1)
            {
                // For example, with timeToFade 0.5, 0.25 seconds in gives t = 0.5, so fading alpha
                // 1 to 0 sets 0.5.
                t = ((realTime ? Time.unscaledTime : Time.time) - startTime) / timeToFade;
                foreach (var spr in renderers)
                {
                    spr.color = Color.Lerp(new Color(spr.color.r, spr.color.g, spr.color.b, startingAlpha),
                        new Color(spr.color.r, spr.color.g, spr.color.b, newAlpha), t);
                }

                yield return realTime ? waitRealTime : null;
            }

            if (desactivateAtEnd) desactivateAtEnd.SetActive(false);
        }

        /// <summary>
        /// Blinks between two colors, holding color1 for timeInColor1 and color2 for timeInColor2,
        /// until totalDuration of scaled time has accumulated. When it ends, it always leaves
        /// color1, whatever phase it was in.
        /// </summary>
        public static IEnumerator SwitchBetweenColors(Image renderer, Color color1, Color color2, float timeInColor1,
            float timeInColor2, float totalDuration, bool firstIsColor2 = false)
        {
            bool isColor1 = !firstIsColor2;
            if (isColor1) renderer.color = color1;
            else renderer.color = color2;

            float t = 0;
            float totalTime = 0;
            
            while (totalTime <= totalDuration)
            {
                totalTime += Time.deltaTime;
                // On each switch, t is reset to 0 and any time past the threshold is dropped. With
                // timeInColor1 0.2 and frames of 0.05, color1 holds until t reaches 0.25, the
                // first value above 0.2.
                t += Time.deltaTime;
                if (isColor1)
                {
                    if (t > timeInColor1)
                    {
                        t = 0;
                        renderer.color = color2;
                        isColor1 = false;
                    }
                }
                else if (t > timeInColor2)
                {
                    t = 0;
                    renderer.color = color1;
                    isColor1 = true;
                }
                
                yield return null;
            }
            
            renderer.color = color1;
        }
        
        /// <summary>
        /// Ping-pongs smoothly: each leg blends over timeSwitching seconds, then reverses
        /// direction. It runs until totalDuration of scaled time has passed and then sets color1.
        /// </summary>
        public static IEnumerator SwitchSmoothBetweenColors(Image renderer, Color color1, Color color2, float timeSwitching,
            float totalDuration, bool firstIsColor2 = false)
        {
            bool isColor1 = !firstIsColor2;
            if (isColor1) renderer.color = color1;
            else renderer.color = color2;

            float t = 0;
            float totalTime = 0;
            
            while (totalTime <= totalDuration)
            {
                totalTime += Time.deltaTime;
                t += Time.deltaTime;
                if (isColor1)
                {
                    // Color.Lerp clamps the ratio. For example, with timeSwitching 0.5, t = 0.25
                    // gives an even mix of color1 and color2.
                    renderer.color = Color.Lerp(color1, color2, t/timeSwitching);
                    if (t > timeSwitching)
                    { 
                        t = 0;
                        // Setting the exact end color at the switch removes any leftover partial
                        // blend before the next leg starts.
                        renderer.color = color2;
                        isColor1 = false;
                    }
                }
                else 
                {
                    renderer.color = Color.Lerp(color2, color1, t/timeSwitching);
                    if (t > timeSwitching)
                    {
                        t = 0;
                        renderer.color = color1;
                        isColor1 = true;
                    }
                }
                
                yield return null;
            }
            
            renderer.color = color1;
        }

        /// <summary>
        /// Same blinking logic as the Image overload, applied to a SpriteRenderer.
        /// </summary>
        public static IEnumerator SwitchBetweenColors(SpriteRenderer renderer, Color color1, Color color2, float timeInColor1,
            float timeInColor2, float totalDuration, bool firstIsColor2 = false)
        {
            bool isColor1 = !firstIsColor2;
            if (isColor1) renderer.color = color1;
            else renderer.color = color2;

            float t = 0;
            float totalTime = 0;
            
            while (totalTime <= totalDuration)
            {
                totalTime += Time.deltaTime;
                t += Time.deltaTime;
                if (isColor1)
                {
                    if (t > timeInColor1)
                    {
                        t = 0;
                        renderer.color = color2;
                        isColor1 = false;
                    }
                }
                else if (t > timeInColor2)
                {
                    t = 0;
                    renderer.color = color1;
                    isColor1 = true;
                }
                
                yield return null;
            }
            
            renderer.color = color1;
        }

        public static IEnumerator FadeAlpha(IEnumerable<Image> renderers, float startingAlpha, float newAlpha,
			float timeToFade,
			GameObject desactivateAtEnd = null, System.Action todoAtEnd = null, bool realTime = false)
        {
            if (renderers != null && renderers.Count() > 0)
            {
                float startTime = realTime ? Time.unscaledTime : Time.time;
                float t = 0;

                while (t <= 1)
                {
                    foreach (Image spr in renderers)
                    {
                        // Destroyed Images are skipped, and t is computed only while processing a
                        // live one.
                        if (!spr) continue;
                        t = ((realTime ? Time.unscaledTime : Time.time) - startTime) / timeToFade;
                        spr.color = Color.Lerp(new Color(spr.color.r, spr.color.g, spr.color.b, startingAlpha),
                            new Color(spr.color.r, spr.color.g, spr.color.b, newAlpha), t);
                    }

                    yield return realTime ? waitRealTime : null;
                }
            }

            if (desactivateAtEnd) desactivateAtEnd.SetActive(false);
            // The callback runs after the optional deactivation.
            todoAtEnd?.Invoke();
        }

		/// <summary>
		/// Same alpha-only fade as the Image overload, for Text components, without an end
		/// callback.
		/// </summary>
		public static IEnumerator FadeAlpha(IEnumerable<Text> renderers, float startingAlpha, float newAlpha,
			float timeToFade,
			GameObject desactivateAtEnd = null, bool realTime = false)
        {
            if (renderers != null && renderers.Count() > 0)
            {
                float startTime = realTime ? Time.unscaledTime : Time.time;
                float t = 0;

                while (t <= 1)
                {
                    foreach (Text spr in renderers)
                    {
                        if (!spr) continue;
                        t = ((realTime ? Time.unscaledTime : Time.time) - startTime) / timeToFade;
                        spr.color = Color.Lerp(new Color(spr.color.r, spr.color.g, spr.color.b, startingAlpha),
                            new Color(spr.color.r, spr.color.g, spr.color.b, newAlpha), t);
                    }

                    yield return realTime ? waitRealTime : null;
                }
            }

            if (desactivateAtEnd) desactivateAtEnd.SetActive(false);
        }

		/// <summary>
		/// Fades the alpha of material.color on each renderer. Reading Renderer.material gives that
		/// renderer its own material instance, so other renderers that share the asset are not
		/// affected.
		/// </summary>
		public static IEnumerator FadeAlpha(IEnumerable<Renderer> renderers, float startingAlpha, float newAlpha,
			float timeToFade,
			GameObject desactivateAtEnd = null, bool realTime = false)
        {
            if (renderers != null && renderers.Count() > 0)
            {
                float startTime = realTime ? Time.unscaledTime : Time.time;
                float t = 0;

                while (t <= 1)
                {
                    foreach (var spr in renderers)
                    {
                        t = ((realTime ? Time.unscaledTime : Time.time) - startTime) / timeToFade;
                        spr.material.color = Color.Lerp(
                            new Color(spr.material.color.r, spr.material.color.g, spr.material.color.b,
                                startingAlpha),
                            new Color(spr.material.color.r, spr.material.color.g, spr.material.color.b, newAlpha), t);
                    }

                    yield return realTime ? waitRealTime : null;
                }
            }

            if (desactivateAtEnd) desactivateAtEnd.SetActive(false);
        }

        /// <summary>
        /// Lerps the float shader property paramID on the given material over scaled time, clamped
        /// to newAlpha at the end. A null material ends at once.
        /// </summary>
        public static IEnumerator FadeMatParam(Material mat, float startingAlpha, float newAlpha,
            float timeToFade, int paramID)
        {
            if (mat)
            {
                float startTime = Time.time;
                float t = 0;

                while (t <= 1)
                {
                    t = (Time.time - startTime) / timeToFade;
                    mat.SetFloat(paramID, Mathf.Lerp(startingAlpha, newAlpha, t));
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Single-Text form of the alpha fade. The color's RGB is kept, and the realTime option
        /// works as in the collection overloads.
        /// </summary>
        public static IEnumerator FadeAlpha(Text txt, float startingAlpha, float newAlpha, float timeToFade,
            GameObject desactivateAtEnd = null, bool realTime = false)
        {
            float startTime = realTime ? Time.unscaledTime : Time.time;
            float t = 0;

            while (t <= 1)
            {
                t = ((realTime ? Time.unscaledTime : Time.time) - startTime) / timeToFade;
                txt.color = Color.Lerp(new Color(txt.color.r, txt.color.g, txt.color.b, startingAlpha),
                    new Color(txt.color.r, txt.color.g, txt.color.b, newAlpha), t);

                yield return realTime ? waitRealTime : null;
            }

            if (desactivateAtEnd) desactivateAtEnd.SetActive(false);
        }

		/// <summary>
		/// Lerps one layer's weight from its current value to newWeight. If the weight already
		/// equals newWeight, the coroutine ends without waiting. For example, going from 0 to 1
		/// over 0.5 seconds gives a weight of 0.5 after 0.25 seconds.
		/// </summary>
		public static IEnumerator ChangeLayerWeight(Animator animator, int layer, float newWeight, float timeToFade)
		{
			float startTime = Time.time;
			float t = 0;
			float startingWeight = animator.GetLayerWeight(layer);
			if(startingWeight != newWeight)
			{
				while (t <= 1)
				{
					t = (Time.time - startTime) / timeToFade;
					animator.SetLayerWeight(layer, Mathf.Lerp(startingWeight, newWeight, t));
					yield return null;
				}
			}
		}
		
		/// <summary>
		/// Linear search of the supplied parameter array by name. A null array returns false.
		/// </summary>
		public static bool HasParameter(this Animator animator, AnimatorControllerParameter[] animatorParams,
			string paramName)
		{
			if (animatorParams == null) return false;
			foreach (var t in animatorParams)
			{
				if (t.name == paramName) return true;
			}

			return false;
		}

		/// <summary>
		/// Linear search of the supplied parameter array by name hash, as produced by
		/// Animator.StringToHash.
		/// </summary>
		public static bool HasParameter(this Animator animator, AnimatorControllerParameter[] animatorParams, int paramName)
		{
			foreach (var t in animatorParams)
			{
				if (t.nameHash == paramName) return true;
			}

			return false;
		}
		
		/// <summary>
		/// Fires the trigger, then resets it after duration seconds of scaled time, so a trigger
		/// the state machine never consumed does not stay set.
		/// </summary>
		public static IEnumerator SetTriggerAndReset(this Animator anim, string paramName, float duration)
		{
			anim.SetTrigger(paramName);
			yield return new WaitForSeconds(duration);
			anim.ResetTrigger(paramName);
		}
		
		/// <summary>
		/// Waits in two phases: first until the layer's current state matches stateName, then until
		/// it no longer matches, and only then calls toLaunch. If the state is never entered, the
		/// action never runs. A null action ends the coroutine at once.
		/// </summary>
		public static IEnumerator LaunchAtEndOfAnim(this Animator anim, string stateName, System.Action toLaunch, int layer = 0)
		{
			if (toLaunch != null)
			{
				while (!anim.GetCurrentAnimatorStateInfo(layer).IsName(stateName))
				{
					yield return null;
				}

				while (anim.GetCurrentAnimatorStateInfo(layer).IsName(stateName))
				{
					yield return null;
				}

				toLaunch();
			}
		}
		
        /// <summary>
        /// Faire un fade pour changer l'alpha d'un canvas group
        /// </summary>
        public static Coroutine CrossFadeAlphaCanvasGroup(this MonoBehaviour me, CanvasGroup canvasGrp, float alpha, float fadeDuration,
                bool unscaleTime = false, GameObject desactivateAtEnd = null)
                => me.StartCoroutine(CrossFadeAlphaCanvasGroupCoroutine(canvasGrp, alpha, fadeDuration, unscaleTime, desactivateAtEnd));

        /// <summary>
        /// Coroutine pour faire un fade sur le canvas d'un groupe
        /// </summary>
        static IEnumerator CrossFadeAlphaCanvasGroupCoroutine(CanvasGroup canvasGrp, float alpha, float fadeDuration,
                bool unscaleTime, GameObject desactivateAtEnd)
        {
            // A missing CanvasGroup ends the coroutine without deactivating anything.
            if (!canvasGrp)
                yield break;
            float t = 0;
            float startTime = unscaleTime ? Time.unscaledTime : Time.time;
            // The starting alpha is captured once. For example, fading from 1 to 0 over 2 seconds
            // gives alpha 0.75 after 0.5 seconds.
            float startValue = canvasGrp.alpha;

            //Tant qu'on a pas fini le fade
            while (t <= 1)
            {
                // The yield comes first, so the first alpha change happens on the next frame
                // rather than the frame of the call.
                yield return null;

                       
                //On évite de travailler si le temps est basé sur le temps du monde et que ce dernier est mis en pause
                if (!unscaleTime && Time.timeScale == 0)
                    continue;

                //On avance dans le fade
                t = ((unscaleTime ? Time.unscaledTime : Time.time) - startTime) / fadeDuration;

                //Changement de l'alpha
                canvasGrp.alpha = Mathf.Lerp(startValue, alpha, t);
            }

            //On s'assure que l'alpha est bon
            canvasGrp.alpha = alpha;

            //Si on veux désactiver l'objet à la fin
            if (desactivateAtEnd)
                desactivateAtEnd.SetActive(false);
        }
	}
}
