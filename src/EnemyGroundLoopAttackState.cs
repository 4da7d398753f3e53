/*
 * Runs an enemy's looping attack. Enter freezes movement, picks the loop attack and starts its
 * animation. UpdateState drives curve-based movement, the delayed loop object or FX, and
 * input-driven aiming, and FixedUpdateState ends the loop when a randomly rolled duration runs
 * out. StartOut plays the exit animation and stores the final angle, which ReceiveMessage uses to
 * fire the projectile when the attack waits for a spawn event. The state moves to AfterAttack on a
 * Hit, or once the started attack leaves its Attack-tagged and turn-around states. Exit undoes
 * what Enter changed and records direction and time so the next entry can keep the aim angle.
 */
using Magic.Helpers;
using Magic.StateMachine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Spine.Unity;
using VelveTec;

[Serializable]
public class EnemyGroundLoopAttackState : State
{
    /// <summary>
    /// Effect name passed to FxSpawner when the loop object activates; an empty string or "None"
    /// spawns nothing.
    /// </summary>
    [CharacterFxName] public string fxToSpawn;
    /// <summary>
    /// Switched on once the attack animation has run for timeBeforeActivation, and switched off by
    /// StartOut, OnlineEndLoop and Exit; the FX spawn is nested in the same branch, so without this
    /// object no FX is spawned.
    /// </summary>
    public GameObject goToActivateDuringLoop;
    [Header("Visual")]
    public BoneFollower visualBoneFollower;
    /// <summary>
    /// UpdateState may swap this for the spawned FX's Animator.
    /// </summary>
    public Animator visualAnimator;
    public string playAnimationName;
    public string fadeOutAnimationName;
    #region Projectile behavior
    [Header("Projectile behavior")]
    public bool aimingBehavior = false;
    /// <summary>
    /// Its overrideAlpha is faded in on entry and zeroed on turn-arounds and projectile spawn, and
    /// its rotation follows the aim angle plus 90 degrees.
    /// </summary>
    public SkeletonUtilityBone boneOverride;
    #endregion
    #region Private fields
    private AI2DController controller;
    private bool startedAttackAnim = false;
    /// <summary>
    /// Movement ratios read in Enter before being zeroed; UpdateState scales them by the attack's
    /// movement curves.
    /// </summary>
    private float normalXMovementRatio = 0;
    private float normalYMovementRatio = 0;
    /// <summary>
    /// Bounds for the random loop length rolled in each Enter; FixedUpdateState can still extend
    /// it.
    /// </summary>
    [Range(0f, 100f)] public float minDuration = 2.5f;
    [Range(0f, 100f)] public float maxDuration = 5;
    private float totalDuration;
    private bool startedOutAnim;
    private bool startedGoToActivate = false;
    private float timeSinceEnter;
    /// <summary>
    /// Fallback limit on timeSinceInState after which the attack counts as started even if no
    /// Attack-tagged animator state was seen.
    /// </summary>
    private const int MAX_FRAME_WAIT_ANIM = 60;
    private GameObject spawnedAimingUI;
    /// <summary>
    /// Handle of the running alpha fade, kept so a new fade or a zeroing can stop it first; two
    /// fades running together would overwrite each other every frame.
    /// </summary>
    private Coroutine changeBoneAimingOverride;
    private GameObject spawnedFx;
    private Animator configuredVisualAnimator;
    private bool wasDoingAimingUturn = false;
    /// <summary>
    /// Aim angle in degrees, where 0 faces right and 180 faces left; -1 marks it as unset so Enter
    /// picks a default.
    /// </summary>
    private float angle;
    private float lastTime;
    private float lastDir;
    /// <summary>
    /// Seconds after the last Exit beyond which Enter discards the stored aim angle.
    /// </summary>
    private const float MAX_TIME_RESET_ANGLE = 30f;
    /// <summary>
    /// Interruptible flag saved in Enter and put back in Exit, since the loop forces it off.
    /// </summary>
    private bool lastInterruptible;
    #endregion
    #region Public fields
    /// <summary>
    /// Delay, counted only after the attack animation has started, before goToActivateDuringLoop
    /// and the FX appear.
    /// </summary>
    public float timeBeforeActivation = 1f;
    [FormerlySerializedAs("canUturnDuringAiming")] public bool canUturn = true;
    /// <summary>
    /// Arrow offset from the controller; x is multiplied by the sprite direction so the arrow sits
    /// on the facing side.
    /// </summary>
    public Vector3 aimingUIoffset = new Vector3(5, 10, 0);
    public float maxYAiming = 0.5f;
    public float aimingSpeed = 5f;
    #endregion
    public override void Init()
    {
        controller = StateMachine.controllerAI;
        // Keeps the inspector Animator so Exit can restore it after a spawned FX's Animator has
        // replaced visualAnimator.
        configuredVisualAnimator = visualAnimator;
        angle = -1f;

        base.Init();
    }

