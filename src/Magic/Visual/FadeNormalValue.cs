/*
 * Fades a material's _BumpAmt from distorsion to zero over the attached particle system's
 * duration, counted from its start delay, and when the system loops restarts the fade after each
 * cycle.
 */
using Magic;
using Magic.Helpers;
using UnityEngine;

namespace Magic.Visual
{
	public class FadeNormalValue : MonoBehaviour
	{
		public Material mat;

		public float distorsion;
		
		private ParticleSystem myParticle;

		public ParticleSystem MyParticle
		{
			get
			{
				if (myParticle == null)
					myParticle = GetComponent<ParticleSystem>();


				return myParticle;
			}
			
			set
			{
				myParticle = value;
			}
		}

		private float duration;

		private float timeRatio;

		private float startTime;

		public float speedMultiplier = 1;

		private bool isLooping;


		// Use this for initialization
		void Start ()
		{
			if (MyParticle)
			{
				duration = MyParticle.main.duration;
				// A zero duration falls back to a ratio of 1, which means a one-second fade and
				// avoids dividing by zero.
				timeRatio = duration != 0.0f ? 1.0f / duration : 1.0f;
				isLooping = MyParticle.main.loop;
			}
		}
		
		private void OnEnable()
		{
			if (MyParticle)
				startTime = Time.time + MyParticle.main.startDelay.constantMax;
		}
		
		// Update is called once per frame
		void Update ()
		{
			if (!MyParticle || !mat)
				return;

			// Before startTime the negative input clamps and holds full distorsion; with duration
			// 2 and speedMultiplier 1 the value reaches 0 two seconds after startTime.
			mat.SetFloat("_BumpAmt", Mathf.SmoothStep(distorsion, 0.0f, (Time.time - startTime) * timeRatio * speedMultiplier));

			if(isLooping)
			{
				if (Time.time - startTime > MyParticle.main.duration + MyParticle.main.startDelay.constantMax)
				{
					startTime = Time.time + MyParticle.main.startDelay.constantMax;
				}
			}
		}
	}
}
