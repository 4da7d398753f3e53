/*
 * Counts players into `storePlayerCount` on entry and, with `everyframe`, refreshes every 0.15
 * seconds through the same countdown pattern as the other count actions. The count comes from one
 * of three modes: active hardware, controlled living players, or all living players.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/References")]
    [Tooltip("Get alive player count.")]
    public class GetAlivePlayerCount : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        public FsmInt storePlayerCount;
        public bool everyframe;
        public bool enabledHardware;
        public bool onlyControlled;

        float next;
        float every = 0.15f;

        public override void OnEnter()
        {
            GetPlayerCount();
            if (!everyframe)
                Finish();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (next > 0)
            {
                next -= Time.deltaTime;
                return;
            }

            GetPlayerCount();
        }

        private void GetPlayerCount()
        {
            int count = 0;
            // The modes are exclusive and checked in order, so enabledHardware wins over
            // onlyControlled.
            if (enabledHardware)
            {
                // This mode takes the spawner's active hardware count as is, without checking
                // whether players are alive.
                count = PlayerNetSpawner.ActiveHardwareCount;
            }
            else if(onlyControlled)
            {
                for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
                {
                    // The Unity bool check skips null or destroyed entries before isControlled and
                    // IsDead are read.
                    if (PlayerNetSpawner.SpawnedPlayers[i] && PlayerNetSpawner.SpawnedPlayers[i].isControlled && !PlayerNetSpawner.SpawnedPlayers[i].IsDead)
                        count++;
                }
            }
            else
            {
                for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
                {
                    if (PlayerNetSpawner.SpawnedPlayers[i] && !PlayerNetSpawner.SpawnedPlayers[i].IsDead)
                        count++;
                }
            }
            if (!storePlayerCount.IsNone)
            {
                storePlayerCount.Value = count;
            }
            // The countdown restarts even when the store variable is None.
            next = every;
        }
    }
}