    public override void Enter()
    {
        timeSinceEnter = 0;
        startedGoToActivate = false;
        startedAttackAnim = false;
        controller.CanChooseToMove = false;
        controller.IsJumping = false;
        controller.SetAlwaysFace(false);
        controller.ResetTarget();
        wasDoingAimingUturn = false;

        // The loop can't be interrupted while it runs; the previous value is saved so Exit
        // restores it instead of forcing true.
        lastInterruptible = controller.Fight2D.isInterruptible;
        controller.Fight2D.isInterruptible = false;
        
        // Only non-aiming loops lock flipping; aiming loops may turn the character from the aim
        // angle instead.
        if (!aimingBehavior && controller.GetIsControlled()) controller.CanFlipCharacter = false;

        controller.FightE.ChooseLoopAttack();

        controller.AnimatorCrossFade("EnterLoopAttack", 0.15f);
        controller.Animator.SetBool("LoopAttack", true);

        // Saves the current ratios before zeroing them, so the enemy stands still until
        // UpdateState applies the attack curves.
        normalXMovementRatio = controller.CurrentXAnimMovementRatio;
        normalYMovementRatio = controller.CurrentYAnimMovementRatio;
        controller.CurrentXAnimMovementRatio = 0;
        controller.CurrentYAnimMovementRatio = 0;
        controller.DesiredSpeedX = 0;

        startedOutAnim = false;
        // Float Random.Range can return either bound, so with the defaults the loop length is
        // between 2.5 and 5.
        totalDuration = UnityEngine.Random.Range(minDuration, maxDuration);
        // While the attack removes character collisions, the physics collider moves to the Enemy
        // layer; Exit re-applies character collision through a coroutine.
        if (controller.FightE.CurrentEnemyAttack.removeCharacterCollider)
        {
            controller.physicCol.gameObject.layer = LayerMask.NameToLayer("Enemy");            
        }

        // Clears an arrow left from a previous entry before a new one may be created.
        if (spawnedAimingUI)
        {
            MagicGameObject.Destroy(spawnedAimingUI);
            spawnedAimingUI = null;
        }

        if (aimingBehavior)
        {
            if (GlobalGameParam.singleton.aimingUIArrowPrefab)
            {
                spawnedAimingUI = GameObject.Instantiate(GlobalGameParam.singleton.aimingUIArrowPrefab);
                // Places the arrow at the offset mirrored to the facing side; with offset (5, 10)
                // and direction -1 it sits at (-5, 10) from the controller.
                spawnedAimingUI.transform.position = controller.GetPosition() + new Vector3(aimingUIoffset.x * controller.GetSpriteDirection(), aimingUIoffset.y);
            }

            if (boneOverride)
            {
                // Stops any running fade so two coroutines don't write overrideAlpha at once, then
                // fades it from 0 to 1 over half a second.
                if (changeBoneAimingOverride != null)
                    controller.StopCoroutine(changeBoneAimingOverride);
                changeBoneAimingOverride = controller.StartCoroutine(OverrideAlphaBone(0, 1, .5f));
            }
        }

        // The previous angle is reused only when the enemy faces the same way as at the last Exit
        // and that Exit was at most 30 seconds ago; lastDir starts at 0, so a first entry with a
        // nonzero direction resets it.
        if (controller.GetSpriteDirection() != lastDir || lastTime + MAX_TIME_RESET_ANGLE < Time.time)
        {
            angle = -1f;
        }
        if (angle == -1f)
        {
            // Default aim is straight ahead: 0 degrees when facing right or at direction 0, 180
            // when facing left.
            angle = controller.GetSpriteDirection() >= 0 ? 0 : 180;
        }

        if (spawnedAimingUI)
        {           
            // Offline or on the owning client the arrow is placed locally; remote copies receive
            // it through OnlineSyncAimingUI.
            if (!PlayerNetSpawner.isOnline || controller.MyPhotonView.isMine)
            {
                spawnedAimingUI.transform.position = controller.GetPosition() + new Vector3(aimingUIoffset.x * controller.GetSpriteDirection(), aimingUIoffset.y);
                // The arrow's z rotation is the aim angle minus 90, so an aim of 0 gives -90 and
                // 180 gives 90.
                spawnedAimingUI.transform.rotation = Quaternion.Euler(0, 0, angle - 90);
            }
        }

        controller.FightE.ForceAllyLoopAttack();

        base.Enter();
    }

