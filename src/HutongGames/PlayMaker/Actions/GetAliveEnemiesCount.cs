/*
 * Writes an enemy count into `storePlayerCount` on entry. With `everyframe`, it refreshes no more
 * than once every 0.15 seconds, using the `next` countdown.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/References")]
    [Tooltip("Get alive enemies count.")]
    public class GetAliveEnemiesCount : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        public FsmInt storePlayerCount;
        public bool everyframe;
        public bool onlyLava;

        float next;
        float every = 0.15f;

        public override void OnEnter()
        {
            GetEnemiesCount();
            if (!everyframe)
                Finish();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Counts down by frame time; at 60 frames per second, 0.15 seconds is about 9 frames
            // between refreshes.
            if (next > 0)
            {
                next -= Time.deltaTime;
                return;
            }

            GetEnemiesCount();
        }

        private void GetEnemiesCount()
        {
            if (!storePlayerCount.IsNone)
            {
                // With onlyLava, the value is the lava enemy count alone. Otherwise it is the lava
                // count plus GetAllEnemiesCount.
                storePlayerCount.Value = onlyLava ? EnemiesManager.MyInstance.GetAllLavaEnemiesCount() 
                                                  : EnemiesManager.MyInstance.GetAllLavaEnemiesCount() + EnemiesManager.MyInstance.GetAllEnemiesCount();
            }
            next = every;
        }
    }
}
