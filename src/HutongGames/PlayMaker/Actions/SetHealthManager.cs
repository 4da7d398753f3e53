/*
 * Resets a HealthManager's life setup on the owner object. It can first overwrite the max, min and
 * per-player-count life factors. It then re-initialises the max life, recomputes max health from
 * the hardware player count and refills life. A missing object or component ends the action with
 * no change.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Magic.Helpers;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Optionally changes the life values of a health manager, then recomputes max health and restores full life.
	/// </summary>
	[ActionCategory("Magic/Controller")]
	[Tooltip ("reSetHealthManagerValue")]
	[HelpUrlAttribute("http://studio-docs.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class SetHealthManager : FsmStateAction
	{
        [RequiredField]
        [CheckForComponent(typeof(HealthManager))]
        public FsmOwnerDefault gameObject;
        public FsmBool changeValue;
        public FsmFloat maxlife;
        public FsmFloat minlife;       
        /// <summary>
        /// Each factor defaults to 1 through PlayMaker's implicit float conversion.
        /// </summary>
        public FsmFloat twoPlayersLifeFactor = 1f;
        public FsmFloat threePlayersLifeFactor = 1f;
        public FsmFloat fourPlayersLifeFactor = 1f;

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget (gameObject);
			if (go == null) 
			{
				Finish ();
				return;
			}
			HealthManager healthManager = go.GetComponent<HealthManager>();
			if (healthManager == null)
			{
				Finish ();
				return;
			}

            if (changeValue.Value)
            {
                healthManager.maxLife = maxlife.Value;
                healthManager.minLife = minlife.Value;
                healthManager.twoPlayersLifeFactor = twoPlayersLifeFactor.Value;
                healthManager.threePlayersLifeFactor = threePlayersLifeFactor.Value;
                healthManager.fourPlayersLifeFactor = fourPlayersLifeFactor.Value;
            }

            // These three calls run whether or not changeValue is set, and in this order: the max
            // is recomputed after any new values are written, and the refill comes last.
            healthManager.ReSetInitiateMaxLife();
            healthManager.ComputeMaxHealth(PlayerNetSpawner.GetHardWarePlayerCount());
            healthManager.SetFullLife();

            Finish();
        }
	}
}