    public void ResetAngle()
    {
        angle = -1f;
    }


    /// <summary>
    /// Lerps overrideAlpha from startValue to newValue; ratio is computed before the time step is
    /// added, so the first frame writes startValue and the last frame's ratio of 1 or more is
    /// clamped by Mathf.Lerp to exactly newValue. With duration 0.5 and 0.2-second frames the
    /// ratios are 0, 0.4, 0.8, then 1.2 clamped to 1.
    /// </summary>
    IEnumerator OverrideAlphaBone(float startValue, float newValue, float duration)
    {
        float time = 0;
        float ratio = 0;
        while (ratio < 1)
        {
            ratio = time / duration;
            boneOverride.overrideAlpha = Mathf.Lerp(startValue, newValue, ratio);
            yield return null;
            time += Time.deltaTime;
        }
    }
    public override void UpdateState()
    {
        if (startedAttackAnim)
        {
            // Curve values are read at the current animator state time and multiply the ratios
            // saved in Enter; a curve with no keys leaves that ratio at the zero set in Enter.
            if (controller.FightE.CurrentAttack.xMovement.length > 0)
            {
                controller.CurrentXAnimMovementRatio = normalXMovementRatio * controller.FightE.CurrentAttack.xMovement.Evaluate(controller.GetAnimatorStateTime());
            }
            if (controller.FightE.CurrentAttack.yMovement.length > 0)
            {
                controller.CurrentYAnimMovementRatio = normalYMovementRatio * controller.FightE.CurrentAttack.yMovement.Evaluate(controller.GetAnimatorStateTime());
            }

            // Runs once per entry, when the loop object exists and timeSinceEnter has passed
            // timeBeforeActivation.
            if (goToActivateDuringLoop && !startedGoToActivate && timeSinceEnter > timeBeforeActivation)
            {
                startedGoToActivate = true;
                if (goToActivateDuringLoop)
                {
                    goToActivateDuringLoop.SetActive(true);
                    if (visualBoneFollower)
                        visualBoneFollower.enabled = true;
                    if (visualAnimator)
                    {
                        visualAnimator.Play(playAnimationName);
                        visualAnimator.gameObject.SetActive(true);
                    }


                }
                // The spawned FX's Animator replaces visualAnimator for the rest of the loop, so
                // StartOut's fade-out plays on the FX; Exit releases the FX to PrefabPool and
                // restores the configured Animator.
                if (fxToSpawn != string.Empty && fxToSpawn != "None")
                {
                    spawnedFx = FxSpawner.SpawnFx(fxToSpawn, controller);
                    if (spawnedFx) 
                    {
                        visualAnimator = spawnedFx.GetComponentInChildren<Animator>();
                        if (visualAnimator)
                        {
                            visualAnimator.Play(playAnimationName);

                        }
                    }
                }
            }
            else
            {
                // timeSinceEnter only grows once the attack has started, so the activation delay
                // is measured from the start of the attack animation, not from Enter.
                timeSinceEnter += Time.deltaTime;
            }
        }

        if (!startedAttackAnim)
        {
            // Keeps the exit check below from firing during the cross-fade from EnterLoopAttack;
            // the 60 limit ends this wait if no Attack-tagged state ever appears.
            if (controller.IsAnimatorStateWithTagActive("Attack") || timeSinceInState > MAX_FRAME_WAIT_ANIM)
            {
                startedAttackAnim = true;
            }
        }

        // A Hit ends the loop at once; otherwise, after the attack has started, leaving
        // Attack-tagged states ends it unless one of the two turn-around states is playing.
        if ((controller.IsAnimatorStateWithTagActive("Hit")) || (startedAttackAnim && !controller.IsAnimatorStateWithTagActive("Attack") && !controller.IsAnimatorStateWithNameActive("LoopAttackLoopToUturn") && !controller.IsAnimatorStateWithNameActive("UturnToLoopAttackLoop")))
        {
            StateMachine.TransitionTo("AfterAttack");
            return;
        }
        else
        {
            if (aimingBehavior && !startedOutAnim)
            {
                float targetVertical = controller.inputHandler.data.vertical;
                float targetHorizontal = controller.inputHandler.data.horizontal;

                // MovementUtility.Aiming returns the new angle from the stick input and the
                // current angle.
                angle = MovementUtility.Aiming(targetVertical, targetHorizontal, angle, controller);
                
                if (controller.GetIsControlled() && controller.inputHandler && !startedOutAnim && canUturn)
                {
                    controller.FightE.ForceAllyLoopAttack();
                    // Angles between 90 and 270, or below -90, face left: 135 and -135 give -1,
                    // while 45 and -45 give 1. The ally is forced into its loop attack and given
                    // the same direction.
                    controller.MeshDirectionChoose(((angle > 90 && angle < 270) || angle < -90) ? -1 : 1);
                    controller.FightE.ForceDirectionChooseAlly(controller.GetSpriteDirection());
                }

                if (spawnedAimingUI)
                {
                    if (!PlayerNetSpawner.isOnline || controller.MyPhotonView.isMine)
                    {
                        spawnedAimingUI.transform.position = controller.GetPosition() + new Vector3(aimingUIoffset.x * controller.GetSpriteDirection(), aimingUIoffset.y);
                        spawnedAimingUI.transform.rotation = Quaternion.Euler(0, 0, angle - 90);
                    }
                }

                if (boneOverride != null)
                    boneOverride.transform.rotation = Quaternion.Euler(0, 0, angle + 90);
            }

            //Disable bone aiming visual while doing the turning animation
            if (aimingBehavior && boneOverride)
            {
                // While turning around the aiming bone is hidden; on the first frame after, it
                // fades back from its current alpha to 1 over 0.15 seconds.
                if (controller.IsAnimatorStateWithNameActive("LoopAttackLoopToUturn") || controller.IsAnimatorStateWithNameActive("UturnToLoopAttackLoop"))
                {
                    boneOverride.overrideAlpha = 0;
                    wasDoingAimingUturn = true;
                }
                else if (wasDoingAimingUturn)
                {
                    wasDoingAimingUturn = false;
                    if (changeBoneAimingOverride != null)
                        controller.StopCoroutine(changeBoneAimingOverride);
                    changeBoneAimingOverride = controller.StartCoroutine(OverrideAlphaBone(boneOverride.overrideAlpha, 1, 0.15f));
                }
            }
        }

        base.UpdateState();
    }

