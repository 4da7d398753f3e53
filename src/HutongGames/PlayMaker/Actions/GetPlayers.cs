/*
 * Gathers players that pass a set of filters and stores them as a GameObject array and a count. It
 * runs once on entry and, with `everyFrame`, again after random intervals of 0.25 to 0.5 seconds.
 * The spawner's list is copied, players are removed at the first filter they fail, and
 * empty-controlled controllers are appended afterwards when asked.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/References")]
    [Tooltip("Get all players corresponding to certain conditions.")]
    public class GetPlayers : FsmStateAction
    {
        [UIHint(UIHint.Variable), ArrayEditor(VariableType.GameObject)]
        public FsmArray storePlayers;
        [UIHint(UIHint.Variable)]
        public FsmInt storePlayerCount;
        public CustomControllerType playerType = (CustomControllerType)int.MaxValue;
        public PlayerPrefabType playerPrefabType = (PlayerPrefabType)int.MaxValue;
        public bool deadPlayersToo;
        public bool includeTransformed = true;
        public bool includePowerUp = true;
        public bool emptyControlledToo;
        public bool everyFrame;
        public bool inRange;
        public FsmOwnerDefault origin;
        public FsmFloat range;
        /// <summary>
        /// The team filters apply only while `teamIndex` holds a value; if both flags are set,
        /// every player is removed.
        /// </summary>
        public bool onlyInTeam;
        public bool onlyNotInTeam;
        public FsmInt teamIndex;

        const float checkEvery = 0.5f;
        float nextUpdate;

        public override void OnEnter()
        {
            GetAllPlayers();
            if (!everyFrame)
                Finish();
        }

        public override void OnUpdate()
        {
            if (nextUpdate <= 0.0f)
            {
                GetAllPlayers();
                // Drawing the next delay from 0.25 to 0.5 seconds keeps several instances from
                // refreshing on the same frame.
                nextUpdate = UnityEngine.Random.Range(0.5f * 0.5f, checkEvery);
            }
            else
            {
                nextUpdate -= Time.deltaTime;
            }
        }

        private void GetAllPlayers()
        {
            GameObject originObj = Fsm.GetOwnerDefaultTarget(origin);
            if(originObj == null)
            {
                originObj = Fsm.GameObject;
            }

            // ToList makes a new list, so the removals below never change the spawner's own
            // collections.
            List<Custom2DController> players = (!deadPlayersToo) ? 
                PlayerNetSpawner.SpawnedPlayers.ToList() 
                : PlayerNetSpawner.SpawnedPlayersAndDeadPlayers.ToList();

            for (int i =0; i< players.Count; i++)
            {
                // Each player is removed by the first failing test in this chain; i is stepped
                // back so the next element, shifted into slot i, is still tested.
                if (!ActionCollisionOptions.CheckController(players[i], playerType, playerPrefabType))
                {
                    players.RemoveAt(i);
                    i--;
                }
                else if (!includeTransformed && players[i].isTransformation)
                {
                    players.RemoveAt(i);
                    i--;
                }
                else if (!includePowerUp && players[i].stateMachine.IsStateActive("PowerUp"))
                {
                    players.RemoveAt(i);
                    i--;
                }
                else if (inRange && Vector2.Distance(originObj.transform.position, players[i].transform.position) > range.Value)
                {
                    players.RemoveAt(i);
                    i--;
                }
                else if(onlyInTeam && !teamIndex.IsNone && players[i].GetTeam() != teamIndex.Value)
                {
                    players.RemoveAt(i);
                    i--;
                }
                else if (onlyNotInTeam && !teamIndex.IsNone && players[i].GetTeam() == teamIndex.Value)
                {
                    players.RemoveAt(i);
                    i--;
                }
            }

            if (emptyControlledToo)
            {
                // Empty-controlled controllers are added after filtering, so none of the filters
                // above apply to them.
                players.AddRange(PlayerNetSpawner.EmptyControlledControllers);
            }

            if (!storePlayers.IsNone)
            {
                storePlayers.Values = players.Select(player => player.gameObject).ToArray();
            }
            
            if(!storePlayerCount.IsNone)
            {
                storePlayerCount.Value = players.Count;
            }

        }
    }
}
