/*
 * This PlayMaker action blends lava between its two states over durationTransition seconds. On
 * entry it picks GoingHot or GoingCold. Each update passes a smoothstepped progress from 0 to 1 to
 * that method, which sets the mesh colour alpha and the scroller speed multiplier. When the time
 * is up it applies the final value and finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Magic.Visual;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/LD")]
	[Tooltip("Change Lava State Fluid / Rock")]
	[RequireComponent(typeof(LavaScroller))]
	[RequireComponent(typeof(UpdateMeshBuilderV3))]
	public class LavaActivable : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The Lava GameObject to activate/deactivate.")]
		public FsmOwnerDefault target;
		[RequiredField]
		[Tooltip("Check to activate, uncheck to deactivate Game Object.")]
		public FsmBool activate;
		public float durationTransition;
		float endingTimeBlend, startTimeBlend, durationTransitionInv;
		MeshBuilderV3 mb;
		float fromAlpha;
		LavaScroller lavaScroller;
		System.Action<float> Transiting;

		public override void Reset()
		{
			target = null;
			activate = true;
		}

		public override void Awake()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(target);
			mb = go.GetComponent<MeshBuilderV3>();
			lavaScroller = go.GetComponent<LavaScroller>();
			// The inverse duration is cached once in Awake, so changing durationTransition later
			// does not change the blend speed.
			durationTransitionInv = 1f / durationTransition;
		}

		public override void OnEnter()
		{
			endingTimeBlend = Time.time + durationTransition;
			startTimeBlend = Time.time;
			if (activate.Value)
				Transiting = GoingHot;
			else
				Transiting = GoingCold;
		}

		public override void OnUpdate()
		{
			// After the end time, a blend of exactly 1 is applied before Finish, so the end state
			// does not depend on the last frame's timing.
			if (Time.time > endingTimeBlend)
			{
				Transiting(1);
				Finish();
			}
			else
				Transiting(Mathf.SmoothStep(0, 1, (Time.time - startTimeBlend) * durationTransitionInv));
		}

		void GoingHot(float blend)
		{
			mb.myColor = new UnityEngine.Color(mb.myColor.r, mb.myColor.g, mb.myColor.b, blend);
			lavaScroller.speedMultiply = blend;
		}

		void GoingCold(float blend)
		{
			// Inverts the blend, for example 0.25 becomes 0.75, so alpha and speed fall from 1 to
			// 0 while cooling.
			blend = (blend * -1) + 1;
			mb.myColor = new UnityEngine.Color(mb.myColor.r, mb.myColor.g, mb.myColor.b, blend);
			lavaScroller.speedMultiply = blend;
		}
	}
}