    /// <summary>
    /// Writes a presence flag, then position and rotation only if an arrow exists; the reader
    /// consumes values in the same order. A receiver without an arrow still reads both values so
    /// the stream stays aligned, then discards them.
    /// </summary>
    public void OnlineSyncAimingUI(PhotonStream stream)
    {
        if (stream.isWriting)
        {
            if (spawnedAimingUI != null)
            {
                stream.SendNext(true);
                stream.SendNext(spawnedAimingUI.transform.position);
                stream.SendNext(spawnedAimingUI.transform.rotation);
            }
            else
            {
                stream.SendNext(false);
            }
        }
        else
        {
            bool activ = (bool)stream.ReceiveNext();
            if (activ)
            {
                Vector3 position = (Vector3)stream.ReceiveNext();
                Quaternion rotation = (Quaternion)stream.ReceiveNext();
                if (spawnedAimingUI != null)
                {
                    spawnedAimingUI.transform.position = position;
                    spawnedAimingUI.transform.rotation = rotation;
                }
            }
        }
    }
    /// <summary>
    /// Repeats StartOut's visual steps but neither sends the RPC nor changes the angle, so invoking
    /// it does not broadcast again.
    /// </summary>
    public void OnlineEndLoop()
    {
        startedOutAnim = true;
        if (goToActivateDuringLoop)
        {
            goToActivateDuringLoop.SetActive(false);
        }
        controller.AnimatorCrossFade("ExitLoopAttack", 0.15f);
        if (visualAnimator)
            visualAnimator.Play(fadeOutAnimationName);
        if (visualBoneFollower)
            visualBoneFollower.enabled = false;
    }

