/*
 * Makes a referenced character perform one configured action when an activation reaches it: jump,
 * attack, die, dash or turn. OnEnable registers handlers for GameObject and Custom2DController
 * references, and both end in PerformAction, which switches on actionType. The flip action asks
 * GetFlipSide for a facing and resolves flipTo through GetComponentToFace. flipTo may be a
 * component, a Transform, a GameObject or a Reference that holds further objects.
 */
using UnityEngine;
using System;
using System.Linq;
using Magic.Helpers;

[AddComponentMenu("Activable/ActionActivable")]
public class ActionActivable : ReferenceActivable
{
    /// <summary>
    /// Chooses which branch of PerformAction runs; each member reads only its own group of fields
    /// below, and Death reads none.
    /// </summary>
    public enum ActionType
    {
        Jump, 
        Attack,
        Death,
        Dash,
        Flip
    }

    /// <summary>
    /// FlipRight and FlipLeft map to sides 1 and -1 in GetFlipSide; FlipToObject faces whatever
    /// flipTo resolves to.
    /// </summary>
    public enum FlipType
    {
        FlipRight,
        FlipLeft,
        FlipToObject,
    }

    [CustomToolTip(true , "actionActivableDescription", 20)]
    public ActionType actionType;

    [ShowOnCondition("actionType", typeof(ActionType), ActionType.Jump)]
    public int jumpTypeIndex;
    [ShowOnCondition("actionType", typeof(ActionType), ActionType.Jump)]
    public int animJumpIndex;
    [ShowOnCondition("actionType", typeof(ActionType), ActionType.Jump)]
    public float holdButtonTimeRatio;

    [ShowOnCondition("actionType", typeof(ActionType), ActionType.Attack)]
    public bool isEnemy;
    [ShowOnCondition("shouldShowEnemyAttackParam", false)]
    public int attackSetIndex;
    [ShowOnCondition("shouldShowEnemyAttackParam", false)]
    public int attackIndex;
    [ShowOnCondition("shouldShowEnemyAttackParam", false)]
    public bool isLoopAttack;
    [ShowOnCondition("shouldShowPlayerAttackParam", false)]
    public bool isHeavyAttack;

    [ShowOnCondition("actionType", typeof(ActionType), ActionType.Dash)]
    public Vector2 dashSide;

    [ShowOnCondition("actionType", typeof(ActionType), ActionType.Flip)]
    public FlipType flipType;
    [ShowOnCondition("flipType", typeof(FlipType), FlipType.FlipToObject)]
    public UnityEngine.Object flipTo;
    [ShowOnCondition("flipType", typeof(FlipType), FlipType.FlipToObject)]
    public bool mutualFlip;

    public override Type[] CompatibleTypes
    {
        get
        {
            return compatibleTypes;
        }
    }

    /// <summary>
    /// Both handlers end in PerformAction; a GameObject reference is reduced to its
    /// Custom2DController, and when it has none PerformAction returns without acting. The handlers
    /// are set before base.OnEnable runs.
    /// </summary>
    public override void OnEnable()
    {
        activationCallbacks[typeof(GameObject)] = (activated, reference) => PerformAction(activated, (reference as GameObject).GetComponent<Custom2DController>());
        activationCallbacks[typeof(Custom2DController)] = (activated, reference) => PerformAction(activated, reference as Custom2DController);

        base.OnEnable();
    }

