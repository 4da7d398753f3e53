/*
 * Extends the shared state machine so that its first state is chosen by a tag set on each
 * instance. It also declares an enum of enemy state kinds. ExecuteInEditMode makes the component's
 * lifecycle methods run in the editor as well.
 */
using Magic.Helpers;
using Magic.StateMachine;
using UnityEngine;

[ExecuteInEditMode]
public class CustomizableStateMachine : Magic.StateMachine.StateMachine
{
   
   /// <summary>
   /// Tag of the first state to enter, serialized per instance.
   /// </summary>
   public string initialStateTag;

   public override void StartStateMachine()
   {
     
      // The base method swaps in a non-empty overrideFirstState and acts only once until
      // ResetStateMachine reopens it.
      InitStateMachine(initialStateTag, null);
   }
   

   
   
   
   
   
   public enum State_Type
   {
      EnemyDisableTemporarily,
      EnemyFrozen,
      EnemyGroundAttackState,
      EnemyGroundBaseState,
      EnemyGroundDead,
      EnemyGroundDefend,
      ExplosiveFightGeneralState,
      EnemyWaitForTrigger,
      EnemyStun,
      EnemySpawning,
      EnemyGroundThrown,
      EnemyGroundTargetLostState,
      EnemyGroundFightGoNearTarget,
      EnemyGroundSpawnEnemies,
      EnemyGroundNormalMovement,
      EnemyGroundKeepDistanceFromOthersState,
      EnemyGroundLoopAttackState,
      EnemyGroundIdleState,
      EnemyGroundGrabbed,
      EnemyGroundGoToTargetState
   }
}
