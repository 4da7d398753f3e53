/*
 * An otherwise empty state that refuses a transition to the state tagged exactly "Stun" and leaves
 * every other transition to the base rules.
 */
using Magic.StateMachine;
using VelveTec;
using Rewired;
using Spine.Unity;
using UnityEngine;

public class EnemyState_Puppet : State
{
    public override void Init()
    {

        base.Init();
    }

    public override void Enter()
    {
        base.Enter();
    }

    public override void Exit()
    {
        base.Exit();
    }

    public override bool CanExitState(string nextStateTag)
    {
        if (nextStateTag == "Stun")
        {
            return false;
        }
        return base.CanExitState(nextStateTag);
    }
}