    /// <summary>
    /// Acts on the controller according to actionType; a null controller ends the call before any
    /// branch.
    /// </summary>
    private void PerformAction(bool activated, Custom2DController controller)
    {
        if (controller == null)
            return;
        switch (actionType) {
            case ActionType.Jump:
                {
                    if (jumpTypeIndex == 0 && controller.isPlayer)
                    {
                        controller.PerformJump(new Quaternion(), false);
                    }
                    else
                        controller.PerformJump(jumpTypeIndex, animJumpIndex, new Quaternion(), false);

                    // Runs after either jump call, so holdButtonTimeRatio affects player and
                    // non-player jumps alike.
                    controller.AddJumpDuration(holdButtonTimeRatio);
                }
                break;
            case ActionType.Attack:
                {
                    if (controller.isPlayer)
                    {
                        // Players attack through FightP, and true is passed as the second argument
                        // only when isHeavyAttack is set.
                        if (isHeavyAttack)
                            controller.FightP.PerformAttack(false, true);
                        else
                            controller.FightP.PerformAttack(false);
                    }
                    else
                    {
                        if (isLoopAttack)
                            controller.stateMachine.TransitionTo("LoopAttack");
                        else {
                            // A running loop attack is broken first: AnimatorCrossFade is called
                            // with Idle and 0.05, and the machine moves to AfterAttack before the
                            // new Attack transition is requested.
                            if (controller.stateMachine.IsStateActive("LoopAttack")) {
                                controller.AnimatorCrossFade("Idle", 0.05f);
                                controller.stateMachine.TransitionTo("AfterAttack");
                            }
                            AttackStateParam attackStateParam = default(AttackStateParam);
                            // Clamping keeps both indices inside the arrays, and the attack index
                            // is clamped against the set already chosen: with 3 sets and
                            // attackSetIndex 7 the set is 2, and if that set has 4 attacks,
                            // attackIndex -1 becomes 0.
                            attackStateParam.attackSetIndex = Mathf.Clamp(attackSetIndex, 0, controller.FightE.attackSets.Length - 1);
                            attackStateParam.attackIndex = Mathf.Clamp(attackIndex, 0, controller.FightE.attackSets[attackStateParam.attackSetIndex].attacks.Length - 1);
                            attackStateParam.randomChoose = true;
                            controller.stateMachine.TransitionTo("Attack", attackStateParam);
                        }
                    }
                }
                break;
            case ActionType.Death:
                {
                    controller.Death(controller.gameObject);
                }
                break;
            case ActionType.Dash:
                {
                    // Only players dash, and only when CanDash allows it; dashSide is handed to
                    // the Dash state as its parameter.
                    if (controller.isPlayer && controller.PlayerController.CanDash())
                        controller.stateMachine.TransitionTo("Dash", dashSide);
                }
                break;
            case ActionType.Flip:
                {
                    // The actor turns only when its sprite direction differs from the wanted side.
                    int side = GetFlipSide(controller);
                    if(controller.GetSpriteDirection() != side)
                        controller.FlipCharacter();
                    // With mutualFlip the flipTo character is turned toward -side, so the two face
                    // each other; this check is made for every flipType, not only FlipToObject.
                    if (mutualFlip)
                    {
                        Custom2DController flipToC2D = GetComponentToFace<Custom2DController>(flipTo);
                        if (flipToC2D != null && flipToC2D.GetSpriteDirection() != -side)
                            flipToC2D.FlipCharacter();
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Returns 1 or -1. For FlipToObject it takes the sign of the horizontal gap to the target: a
    /// target at x 3 and a controller at x 5 give Sign(-2) = -1, which faces left. Mathf.Sign
    /// returns 1 for 0, so an equal x faces right, and so does an unresolved target.
    /// </summary>
    private int GetFlipSide(Custom2DController controller)
    {
        if (flipType == FlipType.FlipLeft)
            return -1;
        if (flipType == FlipType.FlipRight)
            return 1;
        Transform target = GetComponentToFace<Transform>(flipTo);
        if (target != null)
            return (int)Mathf.Sign(target.position.x - controller.transform.position.x);
        else
            return 1;
    }
    
    /// <summary>
    /// Resolves obj into a component of type T. An exact type match is returned as is, and a
    /// Transform, GameObject or Custom2DController is searched with GetComponent on its own object.
    /// A Reference is walked entry by entry, recursing, and the first non-null result wins;
    /// anything else yields null.
    /// </summary>
    private T GetComponentToFace<T>(UnityEngine.Object obj) where T : Component
    {
        if (obj == null)
            return null;
        // GetType compares the exact runtime type, so a subclass of T is not returned here and
        // falls through to the checks below.
        if (obj.GetType() == typeof(T))
            return obj as T;
        Transform transform = obj as Transform;
        if (transform != null)
            return transform.GetComponent<T>();
        GameObject go = obj as GameObject;
        if (go != null)
            return go.GetComponent<T>();
        Custom2DController controller = obj as Custom2DController;
        if (controller != null)
            return controller.GetComponent<T>();
        Reference refrnc = obj as Reference;
        if (refrnc != null && refrnc.References.Any())
        {
            foreach(UnityEngine.Object o in refrnc.References)
            {
                T result = GetComponentToFace<T>(o);
                if (result != null)
                    return result;
            }
        }
        return null;
    }

    /// <summary>
    /// One static array, shared by every instance and returned by CompatibleTypes.
    /// </summary>
    static readonly Type[] compatibleTypes = new Type[] { typeof(GameObject), typeof(Reference), typeof(Custom2DController) };
}
