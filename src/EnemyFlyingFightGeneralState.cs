/*
 * Wraps a flying enemy's whole fight: Enter gets the player list and the EnemyFight from a parent
 * object, starts the fight, draws its random x value and turns facing on, and Exit turns facing
 * off and stops the fight. Each physics step CheckTargetLost finds the closest player and sends
 * the machine to TargetLost when that player is out of visibility range or, with raycast detection
 * on, blocked by the ground layer. This does not happen while an Attack state is active.
 */
using System.Collections.Generic;
using UnityEngine;
using Magic.StateMachine;
using VelveTec;
using Magic.Helpers;


/* At the begining of the fight, generates a random x range for enemies attack range. Also control the IA detection whith SetAlwaysFace.*/
public class EnemyFlyingFightGeneralState : State
{
    #region Generic Methods
    private AI2DController controller;
    private EnemyFight fight;

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        base.Init();
    }

    /// <summary>
    /// Filled only in Enter; CheckTargetLost reads it each step, and an empty list skips the check.
    /// </summary>
    private List<Custom2DController> playersList;

    public override void Enter()
    {
        controller.GetplayersList(ref playersList);
        fight = controller.gameObject.GetComponentInParent<EnemyFight>();

        fight.StartFight();
        fight.GenerateRandomXValue();
        controller.SetAlwaysFace(true);


        base.Enter();
    }

    public override void UpdateState()
    {
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        CheckTargetLost();

        base.FixedUpdateState();
    }

    //Camera is too far from the player to see it, hide it fight.
    private void CheckTargetLost()
    {
        if (playersList.Count>0)
        {

            // Squared lengths are compared, so maxDistanceVisibility is squared instead of taking
            // a root.
            Custom2DController target = TordeLinGeometry.GetClosestController(playersList, controller.transform.position);

            if (Vector2.SqrMagnitude(target.GetRootBonePosition() - controller.transform.position) > controller.maxDistanceVisibility * controller.maxDistanceVisibility
                || (controller.rayCastForDetection && !VisibilityUtility.IsTargetVisible(target.GetRootBonePosition() + GlobalParam.GlobalGameParam.entityPositionToCenter,
                controller.raycastsOrigin.position, controller.maxDistanceVisibility, 1 << controller.groundLayer)))
            {
                // An attack in progress is not cut off; the check runs again on the next step.
                if (!StateMachine.IsStateActive("Attack"))
                {
                    StateMachine.TransitionTo("TargetLost");
                }
            }
        }
    }

    public override void Exit()
    {
        controller.SetAlwaysFace(false);
        // Uses the fight found in Enter, so Exit depends on Enter having run.
        fight.StopFight();
        base.Exit();
    }

    public override void ReceiveMessage(System.Enum enumValue, object value)
    {
    }
    #endregion
}
