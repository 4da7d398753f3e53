/*
 * Extends the controlled ground-enemy machine: after the base setup, it attaches the assigned
 * special attack state under the base controlled state as SpecialAttack.
 */
using Magic.StateMachine;
using UnityEngine;

public class BigBugControlledStateMachine : EnemyGroundControlledStateMachine
{
    public EnemyControlledBigBugSpecialAttackState specialControlledAttack;

    public override void StartStateMachine()
    {
        base.StartStateMachine();
        baseStateC.AddChild(specialControlledAttack, Magic.StateMachine.StateNames.SpecialAttack);
    }
}
