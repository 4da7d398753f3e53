
/*
 * Lets a player take over an enemy. GetTransitionParam stores the target. Enter resolves the
 * character to drive (the ControllableEnemy's controlledGameObject if present, else the target),
 * moves the player off the combat layers and starts the StartControlling animation and soul FX.
 * FixedUpdateState waits for that animation, with a 2 s cap, then ControlNPCStarted hides the
 * player and hands its arrow icon, life bar and bonuses to the controlled character. When that
 * character raises EndOfControlNPC, the player reappears above it, and once the Controlling
 * animation ends it either dies or returns to NormalMovement. Exit undoes the layer, collider,
 * gravity, damage and skin changes.
 */
using UnityEngine;

using System.Collections;

using System.Collections.Generic;

using Magic.Helpers;

using Magic.StateMachine;

using System.Linq;

using Magic.Visual;

[System.Serializable]
public class PlayerState_ControlNPC : State
{
    /// <summary>
    /// Set by GetTransitionParam; Enter dereferences it, so the transition into this state must
    /// carry a Custom2DController.
    /// </summary>
    private Custom2DController target;
    /// <summary>
    /// Init fills the FX names of the first three entries only. Any further entries keep whatever
    /// name they already hold.
    /// </summary>
    public SoulToInstantiate[] soulToInstantiate;

    [System.Serializable]
    public class SoulToInstantiate
    {
        /// <summary>
        /// Seconds after InstantiateSouls starts before this soul is spawned.
        /// </summary>
        public float delay;

        public bool done { get; set; }
        public string soulToInstantiate { get; set; }
    };

    /// <summary>
    /// Applied to CanControlEnemyCooldown only when leaving normally, not when the player dies.
    /// </summary>
    public float cooldownAfterLeaving = 2f;
    private PlayerStateMachine_Generic playerStatemachine;

    /// <summary>
    /// The character actually driven. EndOfControlNPC compares its sender against this, not against
    /// target.
    /// </summary>
    private Custom2DController targetControlled;
    /// <summary>
    /// Switches FixedUpdateState from waiting for the start animation to waiting for the end
    /// animation.
    /// </summary>
    private bool endStarted = false;
    private bool startControlled = false;
    /// <summary>
    /// Set when the controlled AI was dead at the end of control; FixedUpdateState then kills the
    /// player instead of leaving.
    /// </summary>
    private bool killAfterEnd = false;
    public override void Init()
    {
        playerStatemachine = (PlayerStateMachine_Generic)StateMachine;
        if (soulToInstantiate.Length > 0)
        {
            soulToInstantiate[0].soulToInstantiate = GlobalParam.FxList.fxReferences.controlNPCSoul1;
        }
        if (soulToInstantiate.Length > 1)
        {
            soulToInstantiate[1].soulToInstantiate = GlobalParam.FxList.fxReferences.controlNPCSoul2;
        }
        if (soulToInstantiate.Length > 2)
        {
            soulToInstantiate[2].soulToInstantiate = GlobalParam.FxList.fxReferences.controlNPCSoul3;
        }
        base.Init();
    }

    private float timeSinceBegining = 0f;
    /// <summary>
    /// Gates CanExitState offline until the end animation has finished.
    /// </summary>
    private bool canLeaveState = false;

    private bool startedControlStartAnim = false;
    /// <summary>
    /// Measured in fixed time from Enter. With a 0.02 s fixed step, that is 100 physics steps.
    /// </summary>
    private const float MAX_TIME_START_CONTROL_ANIM = 2f;

    /// <summary>
    /// One-shot flag: it suppresses the soul FX for the next Enter only, and Enter clears it.
    /// </summary>
    private bool nextControlIsFake = false;
    public void NextControlIsFake()
    {
        nextControlIsFake = true;
    }

