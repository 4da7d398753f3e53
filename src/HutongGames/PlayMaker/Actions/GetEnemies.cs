/*
 * Builds a filtered list of enemy GameObjects, either all enemies or only lava ones, and stores
 * the array and its count. It does this once, or on every update when `everyFrame` is set. The
 * filters run one after another on the list returned by EnemiesManager. For the lava list, the
 * controllable and WaitToAlive filters are skipped.
 */
using UnityEngine;
using System.Collections.Generic;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/References")]
    public class GetEnemies : FsmStateAction
    {
        [UIHint(UIHint.Variable), ArrayEditor(VariableType.GameObject)]
        public FsmArray storeEnemies;
        [UIHint(UIHint.Variable)]
        public FsmInt storeEnemiesCount;
        public bool waitToAliveToo;
        public bool everyFrame;
        public bool inRange;
        public bool onlyPhysicsEnabled;
        public FsmOwnerDefault origin;
        public FsmFloat range;
        public bool onlyLavaMonster;
        public bool onlyControllable;

        List<GameObject> enemies;

        public override void OnEnter()
        {
            GetEnemiesList();
            if (!everyFrame)
                Finish();
        }

        public override void OnUpdate()
        {
            GetEnemiesList();
        }

        private void GetEnemiesList()
        {
            if(!onlyLavaMonster)
            {
                enemies = EnemiesManager.MyInstance.GetAllEnemies();
            }
            else
            {
                enemies = EnemiesManager.MyInstance.GetAllLavaEnemies();
            }
            
            if (inRange)
            {
                // When no origin object resolves, the distance is measured from the FSM owner.
                GameObject originObj = Fsm.GetOwnerDefaultTarget(origin);

                if (originObj == null)
                {
                    originObj = Fsm.GameObject;
                }
                // Uses 2D distance, so z is ignored; an enemy at exactly `range` is kept and one
                // beyond it is removed.
                enemies.RemoveAll((enemy) => Vector2.Distance(enemy.transform.position, originObj.transform.position) > range.Value);
            }

            if (onlyPhysicsEnabled)
            {
                // Depends on each enemy having a child at "Colliders/PhysicCollider"; enemies
                // whose child object is inactive are dropped.
                enemies.RemoveAll((enemy) => !enemy.transform.Find("Colliders/PhysicCollider").gameObject.activeSelf);
            }

            if(onlyControllable && !onlyLavaMonster)
            {
                enemies.RemoveAll((enemy) => !enemy.GetComponent<Custom2DController>().isControllable);
            }

            if (!waitToAliveToo && !onlyLavaMonster)
            {
                // Drops enemies whose controller reports an active animator state named
                // "WaitToAlive", unless `waitToAliveToo` keeps them.
                enemies.RemoveAll((enemy) => enemy.GetComponent<Custom2DController>().IsAnimatorStateWithNameActive("WaitToAlive"));
            }

            // Both outputs are written without an IsNone check.
            storeEnemies.Values = enemies.ToArray();
            storeEnemiesCount.Value = enemies.Count;
        }
    }
}
