using UnityEngine;
using System.Collections.Generic;        //required for list
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Sends a random event from a set of weighted events.
	/// </summary>
	/// 
	[ActionCategory("Magic/General")]
	[Tooltip("Selects a Random Game Object from an array of Game Objects.")]
	public class SelectRandomEvent : FsmStateAction
	{
		
		/// <summary>
		/// Events and weights are paired by index, and the defaults give three equally weighted
		/// slots.
		/// </summary>
		[CompoundArray("Events", "Event", "Weight")]
		public FsmEvent[] Events;
		[HasFloatSlider(0, 1)]
		public FsmFloat[] weights;
		
		public override void Reset()
		{
			Events = new FsmEvent[3];
			weights = new FsmFloat[] { 1,1,1 };
		}
		
		public override void OnEnter()
		{
			DoSelectRandomGameObject();
			Finish();
		}
		
		
		void DoSelectRandomGameObject()
		{
			if (Events == null)
				return;
			
			if (Events.Length == 0)
				return;// can't have a random index if there are no events!
			
			// pick a random index from the array

			int randomIndex = ActionHelpers.GetRandomWeightedIndex(weights);

            // and send the corresponding event
            if (randomIndex != -1)
            { 
				base.Fsm.Event(Events[randomIndex]);
            }
		}
	}
}