    public override void Enter()
    {
        startedControlStartAnim = false;
        canLeaveState = false;
        timeSinceBegining = 0f;
        endStarted = false;
        killAfterEnd = false;
        startControlled = false;

        EventManager.AddListener(CustomMessage.EndOfControlNPC, EndOfControlNPC);
        // GetComponentInParent also searches the target itself, so a ControllableEnemy on the
        // target's own object is found too.
        ControllableEnemy controllableEnemy = target.transform.GetComponentInParent<ControllableEnemy>();
        if(controllableEnemy != null && controllableEnemy.controlledGameObject != null)
        {
            if(controllableEnemy == null)
            {
                MagicDebug.DebugLogError("contr ennemi null");
            }
            else if(controllableEnemy.controlledGameObject == null)
            {
                MagicDebug.DebugLogError("contr ennemi controlled GO null");
            }
            targetControlled = controllableEnemy.controlledGameObject.GetComponent<Custom2DController>();
        }
        else
        {
            targetControlled = target.gameObject.GetComponent<Custom2DController>();
        }
        // Links the controlled character's state machine back to this player's controller.
        targetControlled.GetComponent<ControlledStateMachine>().playerController = playerStatemachine.controller;

        target.stateMachine.SendMessageToStateMachine(EnemyStateMachineMessage.DesactivateUIButton);

        playerStatemachine.controller.EnableInputs = false;
        playerStatemachine.controller.DesactivateDamageReceiver(true);

        playerStatemachine.controller.Animator.SetTrigger("StartControlling");
        playerStatemachine.controller.Animator.SetBool("IsControlling", true);
        // The player's physics collider sits on the Enemy layer during control; Exit puts it back
        // on Player.
        playerStatemachine.controller.physicCol.gameObject.layer = LayerMask.NameToLayer("Enemy");
        playerStatemachine.controller.Fight.CanApplyDamage = false;
        playerStatemachine.controller.GenerateFightZones = false;
        EventManager.SendMessage(CustomMessage.RefreshPlayerList);

        if (!nextControlIsFake)
        {
            foreach (SoulToInstantiate soul in soulToInstantiate)
            {
                soul.done = false;
            }
            // Runs on the player's controller, so the coroutine lives on that object rather than
            // on this state.
            playerStatemachine.controller.StartCoroutine(InstantiateSouls());
        }
        nextControlIsFake = false;

        base.Enter();
        // Achievement tracking is skipped for AI-driven players.
        if(!StateMachine.controller.GetIsPlayerIA() )
        SingletonNoEdit<AchievementManager>.singleton.CheckAchievementsStatusByName(AchievementName.ControlFreak, StateMachine.controller);
    }

    public IEnumerator InstantiateSouls()
    {
        float time = 0f;
        // The array is refiltered each frame, so a soul spawned this frame drops out on the next
        // one. Example: delays 0.1, 0.3 and 0.5 at 60 fps spawn on frames 7, 19 and 31, and the
        // loop ends after all three.
        var remainingSoul = soulToInstantiate;
        while (remainingSoul.Length > 0)
        {
            time += Time.deltaTime;
            remainingSoul = remainingSoul.Where(soul => soul.done == false).ToArray();
            foreach (SoulToInstantiate soul in remainingSoul)
            {
                if (time > soul.delay)
                {
                    soul.done = true;
                    GameObject go = FxSpawner.SpawnFx
                    (
                        soul.soulToInstantiate,
                        playerStatemachine.controller.transform.position,
                        Quaternion.identity,
                        true
                    );

                    GoToTargetObject gttO = go.GetComponent<GoToTargetObject>();
                    // Souls aim at the AI's visual centre only when the AI asks for it.
                    if (target is AI2DController && (target as AI2DController).controlTargetUseVisualOffset)
                    {
                        gttO.globalTargetOffset = target.VisualCenterOffset.ToVector3();
                    }
                    else
                    {
                        gttO.globalTargetOffset = Vector3.right * 0.001f;
                    }
                    gttO.target = target.transform;
                }
            }
            yield return null;
        }

    }

    public override void FixedUpdateState()
    {
        // Counts from Enter whether or not the animation has started, which feeds the 2 s cap
        // below.
        timeSinceBegining += Time.fixedDeltaTime;
        if (endStarted == false)
        {
            if (startControlled == false)
            {
                bool startControllingAnimActive = playerStatemachine.controller.IsAnimatorStateWithNameActive("StartControlling");
                if (startedControlStartAnim == false && startControllingAnimActive)
                {
                    startedControlStartAnim = true;
                }
                // Control begins when the animation reaches 0.9, when 2 s have passed, or when the
                // animation ran and has since left. ControlNPCStarted sets startControlled, so
                // this fires once.
                if ((startControllingAnimActive && playerStatemachine.controller.GetAnimatorStateTime() >= 0.9f) || timeSinceBegining >= MAX_TIME_START_CONTROL_ANIM || (startedControlStartAnim && startControllingAnimActive == false))
                {
                    ControlNPCStarted();
                }
            }
        }
        else
        {
            // Waits until no Controlling-tagged state is active or the graphics are hidden, so the
            // exit animation can play out first.
            if (playerStatemachine.controller.IsAnimatorStateWithTagActive("Controlling") == false || playerStatemachine.controller.graphics.activeSelf == false)
            {
                canLeaveState = true;
                if (killAfterEnd)
                {
                    // The death is attributed to whoever last hit the controlled character.
                    playerStatemachine.controller.Death(targetControlled.LastKiller);
                    return;
                }
                else
                {
                    playerStatemachine.controllerPlayer.CanControlEnemyCooldown = cooldownAfterLeaving;
                    StateMachine.TransitionTo("NormalMovement");
                    return;
                }
            }
        }
        base.FixedUpdateState();
    }

