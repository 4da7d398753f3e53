/*
 * Runs the states of a single lava column piece. A piece starts as "Lava" and begins stoning on a
 * Stoned message. Once stone, it falls when its parent is no longer linked. It ends in "Exploding"
 * and then "Hide" when hit, when its fall time runs out, or when it starts falling during the
 * group's move-out. The group's Initialize state sends every piece back to "Lava". The states
 * share the piece's animationTime, animationSpeed and endMatParams for its animation helpers.
 */
using System;
using UnityEngine;
using Magic.StateMachine;

/// <summary>
/// Registers the six item states. The destroying state is named "Exploding" and the hidden state
/// "Hide", and ResetStateMachine returns the machine to "Lava".
/// </summary>
public class LavaToStoneItemStatemachine: StateMachine
	{
		//Ref
		public LavaToStoneItem lavaItem;
		
		//State
		public Lava_LavaToStoneItemState  lava_LavaToStoneItemState = new Lava_LavaToStoneItemState ();
		public Stoning_LavaToStoneItemState stoning_LavaToStoneItemState = new Stoning_LavaToStoneItemState ();
		public Stone_LavaToStoneItemState stone_LavaToStoneItemState = new Stone_LavaToStoneItemState ();
		public Falling_LavaToStoneItemState falling_LavaToStoneItemState = new Falling_LavaToStoneItemState ();
		public Destroying_LavaToStoneItemState destroying_LavaToStoneItemState = new Destroying_LavaToStoneItemState ();
		public Hidden_LavaToStoneItemState hidden_LavaToStoneItemState = new Hidden_LavaToStoneItemState ();
		
		public override void DoItOnlyOnce ()
		{
			base.DoItOnlyOnce ();	
			
			cheapStateMachine = true;
			
			// ref init
			if(lavaItem == null)
				lavaItem = GetComponent<LavaToStoneItem>();
			
			// add states to this statemachine
			rootState.AddChild (lava_LavaToStoneItemState , "Lava");
			rootState.AddChild (stoning_LavaToStoneItemState, "Stoning");
			rootState.AddChild (stone_LavaToStoneItemState, "Stone");
			rootState.AddChild (falling_LavaToStoneItemState , "Falling");
			rootState.AddChild (destroying_LavaToStoneItemState , "Exploding");
			rootState.AddChild (hidden_LavaToStoneItemState , "Hide");
			
		}
		public override void ResetStateMachine ()
		{
			base.ResetStateMachine ();
			InitStateMachine ("Lava");
		}
		
		public override void StartStateMachine ()
		{
			
			base.StartStateMachine ();
			
		}
		
		/// <summary>
		/// Fills lavaItem from the same GameObject. It links the piece back to this machine only
		/// when the piece has no machine yet.
		/// </summary>
		public void Reset ()
		{
			if (lavaItem == null)
				lavaItem = GetComponent<LavaToStoneItem> ();
			
			if (lavaItem && lavaItem.statemachine == null)
				lavaItem.statemachine = this;
		}
	}
	
	public class LavaToStoneItemState : State
	{
		//Ref
		protected LavaToStoneItemStatemachine lavaToStoneItemStatemachine;
		protected LavaToStoneItem lavaItem;
		
		/// <summary>
		/// The typed machine is resolved from StateMachine on the first read and then cached; it
		/// stays null for any other machine type.
		/// </summary>
		protected LavaToStoneItemStatemachine LavaToStoneItemStatemachine
		{
			get 
			{
				if (lavaToStoneItemStatemachine == null  && StateMachine is LavaToStoneItemStatemachine)
					lavaToStoneItemStatemachine = StateMachine as LavaToStoneItemStatemachine;
				return lavaToStoneItemStatemachine ;
			}
			set { lavaToStoneItemStatemachine = value; }
		}
		public override void Init ()
		{
			lavaItem = LavaToStoneItemStatemachine.lavaItem;
			base.Init ();
		}
	}
	/// <summary>
	/// Once the piece is initialized, this state restores its lava look and then keeps animating
	/// the material. A Stoned message starts stoning, and a hit is ignored.
	/// </summary>
	public class Lava_LavaToStoneItemState : LavaToStoneItemState
	{
		
		bool initDone;
		
		public Lava_LavaToStoneItemState ()
		{
			
		}
		
		public override void Enter ()
		{
			// initDone is cleared on every entry, so LavaInit runs on the first initialized update
			// after each return to lava.
			initDone = false;
			
			base.Enter ();
			
		}
		private void LavaInit ()
		{
			initDone = true;
			lavaItem.rend.transform.localPosition = Vector3.zero;
			lavaItem.rend.transform.localRotation = Quaternion.identity;
			lavaItem.rend.enabled = true;
			lavaItem.EnableCollidersFromThis (false);
			lavaItem.isLinkedToTheRoot = true;
			lavaItem.animationTime = 0;
			// Start and end material params are both 1, the lava value, so the material holds
			// steady until Stoning sets endMatParams to 2.
			lavaItem.startMatParams = lavaItem.endMatParams = 1;
			
			//we scale to 1 the mat params, it's the state of lava
			lavaItem.AnimateMaterial (1);
		}
		public override void UpdateState ()
		{
			if (lavaItem.wasInit) {
				
				if (!initDone)
					LavaInit ();
				else {
					lavaItem.AnimateMaterial (Time.deltaTime);
				}
			}
			base.UpdateState ();
		}
		public override void ReceiveMessage (Enum enumValue, object value = null)
		{
			base.ReceiveMessage (enumValue, value);
			switch ((LavaToStoneItemMessage)enumValue)
			{
			case LavaToStoneItemMessage.hit :
				break;
			case LavaToStoneItemMessage.Stoned :
				StateMachine.TransitionTo ("Stoning");
				break;
			}
		}
	}
	/// <summary>
	/// Blends the material toward the stone value 2, enables the colliders and lets the piece carry
	/// a corner trigger. When the blend ends the piece moves to "Stone", and a hit explodes it.
	/// </summary>
	public class Stoning_LavaToStoneItemState : LavaToStoneItemState
	{
		public Stoning_LavaToStoneItemState ()
		{
			
		}
		
		public override void Enter ()
		{
			//we init parameters
			lavaItem.isSupportingCornerTrigger = true;
			lavaItem.animationTime = 0;
			// 1/0.15 is about 6.67 per second, so if animationTime advances by speed times delta
			// it reaches 1 after 0.15 s.
			lavaItem.animationSpeed = 1.0f / 0.15f;
			lavaItem.EnableCollidersFromThis (true);
			lavaItem.endMatParams = 2;
			
			base.Enter ();
		}
		public override void UpdateState ()
		{
			lavaItem.AnimateMaterial (Time.deltaTime);
			if (lavaItem.IsAnimationEnded ()) {
				StateMachine.TransitionTo ("Stone");
			}
			base.UpdateState ();
		}
		public override void Exit ()
		{
			// Exit passes a full one-second step instead of deltaTime, so the blend finishes even
			// when a hit cuts the state short.
			lavaItem.AnimateMaterial (1);
			
			base.Exit ();
		}
		public override void ReceiveMessage (Enum enumValue, object value = null)
		{
			base.ReceiveMessage (enumValue, value);
			
			switch ((LavaToStoneItemMessage)enumValue)
			{
			case LavaToStoneItemMessage.hit :
				StateMachine.TransitionTo ("Exploding");
				break;
			case LavaToStoneItemMessage.Stoned :
				break;
			}
		}
	}
	/// <summary>
	/// Stays solid and explodes on a hit. Each update it checks IsParentNotlinked and switches to
	/// "Falling" when that returns true.
	/// </summary>
	public class Stone_LavaToStoneItemState : LavaToStoneItemState
	{
		public Stone_LavaToStoneItemState ()
		{
			
		}
		
		public override void Enter ()
		{
			lavaItem.animationTime = 0;
			lavaItem.animationSpeed = 1.0f / 0.15f;
			lavaItem.EnableCollidersFromThis (true);
			lavaItem.endMatParams = 2;
			
			base.Enter ();
		}
		
		public override void UpdateState ()
		{
			if (lavaItem.IsParentNotlinked ())
				StateMachine.TransitionTo ("Falling");
			
			base.UpdateState ();
		}
		public override void ReceiveMessage (Enum enumValue, object value = null)
		{
			base.ReceiveMessage (enumValue, value);
			
			switch ((LavaToStoneItemMessage)enumValue)
			{
			case LavaToStoneItemMessage.hit :
				StateMachine.TransitionTo ("Exploding");
				break;
			case LavaToStoneItemMessage.Stoned :
				break;
			}
		}
	}
	/// <summary>
	/// Marks the piece falling, unlinks it and turns on brownianMotion. It explodes when
	/// fallingDuration has passed or on a hit. If the group is already moving out, it explodes at
	/// once and base.Enter is skipped.
	/// </summary>
	public class Falling_LavaToStoneItemState : LavaToStoneItemState
	{
		public Falling_LavaToStoneItemState ()
		{
			
		}
		
		public override void Enter ()
		{
			lavaItem.isFalling = true;
			lavaItem.isLinkedToTheRoot = false;
			lavaItem.brownianMotion.enabled = true;
			lavaItem.animationTime = 0;
			lavaItem.animationSpeed = 1.0f / lavaItem.fallingDuration;
			
			if (lavaItem.myLavaToStoneGroup.isMoveOut)
			{
				StateMachine.TransitionTo ("Exploding");
				return;
			}
			
			base.Enter ();
		}
		
		public override void UpdateState ()
		{
			if (lavaItem.IsAnimationEnded ()) {
				StateMachine.TransitionTo ("Exploding");
			}
			base.UpdateState ();
		}
		public override void Exit ()
		{
			// Clearing isFalling here matters because the group's Stone state waits until no piece
			// is falling before it moves out.
			lavaItem.isFalling = false;
			lavaItem.brownianMotion.enabled = false;
			base.Exit ();
		}
		public override void ReceiveMessage (Enum enumValue, object value = null)
		{
			base.ReceiveMessage (enumValue, value);
			
			switch ((LavaToStoneItemMessage)enumValue)
			{
			case LavaToStoneItemMessage.hit :
				StateMachine.TransitionTo ("Exploding");
				break;
			case LavaToStoneItemMessage.Stoned :
				break;
			}
		}
	}
	/// <summary>
	/// Spawns the destroy FX, then hides the piece, unlinks it and disables its colliders. It moves
	/// to "Hide" when its animation ends.
	/// </summary>
	public class Destroying_LavaToStoneItemState : LavaToStoneItemState
	{
		public Destroying_LavaToStoneItemState ()
		{
			
		}
		
		public override void Enter ()
		{
			
			FxSpawner.SpawnFx (lavaItem.fxOnDestroy, lavaItem.transform.position, Quaternion.identity);
			// One chained assignment sets rend.enabled, isLinkedToTheRoot and
			// isSupportingCornerTrigger all to false.
			lavaItem.rend.enabled = lavaItem.isLinkedToTheRoot = lavaItem.isSupportingCornerTrigger = false;
			// The group repositions its corner triggers only after this piece stopped supporting
			// one, so the new positions no longer count it.
			lavaItem.myLavaToStoneGroup.UpdateCornerTriggerPosition ();
			lavaItem.EnableCollidersFromThis (false);
			
			lavaItem.animationTime = 0;
			base.Enter ();
		}
		
		public override void UpdateState ()
		{
			lavaItem.MoveInAnimation(Time.deltaTime);
			if (lavaItem.IsAnimationEnded ())
				StateMachine.TransitionTo ("Hide");
			base.UpdateState ();
		}
	}
	/// <summary>
	/// Resting state after destruction. It has no update of its own; the piece stays here until the
	/// group's Initialize state sends it back to "Lava".
	/// </summary>
	public class Hidden_LavaToStoneItemState : LavaToStoneItemState
	{
		public Hidden_LavaToStoneItemState ()
		{
			
		}
		
		public override void Enter ()
		{
			lavaItem.animationTime = 0;
			lavaItem.endMatParams = 2;
			base.Enter ();
		}
	}
