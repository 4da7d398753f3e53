/*
 * Plays a sprite flipbook on the required SpriteRenderer at targetFps. Each visibility enable
 * restarts from frame 0 or a random frame, and playback either loops or stops on the last frame
 * until it is enabled again.
 */
using UnityEngine;

namespace Magic.Visual {
	[RequireComponent(typeof(SpriteRenderer))]
	public class AnimateSprite : UpdateOnVisible {
		[Range(12, 120)]
		public float targetFps = 60f;
		float frameDuration;
		public bool isLoop = true;
		public bool isRandomFrameStart = true;
		public Sprite[] frames = null;
		int currentFrame;
		SpriteRenderer spriteRenderer;
		float nextFrameTime;
		bool isOnceEnded;

		public void Awake() {
			always = false;
			spriteRenderer = GetComponent<SpriteRenderer>();
			OnEnableVisible += OnEnableVisibleAction;
			// Computed once here, so later changes to targetFps have no effect.
			frameDuration = 1 / targetFps;
		}

		/// <summary>
		/// Sets the index without a range check; an index at or beyond the frame count is handled
		/// by the loop or stop rule on the next update.
		/// </summary>
		public void SetToFrame(int frame) {
			currentFrame = frame;
		}

		public override void StartVisible() {
			if (isRandomFrameStart) {
				// Truncation gives frames 0 to Length - 2; the last frame comes up only when
				// Random.value returns exactly 1.
				currentFrame = (int)(Random.value * (frames.Length - 1));
			} else {
				currentFrame = 0;
			}
			nextFrameTime = Time.time;
		}
		void OnEnableVisibleAction() {
			StartVisible();
			isOnceEnded = false;
		}

		public override void UpdateVisible() {
			if (isOnceEnded) {
				return;
			}
			var time = Time.time;
			if (time > nextFrameTime) {
				// Catches up after a late frame: at 60 fps and 0.04 s late, time drops by 0.0167
				// three times before falling below nextFrameTime, so three frames are skipped.
				while (time > nextFrameTime) {
					currentFrame++;
					time -= frameDuration;
				}
				// The next frame is scheduled from the current time, so the fractional leftover is
				// dropped rather than carried over.
				nextFrameTime = Time.time + frameDuration;
			}

			// An overshoot of several frames still restarts at 0 rather than wrapping. In once
			// mode the last sprite shown stays until OnEnableVisibleAction clears isOnceEnded.
			if (currentFrame >= frames.Length) {
				if (isLoop) {
					currentFrame = 0;
				} else {
					isOnceEnded = true;
					return;
				}
			}
			spriteRenderer.sprite = frames[currentFrame];
		}
	}
}