    public void ControlNPCStarted()
    {
        startedControlStartAnim = true;
        SetArrowIconOnControlled();
        // The target takes the player's prefab id before StartBeingControlled hands it the
        // player's controller.
        target.UniquePlayerPrefabID = playerStatemachine.controller.UniquePlayerPrefabID;
        target.stateMachine.SendMessageToStateMachine(EnemyStateMachineMessage.StartBeingControlled, playerStatemachine.controller);
        // Snaps the driven character onto the target's position, which matters when the driven
        // object is a separate GameObject.
        targetControlled.transform.position = target.transform.position;
        playerStatemachine.controller.TransferBonusToOtherController(targetControlled);
        startControlled = true;
        playerStatemachine.controller.HideAll(true);
        playerStatemachine.controller.DisabledGravity = true;
        playerStatemachine.controller.SetFXEmitterActive(false);
        playerStatemachine.controller.GroundCheckComp.Clear();
    }

    public void SetArrowIconOnControlled()
    {
        // The multiplier on the visual centre offset is 2.5 in PvP modes and 1.75 otherwise.
        float scaleBonus =  SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() ? 2.5f : 1.75f;
        if (playerStatemachine.controller.ArrowIcon)
        {
            targetControlled.ArrowIcon = playerStatemachine.controller.ArrowIcon;
            playerStatemachine.controller.ArrowIcon.transform.SetParent(targetControlled.transform, false);
            // Dividing by lossyScale turns the world offset into parent-local units. Example:
            // offset y 1, PvP factor 2.5, lossyScale.y 0.5 gives local y 5, which is 2.5 world
            // units above the pivot when unrotated.
            targetControlled.ArrowIcon.transform.localPosition = new Vector3(targetControlled.VisualCenterOffset.x * scaleBonus / targetControlled.transform.lossyScale.x, (targetControlled.VisualCenterOffset.y * scaleBonus) / targetControlled.transform.lossyScale.y);
            targetControlled.CheckArrowIcon();
        }

        if (playerStatemachine.controller.LifeBar)
        {
            targetControlled.LifeBar = playerStatemachine.controller.LifeBar;
            playerStatemachine.controller.LifeBar.transform.SetParent(targetControlled.graphics.transform, false);
            // The life bar goes under the graphics transform at 0.9 of the arrow's scaled offset.
            targetControlled.LifeBar.transform.localPosition = new Vector3(targetControlled.VisualCenterOffset.x * scaleBonus / targetControlled.graphics.transform.lossyScale.x, (targetControlled.VisualCenterOffset.y * scaleBonus) / targetControlled.graphics.transform.lossyScale.y) * 0.9f;
        }
    }

    public override bool CanExitState(string nextTag)
    {
        // Online, NormalMovement and Dead can always interrupt control; every other target state
        // waits for canLeaveState.
        if (PlayerNetSpawner.isOnline)
        {
            if (nextTag == "NormalMovement" || nextTag == "Dead")
                return true;
        }
        return canLeaveState;
    }

