/*
 * Builds the static enemy's state tree when the machine starts: a Base state holding WaitForPlayer
 * and FightGeneral, with Attack nested under FightGeneral. It starts in WaitForPlayer. The
 * detection zone, player mask and shadow animator are shared with those states.
 */
using UnityEngine;
using Magic.StateMachine;

using VelveTec;

using Magic.Helpers;

public class StaticEnemyStateMachine : StateMachine {
    [Tooltip("Layer need to be able to touch Player layer")]
    public Collider2D detectionZone;
    public LayerMask playerMask;
    public Animator shadowAnimator;

    public StaticEnemyWaitForPlayer staticWFP;
    public StaticEnemyFight staticFight;

    [HideInInspector]
    public AI2DController controller;
    [HideInInspector]
    public Vector3 startingPosition;

    State staticBehavior = new StaticEnemyBehavior();
    State staticAttack = new StaticEnemyAttack();

    public override void StartStateMachine() {
        base.StartStateMachine();

        controller = GetComponent<AI2DController>();

        rootState.AddChild(staticBehavior, "Base");
        staticBehavior.AddChild(this.staticWFP, "WaitForPlayer");
        staticBehavior.AddChild(this.staticFight, "FightGeneral");
        // Attack sits under FightGeneral, so when Attack transitions to FightGeneral it returns to
        // its parent.
        staticFight.AddChild(staticAttack, "Attack");

        this.InitStateMachine("WaitForPlayer", null);
    }
}
