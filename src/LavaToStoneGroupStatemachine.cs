/*
 * Drives a lava column group through a repeating cycle. Initialize sends the child items back to
 * lava, MoveIn raises the column, WaitHot holds it, MoveOut lowers it, and Hide waits before
 * starting over. A Treatment message during MoveIn, WaitHot or MoveOut can switch to Stoning.
 * After the Stone timer ends and no child item is falling, the group moves out. Every state shares
 * timing through lavaItem: Enter resets animationTime and sets animationSpeed, and
 * FixedUpdateState polls IsAnimationEnded to move on. MoveIn and MoveOut pass the time and target
 * they reached to the next move through animationTimeWhenExitMove and finalPosition.
 */
using System;
using UnityEngine;
using Magic.StateMachine;

/// <summary>
/// Registers the seven group states by the names used in every TransitionTo call. ResetStateMachine
/// returns the machine to "Initialize".
/// </summary>
public class LavaToStoneGroupStatemachine: StateMachine
	{
		//Ref
		public LavaToStoneGroup lavaGroup;
		
		//State
		public Initialize_LavaToStoneGroupState initialize_LavaToStoneGroupState = new Initialize_LavaToStoneGroupState ();
		public MoveIn_LavaToStoneGroupState moveIn_LavaToStoneGroupState = new MoveIn_LavaToStoneGroupState ();
		public MoveOut_LavaToStoneGroupState moveOut_LavaToStoneGroupState = new MoveOut_LavaToStoneGroupState ();
		public WaitHot_LavaToStoneGroupState waitHot_LavaToStoneGroupState = new WaitHot_LavaToStoneGroupState ();
		public Stoning_LavaToStoneGroupState stoning_LavaToStoneGroupState = new Stoning_LavaToStoneGroupState ();
		public Stoned_LavaToStoneGroupState stoned_LavaToStoneGroupState = new Stoned_LavaToStoneGroupState ();
		public Hidden_LavaToStoneGroupState hidden_LavaToStoneGroupState = new Hidden_LavaToStoneGroupState ();
		
		public override void DoItOnlyOnce ()
		{
			// The flag is set before the base call, so any use of it inside base.DoItOnlyOnce
			// already sees true.
			cheapStateMachine = true;
			base.DoItOnlyOnce ();	

			// ref init
			if(lavaGroup == null)
				lavaGroup = GetComponent<LavaToStoneGroup>();
			
			// add states to this statemachine
			rootState.AddChild (initialize_LavaToStoneGroupState , "Initialize");
			// The stoned state is registered as "Stone" and the hidden state as "Hide". Renaming
			// any entry here means changing the matching TransitionTo strings in the states below.
			rootState.AddChild (moveIn_LavaToStoneGroupState, "MoveIn");
			rootState.AddChild (moveOut_LavaToStoneGroupState, "MoveOut");
			rootState.AddChild (waitHot_LavaToStoneGroupState, "WaitHot");
			rootState.AddChild (stoning_LavaToStoneGroupState , "Stoning");
			rootState.AddChild (stoned_LavaToStoneGroupState , "Stone");
			rootState.AddChild (hidden_LavaToStoneGroupState , "Hide");
			
		}
		public override void ResetStateMachine ()
		{
			base.ResetStateMachine ();
			// After the base reset the machine restarts in "Initialize", which does nothing until
			// lavaGroup.wasInit is true.
			InitStateMachine ("Initialize");
		}
		
		public override void StartStateMachine ()
		{
			
			base.StartStateMachine ();
			
		}
		
		/// <summary>
		/// Fills lavaGroup from the same GameObject. It links the group back to this machine only
		/// when the group has no machine yet, so an existing link is kept.
		/// </summary>
		public void Reset ()
		{
			if (lavaGroup == null)
				lavaGroup = GetComponent<LavaToStoneGroup> ();
			
			if (lavaGroup && lavaGroup.statemachine == null)
				lavaGroup.statemachine = this;
		}
	}
	
	
	/// <summary>
	/// Base for all group states. Init caches the machine's lavaGroup as lavaItem, and every
	/// derived state reads and writes the shared group fields through it.
	/// </summary>
	public class LavaToStoneGroupState : State
	{
	
		//Ref
		protected LavaToStoneGroupStatemachine lavaToStoneGroupStatemachine;
		protected LavaToStoneGroup lavaItem;
		
		protected LavaToStoneGroupStatemachine LavaToStoneGroupStatemachine
		{
			get 
			{
				// The typed machine is resolved from StateMachine on the first read and then
				// cached. It stays null when the machine is of another type.
				if (lavaToStoneGroupStatemachine == null  && StateMachine is LavaToStoneGroupStatemachine)
					lavaToStoneGroupStatemachine = StateMachine as LavaToStoneGroupStatemachine;
				return lavaToStoneGroupStatemachine ;
			}
			set { lavaToStoneGroupStatemachine = value; }
		}
		public override void Init ()
		{
			// Init requires lavaGroup to be assigned already, by DoItOnlyOnce or Reset; otherwise
			// lavaItem stays null.
			lavaItem = LavaToStoneGroupStatemachine.lavaGroup;
			base.Init ();
		}
	}
	
	
	/// <summary>
	/// Waits in UpdateState until the group reports wasInit. It then resets every child item, the
	/// group's flags and colliders, and moves to "MoveIn" within the same call.
	/// </summary>
	public class Initialize_LavaToStoneGroupState : LavaToStoneGroupState
	{
		public Initialize_LavaToStoneGroupState ()
		{
			
		}
		
		public override void Enter ()
		{	           
			
			base.Enter ();
		}
		private void LavaInit ()
		{
			//we init the statemachine of child items
			for (int i = 0; i < lavaItem.lavaToStoneItems.Length; i ++) {
				// Each child is initialized and forced back to its "Lava" state, so pieces stoned
				// in the previous cycle become lava again.
				lavaItem.lavaToStoneItems [i].InitializeOnce ();        
				lavaItem.lavaToStoneItems [i].statemachine.TransitionTo("Lava");
			}
			
			//we reset other parameters
			lavaItem.wasStoned = false;
			lavaItem.damageTriggerCol.enabled = true;
			lavaItem.groundCol.enabled = true;
			lavaItem.RemoveAllCornerTriggers();
			StateMachine.TransitionTo ("MoveIn");
		}
		public override void UpdateState ()
		{
			
			if (lavaItem.wasInit)
				LavaInit ();
			
			base.UpdateState ();
		}
	}
	
	/// <summary>
	/// Raises the column. Enter computes the target point, each fixed step advances
	/// MoveInAnimation, and the state moves to "WaitHot" when the animation ends.
	/// </summary>
	public class MoveIn_LavaToStoneGroupState : LavaToStoneGroupState
	{
		//Values	
		const string moveInStartSound = "GPE_LavaToStone_Column_MoveIn";
		const string moveInStartSound_EVT = "Moving START Lava to Stone";
		
		public MoveIn_LavaToStoneGroupState ()
		{
			
		}
		
		public override void Enter ()
		{	           
			
			//we initialize some parameters to move all items of the lava group
			lavaItem.animationTime = 0;
            // A non-positive duration gives speed 0 and avoids a division by zero. For example,
            // moveInDuration 2 gives 0.5 per second, so if animationTime advances by speed times
            // delta it goes from 0 to 1 in 2 seconds.
            if (lavaItem.moveInDuration <= 0)
            {
                lavaItem.animationSpeed = 0.0f;
            }
            else
            {
                lavaItem.animationSpeed = 1.0f / lavaItem.moveInDuration;
            }

			lavaItem.startPosition = lavaItem.transform.position;
			// The end point lies columnSizeY above the start in world Y and is then rotated by the
			// object's z angle around its position, so a tilted column moves along its tilt. For
			// example, start (0,0), columnSizeY 3 and angle 0 give (0,3).
			lavaItem.finalPosition = Magic.Helpers.MagicGeometry.Rotate(new Vector2 (lavaItem.startPosition.x, lavaItem.startPosition.y + lavaItem.columnSizeY), lavaItem.transform.eulerAngles.z, (Vector2)lavaItem.transform.position );

			DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(moveInStartSound, lavaItem.gameObject, moveInStartSound_EVT);
			
			base.Enter ();
		}
		public override void FixedUpdateState ()
		{
			lavaItem.MoveInAnimation(Time.fixedDeltaTime);
			if(lavaItem.IsAnimationEnded())
			{
				StateMachine.TransitionTo("WaitHot");
				return;
			}
			
			base.UpdateState ();
		}
		public override void Exit ()
		{
			// On leaving, the body is stopped and the reached animationTime and target are stored.
			// This also happens when a Treatment cuts the move short, so MoveOut can scale its
			// speed to the distance actually covered.
			lavaItem.mainRigidbody2D.velocity = Vector2.zero;
            lavaItem.animationTimeWhenExitMove = lavaItem.animationTime;
			lavaItem.finalPosition = lavaItem.currentTarget;
			base.Exit ();
		}
		public override void ReceiveMessage (Enum enumValue, object value = null)
		{
			base.ReceiveMessage (enumValue, value);
			
			switch ((LavaToStoneGroupMessage)enumValue)
			{
			case LavaToStoneGroupMessage.Treatment :
				// Treatment stones the group only after animationTime passes
				// forceMoveInDurationRatio. With a ratio of 0.3, Treatment messages that arrive
				// before the column is 30% in are dropped.
				if(lavaItem.animationTime > lavaItem.forceMoveInDurationRatio)
					StateMachine.TransitionTo("Stoning");
				
				break;
			}
		}
	}
	
	/// <summary>
	/// Lowers the column. animationTime starts at 1 and decreases, the group is flagged isMoveOut,
	/// PlayMaker receivers get MoveOutEvent, and the state moves to "Hide" when the animation ends.
	/// </summary>
	public class MoveOut_LavaToStoneGroupState : LavaToStoneGroupState
	{
		//Values	
		const string moveOutStartSound = "GPE_LavaToStone_Column_MoveOut";
		const string moveOutStartSound_EVT = "Moving START Lava to Stone";
		private const string MOVEOUTEVENT = "MoveOutEvent";
		
		public MoveOut_LavaToStoneGroupState ()
		{
			
		}
		
		public override void Enter ()
		{
			//we remove all corner trigger when the lava start to move again
			lavaItem.RemoveAllCornerTriggers();
			
			//we initialize some parameters to move all items of the lava group
			lavaItem.animationTime = 1;
            if (lavaItem.moveOutDuration <= 0)
            {
                lavaItem.animationSpeed = 0.0f;
            }
            else
            {
                // The negative speed is divided by the time the previous move reached. For
                // example, moveOutDuration 2 after a MoveIn stopped at 0.5 gives -1/(2*0.5) = -1
                // per second.
                lavaItem.animationSpeed = -1.0f / (lavaItem.moveOutDuration * lavaItem.animationTimeWhenExitMove);
            }

			for(int i = 0; i < lavaItem.fsmReceivers.Length ; i ++ )
			{
				PlayMakerUtils.SendEventToGameObject(null, lavaItem.fsmReceivers[i], MOVEOUTEVENT);
			}
			
			//we launch the move out
			lavaItem.isMoveOut = true;
			//send sound event
			DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(moveOutStartSound, lavaItem.gameObject, moveOutStartSound_EVT);
			base.Enter ();
		}
		public override void FixedUpdateState ()
		{
			lavaItem.MoveOutAnimation(Time.fixedDeltaTime);
			if(lavaItem.IsAnimationEnded())
			{
				StateMachine.TransitionTo("Hide");
				return;
			}
			
			base.UpdateState ();
		}
		public override void Exit ()
		{
			lavaItem.isMoveOut = false;
			lavaItem.mainRigidbody2D.velocity = Vector2.zero;
            lavaItem.animationTimeWhenExitMove = lavaItem.animationTime;
            lavaItem.finalPosition = lavaItem.currentTarget;   
			base.Exit ();
		}
		public override void ReceiveMessage (Enum enumValue, object value = null)
		{
			base.ReceiveMessage (enumValue, value);
			
			switch ((LavaToStoneGroupMessage)enumValue)
			{
			case LavaToStoneGroupMessage.Treatment :
				// Stoning is allowed only once per cycle, because wasStoned is set in Stoning and
				// cleared in Initialize. animationTime must also still be above
				// forceMoveInDurationRatio, and since time falls during MoveOut, this window
				// closes as the column lowers.
				if(!lavaItem.wasStoned)
				    if(lavaItem.animationTime > lavaItem.forceMoveInDurationRatio)
					StateMachine.TransitionTo("Stoning");
				
				break;
			}
		}
	}
	
	/// <summary>
	/// Holds the raised column hot for waitHotDuration. Any Treatment stones it at once; otherwise
	/// it moves out when the timer ends.
	/// </summary>
	public class WaitHot_LavaToStoneGroupState : LavaToStoneGroupState
	{
		public WaitHot_LavaToStoneGroupState ()
		{
			
		}
		
		public override void Enter ()
		{	           

            //we initialize some parameters to idle for all items of the lava group
            lavaItem.animationTime = 0;
            if (lavaItem.waitHotDuration <= 0)
            {
                lavaItem.animationSpeed = 0.0f;
            }
            else
            {
                lavaItem.animationSpeed = 1.0f / lavaItem.waitHotDuration;
            }
			base.Enter ();
		}
		public override void FixedUpdateState ()
		{
			// No animation method is called here; the state only polls IsAnimationEnded with the
			// speed that Enter set.
			if(lavaItem.IsAnimationEnded())
			{
				StateMachine.TransitionTo("MoveOut");
				return;
			}
			
			base.UpdateState ();
		}
		public override void Exit ()
		{
			lavaItem.mainRigidbody2D.velocity = Vector2.zero;
			base.Exit ();
		}
		public override void ReceiveMessage (Enum enumValue, object value = null)
		{
			base.ReceiveMessage (enumValue, value);
			
			switch ((LavaToStoneGroupMessage)enumValue)
			{
			case LavaToStoneGroupMessage.Treatment :
				StateMachine.TransitionTo("Stoning");
				
				break;
			}
		}
	}
	
	/// <summary>
	/// Turns the group to stone. Enter marks wasStoned, plays the freezing sound, sends
	/// LavaToStoneEvent to the PlayMaker receivers, and disables the damage trigger one frame
	/// later. Each fixed step then runs Stoning until the animation ends and moves to "Stone".
	/// </summary>
	public class Stoning_LavaToStoneGroupState : LavaToStoneGroupState
	{

		private const string freezingSound_EVT = "Freezing Lava to Stone";
		private const string LAVATOSTONEEVENT = "LavaToStoneEvent";
		
		public Stoning_LavaToStoneGroupState ()
		{
			
		}
		
		public override void Enter ()
		{
			//to be sure that we don't retrigger it, we use this
			lavaItem.wasStoned = true;

			//we remove the damage
			Magic.Helpers.MagicUtility.RunAfterOneFrame(lavaItem, delegate
				{

				    lavaItem.damageTriggerCol.enabled = false;
				});
			
			// An empty freezingSound skips the audio event.
			if(lavaItem.freezingSound != string.Empty)
			    DarkTonic.MasterAudio.MasterAudio.FireCustomEvent(lavaItem.freezingSound, lavaItem.gameObject, freezingSound_EVT);
			
			//we initialize some parameters to stoning for all items of the lava group
			lavaItem.stoningID = 0;
			lavaItem.animationTime = 0;
			// A zero stoningDuration falls back to a speed of 0.01, so the animation ends after
			// about 100 seconds instead of dividing by zero.
			if(lavaItem.stoningDuration <= 0)
			{
				lavaItem.animationSpeed = 0.01f;
			}else{
				lavaItem.animationSpeed = 1.0f / lavaItem.stoningDuration;
			}
			for(int i = 0; i < lavaItem.fsmReceivers.Length ; i ++ )
			{
				PlayMakerUtils.SendEventToGameObject(null, lavaItem.fsmReceivers[i], LAVATOSTONEEVENT);
			}
			base.Enter ();
		}
		public override void FixedUpdateState ()
		{
			lavaItem.Stoning(Time.deltaTime);
			if(lavaItem.IsAnimationEnded())
			{
				StateMachine.TransitionTo("Stone");
				return;
			}
			
			base.UpdateState ();
		}
		public override void Exit ()
		{

			base.Exit ();
		}
	}
	
	/// <summary>
	/// Holds the stone form for StoneDuration. Enter moves the corner triggers onto the stone and
	/// turns off the group's ground collider.
	/// </summary>
	public class Stoned_LavaToStoneGroupState : LavaToStoneGroupState
	{
		public Stoned_LavaToStoneGroupState ()
		{
			
		}
		
		public override void Enter ()
		{    
			//we update the corner trigger position for destroying by abyss
			lavaItem.UpdateCornerTriggerPosition();

			//to disable the collider of group
			lavaItem.groundCol.enabled = false;

			//we initialize some parameters for this state
			lavaItem.animationTime = 0;
			if (lavaItem.StoneDuration <= 0) {
				lavaItem.animationSpeed = 0.0f;
			} else {
				lavaItem.animationSpeed = 1.0f / lavaItem.StoneDuration;
			}
			base.Enter ();
		}
		public override void FixedUpdateState ()
		{
			if (lavaItem.IsAnimationEnded ()) {
				// When the timer has ended but any child item is still falling, the state stays
				// put and checks again each fixed step. It moves out only once no item's isFalling
				// is true.
				bool findFalling = false;
				//we check if some lava item falling
				for (int i = 0; i < lavaItem.lavaToStoneItems.Length; i++) {
					if (lavaItem.lavaToStoneItems [i].isFalling) {
						findFalling = true;
						break;
					}
				}
				
				//if not, we move out the group
				if (!findFalling) {
					StateMachine.TransitionTo ("MoveOut");
				}
			}
			
			base.UpdateState ();
		}
		public override void Exit ()
		{
			base.Exit ();
		}
	}
	
	/// <summary>
	/// Waits hiddenDuration with all corner triggers removed, then returns to "Initialize" to start
	/// the cycle again.
	/// </summary>
	public class Hidden_LavaToStoneGroupState : LavaToStoneGroupState
	{
		public Hidden_LavaToStoneGroupState ()
		{
			
		}
		
		public override void Enter ()
		{
			//we remove all corners triggers
			lavaItem.RemoveAllCornerTriggers ();

			//we initialize some parameters for this state
			lavaItem.animationTime = 0;
			// A non-positive hiddenDuration gives speed 0 and avoids a division by zero.
			if (lavaItem.hiddenDuration <= 0) {
				lavaItem.animationSpeed = 0.0f;
			} else {
				lavaItem.animationSpeed = 1.0f / lavaItem.hiddenDuration;
			}
			base.Enter ();
		}
		public override void FixedUpdateState ()
		{
			if(lavaItem.IsAnimationEnded())
			{
				StateMachine.TransitionTo("Initialize");
				return;
			}
			
			base.UpdateState ();
		}
		public override void Exit ()
		{
			base.Exit ();
		}
	}