    public override void Exit()
    {
        EventManager.RemoveListener(CustomMessage.EndOfControlNPC, EndOfControlNPC);
        playerStatemachine.controller.EnableInputs = true;
        playerStatemachine.controller.ActivateDamageReceiver();
        playerStatemachine.controller.Animator.SetBool("IsControlling", false);
        playerStatemachine.controller.Invisible = false;
        playerStatemachine.controller.GenerateFightZones = true;
        playerStatemachine.controller.physicCol.gameObject.layer = LayerMask.NameToLayer("Player");
        playerStatemachine.controller.DisabledGravity = false;
        // The character collider stays off until the coroutine sees no overlap with the mask, so
        // the player is not pushed out of the enemy it just left. In PvP the mask also includes
        // PlayerCharacterCollision.
        playerStatemachine.controller.EnableCharacterCollider(false);
        int mask = SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp() ? LayerMask.GetMask("PlayerCharacterCollision", "CharacterCollision") : LayerMask.GetMask("CharacterCollision");
        playerStatemachine.controller.StartCoroutine(MagicGameObject.ApplyActionIfCollisionIfNotTouchingLayer(playerStatemachine.controller.CharacterCollider.LastCustom(), mask, () => { playerStatemachine.controllerPlayer.EnableCharacterCollider(true); }));
        playerStatemachine.controller.ShowAll();
        playerStatemachine.controller.SetFXEmitterActive(true);
        playerStatemachine.controller.Fight.CanApplyDamage = true;
        EventManager.SendMessage(CustomMessage.PlayerSpawned);

        playerStatemachine.controller.GroundCheckComp.CheckOnceGrounded();

        playerStatemachine.controller.UpdatePowerVisual();
        // Restores the skin from the hardware's PvP data in PvP modes, and otherwise from the
        // saved skin for that character.
        int skinId = -1;
        if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
        {
            skinId = PlayerNetSpawner.GetHardWareFromPlayer(playerStatemachine.controller).pvpData.skinId;
        }
        else
        {
            skinId = SaveManager.GetSavedData().savedGameValues.GetSkinForCharacter(PlayerNetSpawner.GetHardWareFromPlayer(playerStatemachine.controller).playerprefabIndex);
        }
        playerStatemachine.controller.ChangeSkin(skinId);
        base.Exit();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        EventManager.RemoveListener(CustomMessage.EndOfControlNPC, EndOfControlNPC);
    }

    /// <summary>
    /// Handles a broadcast event: events from AIs other than targetControlled are ignored.
    /// </summary>
    public void EndOfControlNPC(object sender)
    {
        if (playerStatemachine == null)
            return;
        AI2DController ai = (AI2DController)sender;
        if (targetControlled == ai)
        {
            endStarted = true;
            playerStatemachine.controller.Invisible = false;
            playerStatemachine.controller.AnimationEventHandler.ResetMagicBox();
            playerStatemachine.controller.AnimationEventHandler.SetCannotMoveMagicBox();
            playerStatemachine.controller.RigidB2D.velocity = Vector2.zero;
            playerStatemachine.controller.IgnoreCollisionWith(ai);
            playerStatemachine.controller.EnableCharacterColliderWhenPossible();
            // Places the player above the AI along the AI's up vector. Example: a player visual
            // centre y of 1 puts it 1.5 units up, with z forced to 0.
            playerStatemachine.controller.transform.position = new Vector3(ai.transform.position.x, ai.transform.position.y, 0) + ai.transform.up * playerStatemachine.controller.VisualCenterOffset.y * 1.5f;
            playerStatemachine.controller.ShowAll();
            playerStatemachine.controller.AnimatorPlay("Idle");
            playerStatemachine.controller.Animator.SetBool("IsControlling", false);
            playerStatemachine.controller.Animator.ResetTrigger("StartControlling");
            // The kill is deferred to FixedUpdateState so the end animation can play first.
            if (ai.IsDead)
            {
                killAfterEnd = true;
            }
            else
            {
                string fxControlNpc;
                if (SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
                {
                    fxControlNpc = GlobalParam.FxList.fxReferences.fxControlNpcPvP;
                }
                else
                {
                    fxControlNpc = GlobalParam.FxList.fxReferences.fxControlNpcAdventure;
                }
                GameObject fx = FxSpawner.SpawnFx
                (
                    fxControlNpc,
                    ai,
                    true
                );
                // In PvP the end FX is tinted with the player's team colour.
                if(playerStatemachine.controller && fx && SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
                {
                    IColorHelper.ApplyColorToGameObject(SingletonMagic<GlobalGameplayManager>.singleton.pvpBehavior.GetTeamColourOfPlayer(playerStatemachine.controller), fx, true, true);
                }
            }
            EventManager.SendMessage(CustomMessage.RefreshPlayerList);
        }
    }

    public override void GetTransitionParam(object param)
    {
        // Parameters that are not a Custom2DController leave the previous target in place.
        base.GetTransitionParam(param);
        Custom2DController controller = param as Custom2DController;
        if (controller != null)
        {
            target = controller;
        }
    }

    public override void ReceiveMessage(System.Enum enumValue, object value = null)
    {
        base.ReceiveMessage(enumValue, value);
        // Only SpawnedArrowIcon is handled: it re-attaches an arrow icon that spawned after
        // control had already started.
        PlayerStateMachineMessage playerStateMachineMessage = (PlayerStateMachineMessage)enumValue;
        switch (playerStateMachineMessage)
        {
            case PlayerStateMachineMessage.SpawnedArrowIcon:
                SetArrowIconOnControlled();
                break;
        }
    }
}