    public override void FixedUpdateState()
    {
        // Within four fixed steps of the rolled end, held loop-attack input, or being a remote
        // copy online, pushes the end back by one step. With totalDuration 3 and steps of 0.02 the
        // window is 2.92 to 3.08; each step adds 0.02 to both time and end, so the loop lasts
        // while input is held and a remote copy's timer is kept from ending it here.
        if (controller.GetIsControlled() && Mathf.Abs(timeSinceInState - totalDuration) < Time.fixedDeltaTime * 4)
        {
            if (controller.FightE.loopAttackActions.AnyCustom(action => controller.inputHandler.GetInputValue(action.inputId)) || (PlayerNetSpawner.isOnline && !controller.MyPhotonView.isMine))
                totalDuration += Time.fixedDeltaTime;
        }

        // Passing the current angle means StartOut only sets startedOutAnim and plays the exit
        // visuals here.
        if (!startedOutAnim && timeSinceInState > totalDuration)
        {
            StartOut(angle);
        }
        base.FixedUpdateState();
    }

    public bool CanStartOut()
    {
        return !startedOutAnim;
    }

    public void StartOut(float angleParam)
	{
        // Only the owning client broadcasts the exit to the other clients.
        if (PlayerNetSpawner.isOnline && controller.MyPhotonView.isMine)
            controller.MyPhotonView.RPC("ExitLoopAttackRPC", PhotonTargets.Others);

        // Setting this stops aiming updates and keeps FixedUpdateState from starting the exit
        // again.
        startedOutAnim = true;
        if (goToActivateDuringLoop)
        {
            goToActivateDuringLoop.SetActive(false);
        }
        controller.AnimatorCrossFade("ExitLoopAttack", 0.15f);
        if (visualAnimator)
            visualAnimator.Play(fadeOutAnimationName);
        if (visualBoneFollower)
            visualBoneFollower.enabled = false;

        // Stores the angle the projectile will be fired at in ReceiveMessage.
        angle = angleParam;
    }

