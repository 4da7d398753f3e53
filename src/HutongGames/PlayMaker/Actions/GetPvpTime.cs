using UnityEngine;
using System.Collections.Generic;        //required for list
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
    /// <summary> 
    /// gets the remaining time for the current pvp match and returns it as a float
    /// </summary>
    [ActionCategory("Magic/General")]
    [Tooltip("gets the remaining time for the current pvp match and returns it as a float")]
    public class GetPvpTime : FsmStateAction
    {
        /// <summary>
        /// Holds either elapsed seconds or a ratio of the match time, depending on ratio, and 0
        /// before the first players spawn.
        /// </summary>
        [UIHint(UIHint.Variable)]
        public FsmFloat ServerTime;
        public bool ratio;
        public override void Reset()
        {
            ServerTime = null;
        }

        public override void OnEnter()
        {
            // Before the first spawn the match has no timing yet, so 0 is stored.
            if (!PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned)
            {
                ServerTime.Value = 0;
            }
            else
            { 
                ServerTime.Value = ratio ? SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.GetTimeRatio() : SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.GetElapsedTime();
            }
            Finish();
        }
    }

}
