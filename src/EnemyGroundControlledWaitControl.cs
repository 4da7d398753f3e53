/*
 * A state in which a downed enemy lies waiting for a player to take it over. Enter saves and
 * clears the dead flag, may make the enemy untargetable, and sets its animator flags. It blocks
 * hit interruption and hides the toDesactivate objects, then plays an entry animation; in PvP
 * modes it disables control instead. Each physics step keeps the body on the ground and prunes
 * nearby players. It also fades a button prompt and its particle effect in or out, and lists the
 * enemy with each player as the latest nearly-dead enemy. ReceiveMessage drives the prompt and
 * starts the takeover. A timed handover then calls EffectiveGoNormalMovement, and Exit undoes
 * Enter's changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.StateMachine;
using Magic.Helpers;
using VelveTec;
using Rewired;
using UnityEngine;

[Serializable]
public class EnemyGroundControlledWaitControl: State
{
    #region Members
    public bool enemiesCannotAttackMe = true;
    public bool CanBeControlled = true;
    public bool canReceiveDamage;
    [ActionIdProperty(typeof(RewiredActions))]
    public int actionNeeded;
    public Transform UIButtonHolder;
    /// <summary>
    /// Objects switched off on Enter and back on in Exit.
    /// </summary>
    public GameObject[] toDesactivate;
    public bool playPreNearlyDeadAnim;
    public bool playFallingPreNearlyDeadAnim;
    [FxName]
    public string beforeControlFx;

    private AI2DController controller;
    private List<Custom2DController> playersList;
    private bool desactivatedUIButton;

    /// <summary>
    /// Input id and controller of the player that sent StartBeingControlled, handed to the enemy at
    /// the end of the transition.
    /// </summary>
    private int playerIdThatControl;
    private Custom2DController playerThatControl;
    private int layerGround;
    private bool wasDead;
    /// <summary>
    /// Negative means no takeover is in progress; from zero upward it counts seconds since
    /// StartBeingControlled.
    /// </summary>
    private float startedTransition = -1f;
    /// <summary>
    /// Controllers that reported being near; the prompt fades out whenever this becomes empty.
    /// </summary>
    private List<Custom2DController> nearControllers = new List<Custom2DController>();

    private SpriteRenderer UIHandler;
    private TextMesh UITextHandler;

    private InputVisual.GlyphInfo glyph = new InputVisual.GlyphInfo();

    private GameObject spawnedBeforeControlFx;
    private ParticleSystem[] beforeControlParticleSystems;

    private bool beforeControlFxActivated;
    /// <summary>
    /// Saved on Enter and restored in EffectiveGoNormalMovement, since Enter forces hit
    /// interruption off.
    /// </summary>
    private bool couldPlayHit = true;

    /// <summary>
    /// Current fade handle; each fade call takes it and its result replaces it.
    /// </summary>
    private Coroutine alphaRun = null;
    #endregion

    #region Methods
    public override void Init()
    {
        controller = StateMachine.controllerAI;
        if (UIButtonHolder)
        {
            // Instantiates the prompt under the holder at unit scale, then sets its sprite alpha
            // to 0 so it starts hidden.
            GameObject clone = UnityEngine.Object.Instantiate(PlayerUI.GetPlayerUI().UIButtonControl, UIButtonHolder);
            MagicGameObject.ChangeGlobalScaleTo(UIButtonHolder, Vector3.one);
            clone.transform.localPosition = Vector3.zero;
            clone.transform.localScale = Vector3.one;
            UIHandler = clone.GetComponentInChildren<SpriteRenderer>();
            if (UIHandler)
                UIHandler.color = new Color(UIHandler.color.r, UIHandler.color.g, UIHandler.color.b, 0);
        }

        // The text is looked up only once and also starts fully transparent.
        if (UITextHandler == null && UIHandler)
        {
            UITextHandler = UIHandler.GetComponentInChildren<TextMesh>();
            if (UITextHandler)
                UITextHandler.color = new Color(UITextHandler.color.r, UITextHandler.color.g, UITextHandler.color.b, 0);
        }
        
        base.Init();
    }
    public override void Enter()
    {
        // Remembers a prior death so that Exit can heal to full.
        if (controller.IsDead)
            wasDead = true;
        controller.IsDead = false;

        if (enemiesCannotAttackMe)
        {
            controller.Invisible = true;
            controller.DesactivateDamageReceiver(true);
        }

        controller.AlwaysGrounded = false;
        controller.Animator.SetBool(AnimToHashCode.alwaysGrounded, controller.AlwaysGrounded);
        // Grounded means the ground check currently reports at least one collider.
        controller.Animator.SetBool(AnimToHashCode.isGrounded, controller.GroundCheckComp.ColCount() > 0);
        
        // -1 detaches the enemy from any player's input until EffectiveGoNormalMovement assigns
        // one.
        controller.playerIdInputs = -1;
        desactivatedUIButton = false;
        startedTransition = -1f;

        controller.Animator.SetBool("NearlyDead", true);

        controller.Fight.AttackColliderOffEvenAlwaysOn();

        // Hit interruption is switched off for the whole wait; the previous value is kept for the
        // handover.
        couldPlayHit = controller.FightE.canAnimationBeInterruptedByHit;
        controller.FightE.canAnimationBeInterruptedByHit = false;
        controller.FallFromRoof();

        controller.CanBeCurrentlyControlledByPlayer = true;
        for(int i = 0;i < toDesactivate.Length; i++)
            toDesactivate[i].SetActive(false);
        // In PvP modes no entry animation plays and CanBeControlled is cleared; nothing in this
        // state sets it back to true.
        if(!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
        {
            if (playPreNearlyDeadAnim)
            {
                controller.AnimatorPlay("PreNearlyDead");
            }
            else if (playFallingPreNearlyDeadAnim &&controller.GroundCheckComp.ColCount() <= 0)
            {
                controller.AnimatorPlay("FallingPreNearlyDead");
            }
            else
            {
                controller.AnimatorPlay("NearlyDead");
            }
        }
        else
            CanBeControlled = false;
        // Independently of enemiesCannotAttackMe, damage is also blocked when canReceiveDamage is
        // false.
        if (!canReceiveDamage)
            controller.DesactivateDamageReceiver(true);

        EventManager.SendMessage(controller, CustomMessage.PlayerUnspawned);

        base.Enter();
        if(!SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
        {
            controller.ApplyIDColor(false);
        }
    }
    public override void FixedUpdateState()
    {

        layerGround = (1 << controller.groundLayer);

        // 40000 is 200 squared, so gravity and ground alignment run only within 200 units of the
        // camera.
        if (((Vector2) SingletonNoEdit<PlayerCamera>.singleton.GetCameraCompPosition() -
             (Vector2) controller.GetTransformPosition()).sqrMagnitude < 40000)
        {
            if (controller.handleSlopes)
                controller.HandleGravity(layerGround);

            if (controller.alignToGround)
                Custom2DController.AlignToGroundWithRaycast(controller);
        }

        controller.StickOnMovingPlatform();
        // The character collider is forced off on every physics step while waiting.
        controller.EnableCharacterCollider(false);
        if (CanBeControlled)
        {
            if (startedTransition < 0)
            {
                controller.GetplayersList(ref playersList);
                // Near controllers that died, were disabled, became invisible or left the ground
                // are dropped; if none remain, the prompt fades to alpha 0.
                nearControllers.RemoveAll((Player) => Player == null || Player.IsDead || !Player.gameObject.activeInHierarchy || Player.Invisible || !Player.GetIsGrounded());
                if (nearControllers.Count <= 0)
                {
                    alphaRun = InputVisual.ChangeImageSpriteAndTextAlpha(alphaRun, UIHandler, UITextHandler, 10, 0);
                }
                // Online, only local, non-transformed player controllers stay in the list.
                if (PhotonNetwork.connected)
                    playersList.RemoveAll((contro) => !(contro.MyPhotonView.isMine && contro.isPlayer && !contro.isTransformation));

                for (int i = 0; i < playersList.Count; ++i)
                {
                    if (controller != playersList[i] && playersList[i].isPlayer && !playersList[i].isTransformation &&
                        playersList[i].gameObject.activeInHierarchy)
                    {
                        (playersList[i] as PlayerControllerCustom).LastNearlyDeadEnemy.AddUniqueList(StateMachine
                            .controllerAI);
                    }
                }
            }
            else
            {
                // In a physics step this accumulates the fixed step; with 0.02s steps the 2-second
                // cap is passed after about 100 steps, unless the TransitionControllable animation
                // reaches 90% first.
                startedTransition += Time.deltaTime;
                if (startedTransition > 2f || (controller.IsAnimatorStateWithTagActive("TransitionControllable") && controller.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.9f))
                {
                    EffectiveGoNormalMovement();
                    // Returning here skips the effect handling, the spawner registration and
                    // base.FixedUpdateState for this step.
                    return;
                }
            }
        }
        // The pre-control effect follows the prompt outside PvP. It is spawned once, emits while
        // the prompt is enabled and visible, and has its emission cut when the prompt hides.
        if (beforeControlFx != string.Empty)
        {
            if (UIHandler && !SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
            {
                if (!beforeControlFxActivated)
                {
                    if (UIHandler.enabled)
                    {
                        if (UIHandler.color.a > 0f)
                        {
                            if (!spawnedBeforeControlFx)
                            {
                                spawnedBeforeControlFx = FxSpawner.SpawnFx(beforeControlFx, controller);

                                // Particle systems are cached only if the spawn succeeded;
                                // otherwise the flag stays false and the spawn is retried next
                                // step.
                                if(spawnedBeforeControlFx)
                                    beforeControlParticleSystems = spawnedBeforeControlFx.GetComponentsInChildren<ParticleSystem>();
                            }
                            if (beforeControlParticleSystems != null)
                            {
                                foreach (var partSys in beforeControlParticleSystems)
                                {
                                    var em = partSys.emission;
                                    em.enabled = true;
                                    partSys.Play();
                                }

                                beforeControlFxActivated = true;
                            }
                        }
                    }
                }
                else
                {
                    if (!UIHandler.enabled || UIHandler.color.a <= 0f)
                    {
                        foreach (var partSys in beforeControlParticleSystems)
                        {
                            var em = partSys.emission;
                            em.enabled = false;
                        }

                        beforeControlFxActivated = false;
                    }
                }
            }
        }
        // Re-registered in both spawner lists every step; Exit removes it from both.
        PlayerNetSpawner.EmptyControlledControllers.AddUniqueList(controller.Custom2DController);
        PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers.AddUniqueList(controller.Custom2DController);
        base.FixedUpdateState();
    }
    public void EffectiveGoNormalMovement()
    {
        // Setting zero rather than -1 keeps any later step in the counting branch instead of the
        // waiting branch.
        startedTransition = 0f;
        controller.Animator.SetBool("NearlyDead", false);
        controller.Animator.SetBool("TransitionControllable", false);
        if (UIHandler)
            UIHandler.enabled =false;
        if (UITextHandler)
            UITextHandler.text = string.Empty;
        // Input, damage and hit interruption are restored before the transition, so NormalMovement
        // starts with a fully playable enemy.
        controller.UpdatePlayerInput(playerIdThatControl);
        controller.EnableInputs = true;
        controller.ActivateDamageReceiver();
        controller.FightE.canAnimationBeInterruptedByHit = couldPlayHit;

        controller.SpawnControlFx(playerThatControl);
        // The controlling player is made invisible once it takes over the enemy.
        if(playerThatControl)
            playerThatControl.Invisible = true;

        controller.stateMachine.TransitionTo("NormalMovement");

        // The player list is refreshed and PlayerSpawned is broadcast only after the state change.
        PlayerNetSpawner.MyInstance.UpdatePlayerList();

        EventManager.SendMessage(CustomMessage.PlayerSpawned);

    }
    public override void Exit()
    {
        controller.Animator.SetBool("TransitionControllable",false);
        for(int i = 0;i < toDesactivate.Length; i++)
            toDesactivate[i].SetActive(true);

        if (wasDead)
        {
            wasDead = false;
            // Heals by the largest float, which restores full health regardless of the maximum.
            controller.HealthManager.ApplyHeal(float.MaxValue);
        }

        if (enemiesCannotAttackMe)
        {
            controller.Invisible = false;
            controller.ActivateDamageReceiver();
        }
        
        // Online, a copy not owned locally broadcasts PlayerSpawned here, because only the owner
        // runs EffectiveGoNormalMovement's broadcast.
        if(PlayerNetSpawner.isOnline && !controller.MyPhotonView.isMine)
            EventManager.SendMessage(CustomMessage.PlayerSpawned);

        if (controller.characterCollider)
        {
            controller.EnableCharacterColliderWhenPossible();
        }
        
        PrefabPool.Release(spawnedBeforeControlFx);
        
        // Undoes the per-step registration from FixedUpdateState.
        PlayerNetSpawner.EmptyControlledControllers.Remove(controller);
        PlayerNetSpawner.EmptyControlledAndWaitingControllableControllers.Remove(controller);
        
        base.Exit();
        controller.ApplyIDColor(false);
    }
    public override bool TransitionOverride(string tag = "")
    {
        // In PvP, a Dead transition ejects the player through the Base state, spawns a spawn
        // effect, returns the enemy object to the pool, and returns true without deferring to the
        // base.
        if (tag == "Dead" && SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
        {
            var stateBase = (EnemyGroundControlledBaseState)StateMachine.GetState("Base");
            if (stateBase != null)
                stateBase.PlayerGetOut();
            PlayerNetSpawner.InstanciateSpawnFX(controller.GetPosition(), controller);
            PrefabPool.Release(controller.gameObject);
            return true;
        }
        return base.TransitionOverride(tag);
    }
    public override void ReceiveMessage(Enum enumValue, object value = null)
    {
        // enemyValue must be an EnemyStateMachineMessage; unboxing another enum type throws.
        switch ((EnemyStateMachineMessage)enumValue)
        {
            case EnemyStateMachineMessage.StartBeingControlled:
                controller.Animator.SetBool("TransitionControllable",true);
                // The value must be a PlayerControllerCustom, since its input id is read on the
                // next line; starting the counter at 0 begins the timed handover.
                playerThatControl = value as PlayerControllerCustom;
                playerIdThatControl =  playerThatControl.playerIdInputs;
                startedTransition = 0f;

                EventManager.SendMessage(controller.gameObject, CustomMessage.StartOfControlNPC);
                break;
            case EnemyStateMachineMessage.ControllerNear:
                if (CanBeControlled)
                {
                    // The type test already rejects null.
                    if(value is Custom2DController && value != null)
                        nearControllers.AddUniqueList(value as Custom2DController);
                    // The glyph is taken from the first listed player's input, and the prompt
                    // fades to full alpha.
                    if (UIHandler && !PlayerUI.GetPlayerUI().alwaysHideUI && playersList != null && playersList.Count > 0)
                    {
                        InputVisual.GetGlyph(glyph, playersList.FirstOrDefault().PlayerInput, actionNeeded, InputHandler.IsAxisInput(actionNeeded));
                        InputVisual.ChangeSpriteAndSize(glyph, UIHandler, UITextHandler);
                        alphaRun = InputVisual.ChangeImageSpriteAndTextAlpha(alphaRun, UIHandler, UITextHandler, 10, 1);
                        // Once DesactivateUIButton has been received, later ControllerNear
                        // messages no longer re-enable the renderer until the next Enter.
                        if (!desactivatedUIButton)
                            UIHandler.enabled = true;
                    }
                }
                break;
            case EnemyStateMachineMessage.ControllerFar:
                if (value is Custom2DController && value != null)
                    nearControllers.Remove(value as Custom2DController);
                if (UIHandler && nearControllers.Count <= 0)
                {
                    alphaRun = InputVisual.ChangeImageSpriteAndTextAlpha(alphaRun, UIHandler, UITextHandler, 10, 0);
                }
                break;
            case EnemyStateMachineMessage.DesactivateUIButton:
                alphaRun = InputVisual.ChangeImageSpriteAndTextAlpha(alphaRun, UIHandler, UITextHandler, 10, 0);
                desactivatedUIButton = true;
                break;
            case EnemyStateMachineMessage.ForceStartBeingControlled:
                EffectiveGoNormalMovement();
                break;
        }
    }
    #endregion
}