    public override void Exit()
    {
        controller.CanChooseToMove = true;
        // Ratios go back to 1, not to the values saved in Enter.
        controller.CurrentXAnimMovementRatio = 1;
        controller.CurrentYAnimMovementRatio = 1;

        controller.Fight2D.isInterruptible = lastInterruptible;

        if (!aimingBehavior && controller.GetIsControlled()) controller.CanFlipCharacter = true;

        if (controller.FightE.CurrentEnemyAttack.removeCharacterCollider)
        {
            // In PvP the collision check also includes CharacterCollision.
            int layer = GlobalGameplayManager.singleton.CurrentGameModeImplyPvp() ? (1 << LayerMask.NameToLayer("CharacterCollision")) | (1 << LayerMask.NameToLayer("PlayerCharacterCollision")) : 1 << LayerMask.NameToLayer("PlayerCharacterCollision");

            // Hands the first physics collider, the layer mask and a callback that calls
            // ApplyCharacterCollision to a coroutine run on the controller; each layer index
            // becomes one bit, so in PvP the mask has two bits set.
            controller.StartCoroutine(
            MagicGameObject.ApplyActionIfCollisionIfNotTouchingLayer(controller.PhysicColComp.FirstOrDefault(), layer
                , () => {
                    controller.ApplyCharacterCollision();
                }));
        }

            
        if (controller.IsAnimatorStateWithTagActive("Attack"))
        {
            controller.AnimatorCrossFade("Idle", 0.15f);
        }
        controller.Animator.SetBool("LoopAttack", false);
        if (goToActivateDuringLoop)
        {
            goToActivateDuringLoop.SetActive(false);
        }
        // A pooled effect's Animator belongs to the pool, so the serialized reference is restored
        // before the serialized-animator cleanup below.
        if (spawnedFx)
        {
            PrefabPool.Release(spawnedFx);
            spawnedFx = null;
            visualAnimator = configuredVisualAnimator;
        }
        if (visualAnimator)
        {
            // The serialized Animator is hidden and switched to its fade-out animation; the next
            // activation plays playAnimationName and shows it again.
            visualAnimator.gameObject.SetActive(false);
            visualAnimator.Play(fadeOutAnimationName);
        }
        controller.Fight.AttackColliderOff();

        //Face player
        List<Custom2DController> playersList = null;
        // Turns to face the nearest player reported by GetplayersList, if there is one.
        controller.GetplayersList(ref playersList);
        if (playersList.Count > 0)
            controller.SetFaceTarget(TordeLinGeometry.GetClosestController(playersList, controller.GetPosition()).transform.position);

        if (spawnedAimingUI)
        {
            MagicGameObject.Destroy(spawnedAimingUI);
            spawnedAimingUI = null;
        }

        // Only an exit that skipped StartOut, such as on a Hit, zeroes the bone alpha here.
        if (aimingBehavior && !startedOutAnim && boneOverride)
        {
            if (changeBoneAimingOverride != null)
                controller.StopCoroutine(changeBoneAimingOverride);
            boneOverride.overrideAlpha = 0;
        }

        controller.FightE.AllyOutOfLoopAttack();

        // Recorded for the next Enter, which keeps the aim angle only for the same direction
        // within 30 seconds.
        lastTime = Time.time;
        lastDir = controller.GetSpriteDirection();

        base.Exit();
    }

    public override void GetTransitionParam(object param)
    {
        base.GetTransitionParam(param);
    }

    public override void ReceiveMessage(Enum enumValue, object value)
    {
        EnemyStateMachineMessage message = (EnemyStateMachineMessage)enumValue;
        switch (message)
        {
            case EnemyStateMachineMessage.SpawnProjectile:
                {
                    // Runs only for attacks that wait for an animation event to fire; the arrow
                    // and aiming bone are hidden first.
                    if ((controller.FightE.CurrentAttack as EnemyAttack).waitEventForSpawnProjectile)
                    {
                        if (spawnedAimingUI)
                        {
                            MagicGameObject.Destroy(spawnedAimingUI);
                            spawnedAimingUI = null;
                        }

                        if (aimingBehavior && boneOverride)
                        {
                            if (changeBoneAimingOverride != null)
                                controller.StopCoroutine(changeBoneAimingOverride);
                            boneOverride.overrideAlpha = 0;
                        }

                        // If the facing has changed since the angle was set, the angle is mirrored
                        // across the vertical: the three steps give -angle - 180, so 30 becomes
                        // -210, which points the same way as 150.
                        float newDir = ((angle > 90 && angle < 270) || (angle < -90 && angle > -270)) ? -1 : 1;
                        if (newDir != controller.GetSpriteDirection())
                        {
                            angle += 90;
                            angle *= -1;
                            angle -= 90;
                        }

                        // Fires projectile 0 along the direction vector built from the angle.
                        controller.FightE.SpawnProjectile(0, MagicGeometry.Vector2FromAngle(angle));

                    }
                    break;
                }

        }
    }

    public override bool CanExitState(string tag)
    {
        // A Stun cannot interrupt the loop attack; other tags defer to the base rule.
        if (tag == "Stun") return false;

        return base.CanExitState(tag);
    }
}
