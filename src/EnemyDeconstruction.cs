/*
 * Dismantles an enemy and later rebuilds it or swaps it for another object. On Enter it hides the
 * enemy, disables damage and resets every ReconstructionItem under the graphics. Each fixed step
 * adds to a timer; after delayBeforeReconstruction seconds the state destroys the controller. If
 * newObjectToContruct is set, it first spawns that object in the same pose.
 */
using System;
using UnityEngine;

[Serializable]
public class EnemyDeconstruction : Magic.StateMachine.State
{
    public float delayBeforeReconstruction = 5;
    public GameObject newObjectToContruct;

    AI2DController controller;
    float timeSinceStarted=0;
    public override void Init()
    {
        controller = StateMachine.controllerAI;
        base.Init();
    }
    public override void Enter()
    {
        base.Enter();
        timeSinceStarted = 0;
        if (controller.characterCollider)
        {
            // Moves the physics collider to the "Enemy" layer while the enemy is dismantled.
            controller.physicCol.gameObject.layer = LayerMask.NameToLayer("Enemy");
        }

        controller.DesactivateDamageReceiver(true);
        controller.SetAlphaToAllSlots(0);
        controller.AnimatorPlay("Empty");
        ReconstructionItem[] allReconstructionItem = controller.graphics.GetComponentsInChildren<ReconstructionItem>();

        foreach (ReconstructionItem item in allReconstructionItem)
        {
            // Resets each piece under the graphics, ready for reconstruction.
            item.Reset();
        }
    }
    public override void UpdateState()
    {


        base.UpdateState();

        
    }

    public override void FixedUpdateState()
    {
        timeSinceStarted += Time.fixedDeltaTime;
        // Counted in fixed steps: a 5 second delay at a 0.02 s step fires on the 250th step.
        if (timeSinceStarted >= delayBeforeReconstruction)
        {
            if (newObjectToContruct)
            {
                GameObject spawnedEnemy = GameObject.Instantiate(newObjectToContruct, controller.transform.position, controller.transform.rotation);
                if (spawnedEnemy)
                {
                    Custom2DController spawnedctrl = spawnedEnemy.GetComponent<Custom2DController>();
                    // Flips the new object so it faces the same way as the one it replaces.
                    if (controller.GetSpriteDirection() != spawnedctrl.GetSpriteDirection())
                    {
                        spawnedctrl.FlipCharacter(false);
                    }
                }
            }
            controller.DestroySelf();
        }
        base.FixedUpdateState();
    }
    public override void Exit()
    {
        
        base.Exit();
    }

    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
       

    }
    public override bool TransitionOverride(string tag)
    {
        return true;
    }
}
