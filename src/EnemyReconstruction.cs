/*
 * Rebuilds an enemy from pieces scattered in the scene. On Enter the enemy is healed and made
 * invisible, inert and frozen in Idle. Each piece that has no target yet is sent to the bone of
 * the first slot that still needs pieces of its type. When a piece arrives, a
 * ReconstructionObjectTargetReached message moves it from "coming" to "finished". Once no slot has
 * pieces needed or coming, the state moves to "NormalMovement", and Exit restores each slot's
 * needed count for the next rebuild.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;
using static Magic.Helpers.MagicLinq;
using Spine.Unity;

[Serializable]
public class EnemyReconstruction : Magic.StateMachine.State
{
    [Serializable]
    public class SpineBoneTargetType
    {
        public Transform bone;
        /// <summary>
        /// A piece is counted down from needed to coming when it is assigned, then from coming to
        /// finished when it arrives.
        /// </summary>
        public int numberOfNeededObjects=1;
        [HideInInspector]
        public int numberOfCommingObjects=0;
        [HideInInspector]
        public int numberOfFinishedObjects=0;
        public ReconstructionItem.ReconstructionObjectType typeOfItems;
    }
    public SpineBoneTargetType[] spineBonesAndTargetType;

    AI2DController controller;
    List<ReconstructionItem> allReconstructionItem;
    public override void Init()
    {
        controller = StateMachine.controllerAI;
        base.Init();
    }
    public override void Enter()
    {
        base.Enter();

        if (controller.characterCollider)
        {
            controller.physicCol.gameObject.layer = LayerMask.NameToLayer("Enemy");
        }
        controller.IsDead = false;
        // A float.MaxValue heal restores full health.
        controller.HealthManager.ApplyHeal(float.MaxValue);
        controller.DesactivateDamageReceiver(true);
        controller.SetAlphaToAllSlots(0);
        controller.AnimatorPlay("Idle");
        // Speed 0 holds the Idle pose until Exit restores speed 1.
        controller.SetAnimatorSpeed(0);

        allReconstructionItem = GameObject.FindObjectsOfType<ReconstructionItem>().ToList();

        GetAllTransformObjectAndMakeThemCome();
    }

    private void GetAllTransformObjectAndMakeThemCome()
    {
        foreach (ReconstructionItem item in allReconstructionItem)
        {
            // Pieces already heading somewhere are skipped.
            if(item.target)
            {
                continue;
            }
            foreach (SpineBoneTargetType currentSBT in spineBonesAndTargetType)
            {
                if (currentSBT.numberOfNeededObjects > 0)
                {
                    if (item.type == currentSBT.typeOfItems)
                    {
                        item.SetTarget(currentSBT.bone.transform);
                        // A slot needing 2 pieces of one type takes the first two untargeted
                        // pieces of that type, leaving needed 0 and coming 2.
                        currentSBT.numberOfNeededObjects--;
                        currentSBT.numberOfCommingObjects++;
                        break;
                    }
                }
            }
           
        }
    }
    public override void UpdateState()
    {


        base.UpdateState();


    }
    public override void FixedUpdateState()
    {
        bool allItemsInPlace = true;

        foreach (SpineBoneTargetType currentSBT in spineBonesAndTargetType)
        {
            // A slot that still needs pieces nobody could supply keeps the enemy in this state.
            if (currentSBT.numberOfCommingObjects > 0 || currentSBT.numberOfNeededObjects > 0)
            {
                allItemsInPlace = false;
            }
        }

        if (allItemsInPlace)
        {
            StateMachine.TransitionTo("NormalMovement");
            return;
        }

        base.FixedUpdateState();
    }
    public override void Exit()
    {
        foreach (SpineBoneTargetType currentSBT in spineBonesAndTargetType)
        {
            if (currentSBT.numberOfFinishedObjects > 0)
            {
                // Restores the needed count from the pieces that arrived: a slot that got 3 asks
                // for 3 again next time. Slots where nothing finished keep their current needed
                // count.
                currentSBT.numberOfNeededObjects = currentSBT.numberOfFinishedObjects;
                currentSBT.numberOfFinishedObjects = 0;
            }
        }

        if (controller.characterCollider)
        {
            // The collider goes back to the "CharacterCollision" layer, and damage and animation
            // are turned back on.
            controller.physicCol.gameObject.layer = LayerMask.NameToLayer("CharacterCollision");
        }
        controller.ActivateDamageReceiver();
        controller.AnimatorPlay("Idle");
        controller.SetAnimatorSpeed(1);
        base.Exit();
    }
    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
        EnemyStateMachineMessage e = (EnemyStateMachineMessage)enumValue;
        switch (e)
        {
        case EnemyStateMachineMessage.ReconstructionObjectTargetReached:
            foreach (SpineBoneTargetType currentSBT in spineBonesAndTargetType)
            {
                // Matches by bone transform; only the first slot of that bone with a piece on the way is updated.
                if (currentSBT.bone == (Transform)value && currentSBT.numberOfCommingObjects > 0)
                {
                    // Moves one piece from coming to finished, which FixedUpdateState counts
                    // toward completion.
                    currentSBT.numberOfCommingObjects--;
                    currentSBT.numberOfFinishedObjects++;
                    break;
                }
            }
                break;
            default:
                break;
        }
    }
    public override bool TransitionOverride(string tag)
    {
        return true;
    }
}
