/*
 * Runs a timed button challenge for all spawned players, shown as one animated icon on the player
 * UI. An InputFromEveryOneNeeded event carrying a parameters object starts it. The start can
 * disable the needed action, freeze and hide players, and reset per-player counters. Update counts
 * presses per player and ends the challenge in GlobalSuccess or GlobalFail, either when enough
 * presses arrive or when maxTimeToReact passes. In shared mode everyone's presses add toward one
 * total. In separated mode each player must finish alone, with per-player actions and a required
 * ratio of finishers. Stopping restores what the start disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Magic.Helpers;
using System.Linq;
using Rewired;


/// <summary>
/// Cette class permet de paramettrer les réactions après le QTE. Voir explication de PlayerQTESingle plus en détails.
/// </summary>
[System.Serializable]
public class PerPlayerQTEParam
{
    /// <summary>
    /// Fired for one player at a time. Each ReferenceActivable gets that player's game object as
    /// its only reference before it activates.
    /// </summary>
    public Activable[] toActivateIfSuccess;
    public Activable[] toActivateIfFail;
    /// <summary>
    /// When true and no early cut is set, per-player success actions wait for the timeout instead
    /// of firing as each player finishes.
    /// </summary>
    public bool delayToEndofAllPlayer = true;
}

/// <summary>
/// Cette class permet de paramettrer une utilisation du QTE. Voir explication de PlayerQTESingle plus en détails.
/// </summary>
public class InputNeededFromEveryOne_Parameters
{
    /// <summary>
    /// Rewired action id that must be pressed. It is also used to pick the glyph and to disable
    /// that action during the challenge.
    /// </summary>
    public int actionNeeded = 0;
    /// <summary>
    /// Presses required per player. In shared mode the total target is this times the player count,
    /// e.g. 3 presses with 2 players needs 6 presses from anyone.
    /// </summary>
    public int numberOfInputsNeeded = 0;
    /// <summary>
    /// Seconds before timeout. On timeout, shared mode always fails.
    /// </summary>
    public float maxTimeToReact = 0;
    /// <summary>
    /// World point the icon follows each frame, projected onto the player canvas. Null leaves the
    /// icon where it is.
    /// </summary>
    public Transform neededInputGraphicPosition;
    public Activable[] toActivateIfSuccess;
    public System.Action toRunIfSuccess;
    public Activable[] toActivateIfFail;
    public System.Action toRunIfFail;
    public bool disableNeededInput = true;
    /// <summary>
    /// Freezes and hides players and blocks spawning for the duration. StopInputFromEveryOneNeeded
    /// reverses all three.
    /// </summary>
    public bool disableAllInputsOfPlayers = false;
    /// <summary>
    /// Switches from a pooled press count to per-player completion, which reads perPlayerQTEParam.
    /// </summary>
    public bool separatedForEachPlayer = false;
    public PerPlayerQTEParam perPlayerQTEParam;
    /// <summary>
    /// Share of players, 0 to 1, that must have finished at timeout for separated mode to succeed.
    /// For example, 0.5 with 4 players needs 2 finishers.
    /// </summary>
    public float neededPlayerCountRatio;

    //Wait this ratio before giving success. If others finish the ratio it validate the success immediatly;
    public float cutQTEAfterRatioOfSuccess = -1;

    //Cut the not finished player QTE as a failure
    public bool actionOtherPlayerCutQTEisFail = true;

    /// <summary>
    /// Passed to the input check. When it is non-null, the glyph is looked up as an axis.
    /// </summary>
    public AxisInputParameters axisParam;

    public InputVisual.GlyphEntry.GlyphType glyphType;
}

/// <summary>
/// Cette class a pour unique utilité d'afficher avec une animation le rond qui check les touches.
/// Ne Fonctionne avec PlayerQTEInput 2 que si il gardent le meme principe avec les animations, semble compliqué.
/// Attaché à la UI des players, dans a petite UI qui comporte le rond qui check les touches. Il y en a une par joueur.
/// </summary>
public class InputNeededFromEveryOne : MonoBehaviour
{
    /// <summary>
    /// Reused glyph descriptor, filled again by InputVisual.GetGlyph at each start.
    /// </summary>
    InputVisual.GlyphInfo glyph = new InputVisual.GlyphInfo();

    [Header("Icon")]
    public GameObject iconGameObject;

    #region PrivateVar

    /// <summary>
    /// True from a start until StopInputFromEveryOneNeeded. Update only runs the challenge and
    /// shows the icon while it holds.
    /// </summary>
    bool started = false;
    float startedSince = 0;

    InputNeededFromEveryOne_Parameters parameters;

    Animator iconAnimator;

    Image iconImg;
    Text iconText;

    RectTransform iconUITransform;

    //Contain the action details if its single
    Dictionary<Custom2DController, int> inputDone;
    /// <summary>
    /// Per-player flag set once a player reaches numberOfInputsNeeded. In separated mode it stops
    /// further counting for that player.
    /// </summary>
    Dictionary<Custom2DController, bool> finishedAllInputs;

    /// <summary>
    /// Player list captured at start. Both dictionaries are keyed by these controllers.
    /// </summary>
    List<Custom2DController> spawnedPlayer;
    RectTransform canvas;
    Camera cam;
    int neededInputs = 0;

    /// <summary>
    /// Set once every player has finished in separated mode. The completion check and InputDone
    /// animation then run only once, and the stop skips its fade-out.
    /// </summary>
    bool allSuccessDone = false;

    /// <summary>
    /// Filled by CinematicManager when players are frozen or hidden, and passed back to the
    /// matching restore calls on stop.
    /// </summary>
    List<Custom2DController> movableControllers;
    List<Custom2DController> invisibleControllers;
    #endregion

    const bool ONLY_ONE_ICON = true;

    #region Monobehaviour
    private void OnEnable()
    {
        EventManager.AddListener(CustomMessage.InputFromEveryOneNeeded, StartInputFromEveryOneNeeded);
        EventManager.AddListener(CustomMessage.StopInputFromEveryOne, StopInputFromEveryOneNeeded);

        EventManager.AddListener(CustomMessage.CinematicStart, CinematicStart);
    }

    private void OnDisable()
    {
        EventManager.RemoveListener(CustomMessage.InputFromEveryOneNeeded, StartInputFromEveryOneNeeded);
        EventManager.RemoveListener(CustomMessage.StopInputFromEveryOne, StopInputFromEveryOneNeeded);

        EventManager.RemoveListener(CustomMessage.CinematicStart, CinematicStart);
    }

    void Start()
    {
        canvas = PlayerUI.GetPlayerUI().GetComponent<RectTransform>();
        cam = SingletonNoEdit<PlayerCamera>.singleton.cameraComp;

        // When the UI is always hidden, the animator, image and text stay null, so OneIconStart
        // skips the visuals while the challenge still runs.
        if (!PlayerUI.GetPlayerUI().alwaysHideUI)
        {
            if (iconGameObject)
            {
                iconAnimator = iconGameObject.GetComponent<Animator>();
                iconImg = iconGameObject.GetComponent<Image>();
                if (iconImg && PlayerUI.GetPlayerUI().inputTextUI)
                {
                    //Instantiate text for Image
                    GameObject text = Instantiate(PlayerUI.GetPlayerUI().inputTextUI, iconImg.transform);
                    text.transform.localPosition = Vector3.zero;
                    iconText = text.GetComponent<Text>();
                }
            }
            else
            {
                MagicDebug.Assert(true, "iconGameObject not set in InputNeededFromEveryOne (PlayerUI)");
            }
        }
    }

    void Update()
    {
        if (started)
        {
            if (iconGameObject)
            {
                iconGameObject.SetActive(true);
            }

            // Counts only while started, and is reset to zero at each start and when the challenge
            // ends.
            startedSince += Time.deltaTime;

            if (iconUITransform != null && parameters.neededInputGraphicPosition)
            {
                iconUITransform.anchoredPosition = MagicGeometry.WorldToCanvasPosition(canvas, cam, parameters.neededInputGraphicPosition.position);
            }

            if (startedSince > parameters.maxTimeToReact)
            {
                if (parameters.separatedForEachPlayer)
                {
                    float playerRatio = 0;
                    bool noPlayerOk = true;

                    foreach (Custom2DController contr in spawnedPlayer)
                    {
                        if (!finishedAllInputs[contr])
                        {
                            FailOnePlayer(contr);
                        }
                        else
                        {
                            // Each finished player adds 1/count, so with 3 players and 2 finished,
                            // playerRatio reaches about 0.67.
                            playerRatio += 1f / (float)spawnedPlayer.Count;
                            noPlayerOk = false;

                            // When success is delayed and no early cut is configured, per-player
                            // success actions fire here at timeout instead of when the input
                            // completes.
                            if (parameters.perPlayerQTEParam.delayToEndofAllPlayer && parameters.cutQTEAfterRatioOfSuccess < 0)
                            {
                                SuccessOnePlayer(contr);
                            }
                        }
                    }
                    // Fails when nobody finished or the ratio is below neededPlayerCountRatio.
                    // With that ratio at 0, one finisher is enough.
                    if (noPlayerOk || parameters.neededPlayerCountRatio > playerRatio || playerRatio <= 0)
                    {
                        GlobalFail();
                    }
                    else
                    {
                        GlobalSuccess();
                    }
                }
                else
                {
                    // Reaching the timeout in shared mode means the pooled target was never met,
                    // since meeting it ends the challenge earlier.
                    GlobalFail();
                }
            }
            else
            {
                if (parameters.neededInputGraphicPosition)
                {
                    iconUITransform.anchoredPosition = MagicGeometry.WorldToCanvasPosition(canvas, cam, parameters.neededInputGraphicPosition.position);
                }

                if (!parameters.separatedForEachPlayer)
                {
                    //For every player, if pressed correct bouton, do stuffs
                    int currentAction = 0;
                    // Sums every player's presses, so one fast player can cover the others. For
                    // example, 2 players needing 3 each succeed once one of them presses 6 times.
                    foreach (var item in inputDone)
                    {
                        if (item.Value > 0)
                        {
                            currentAction += item.Value;
                        }
                    }

                    //If All good, do stuffs
                    if (currentAction >= neededInputs)
                    {
                        GlobalSuccess();
                        return;
                    }
                }
                else
                {
                    //If individual players...
                    if (!allSuccessDone)
                    {
                        // This local flag shadows the field of the same name, which is reached
                        // through this.
                        bool finishedAllInputs = true;
                        float ratioPlayerSuccess = -1;
                        float goodDonePlayer = 0;
                        foreach (Custom2DController contr in spawnedPlayer)
                        {
                            if (!this.finishedAllInputs[contr])
                            {
                                finishedAllInputs = false;
                            }
                            else
                            {
                                goodDonePlayer++;
                            }
                        }
                        ratioPlayerSuccess = goodDonePlayer / spawnedPlayer.Count;

                        // Early cut: once enough players have finished, unfinished players get
                        // fail or success actions according to actionOtherPlayerCutQTEisFail, and
                        // the challenge succeeds at once.
                        if (parameters.cutQTEAfterRatioOfSuccess >= 0 && ratioPlayerSuccess > 0 && ratioPlayerSuccess >= parameters.cutQTEAfterRatioOfSuccess)
                        {
                            foreach (Custom2DController contr in spawnedPlayer)
                            {
                                if (!this.finishedAllInputs[contr])
                                {
                                    if (parameters.actionOtherPlayerCutQTEisFail)
                                        FailOnePlayer(contr);
                                    else
                                        SuccessOnePlayer(contr);
                                }
                            }
                            GlobalSuccess();
                            return;
                        }
                        else if (!parameters.perPlayerQTEParam.delayToEndofAllPlayer && finishedAllInputs == true)
                        {
                            // With delay off, success fires as soon as every player has finished.
                            GlobalSuccess();
                        }

                        // Marks completion so this block is skipped in later frames. With delay
                        // on, success then comes from the timeout branch.
                        if (finishedAllInputs == true)
                        {
                            allSuccessDone = true;
                            if (iconAnimator)
                            {
                                iconAnimator.Play("InputDone");
                            }
                        }
                    }
                }

                //Search for players
                foreach (Custom2DController contr in spawnedPlayer.Where(contr => contr != null && !contr.isTransformation && !contr.stateMachine.IsStateActive("PowerUp")))
                {
                    // The filter above skips null players, transforming players and players in
                    // PowerUp. In shared mode every remaining player keeps counting; in separated
                    // mode only unfinished players do.
                    bool notAllGood = (!parameters.separatedForEachPlayer || !this.finishedAllInputs[contr]);
                    if (notAllGood)
                    {
                        if (contr.inputHandler.IsInputConditionRespected(parameters.actionNeeded, parameters.axisParam, InputBehaviorType.Down))
                        {
                            inputDone[contr]++;

                            if (inputDone[contr] >= parameters.numberOfInputsNeeded)
                            {
                                this.finishedAllInputs[contr] = true;
                                // Per-player success fires at once only when an early cut is set
                                // or delay is off. Otherwise it waits for the timeout branch.
                                if (parameters.cutQTEAfterRatioOfSuccess >= 0 || !parameters.perPlayerQTEParam.delayToEndofAllPlayer)
                                {
                                    SuccessOnePlayer(contr);
                                }
                            }
                        }
                    }
                }
            }
        }
        else
        {

            if (iconGameObject)
            {
                iconGameObject.SetActive(false);
            }
        }
    }
    #endregion

    #region GlobalMessage
    /// <summary>
    /// Start The battle readable by player.
    /// </summary>
    /// <param name="obj">An InputNeededFromEveryOne_Parameters</param>
    void StartInputFromEveryOneNeeded(object obj)
    {
        // Reset before the restart check, so a stop caused by restarting still plays its fade-out.
        allSuccessDone = false;

        // A new start while one is running stops the old one first, restoring its inputs and
        // players.
        if (started)
        {
            StopInputFromEveryOneNeeded(null);
        }
        if (!(obj is InputNeededFromEveryOne_Parameters))
        {
            MagicDebug.Assert(true, "parameter is not the good type in InputNeededFromEveryOne");
        }

        // With no spawned players the method returns before the parameters are stored, and nothing
        // starts.
        spawnedPlayer = PlayerNetSpawner.SpawnedPlayers;

        if (spawnedPlayer.Count < 1)
        {
            return;
        }

        parameters = (InputNeededFromEveryOne_Parameters)obj;

        if (parameters.disableAllInputsOfPlayers)
        {
            CinematicManager.PlayersWillNeverMove(ref movableControllers);
            CinematicManager.CanSpawnPlayers(false);
            CinematicManager.MakeAllPlayerInvisible(ref invisibleControllers);
        }

        startedSince = 0;
        started = true;

        //Get icon
        InputVisual.GetGlyph(glyph,
            spawnedPlayer.FirstOrDefault().PlayerInput, parameters.actionNeeded, (parameters.axisParam != null), parameters.glyphType);
        // The glyph came from the first spawned player's input, and that one icon is shown for
        // everyone.
        OneIconStart(glyph);
    }
    /// <summary>
    /// Animator state hash saved by Pause so UnPause can resume it.
    /// </summary>
    public int lastAnim = 0;

    public void Pause()
    {
        if (started)
        {
            lastAnim = iconAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash;
            iconAnimator.Play("Empty");
        }
    }
    public void UnPause()
    {
        if (started)
        {
            iconAnimator.Play(lastAnim);
        }
    }

    /// <summary>
    /// Start the battle with one icon forevers
    /// </summary>
    /// <param name="toShow">The icon to show.</param>
    void OneIconStart(InputVisual.GlyphInfo toShow)
    {
        // Visuals are only set when the icon, image and animator all exist. The counters below are
        // set up either way.
        if (iconGameObject && iconImg && iconAnimator)
        {
            InputVisual.ChangeImageSpriteAndSize(toShow, iconImg, iconText);

            iconAnimator.Play("Idle");
        }

        // Calculate base on action count
        //Players
        inputDone = new Dictionary<Custom2DController, int>();
        foreach (Custom2DController contr in spawnedPlayer)
        {
            inputDone.Add(contr, 0);

            if (parameters.disableNeededInput)
            {
                // Each player's needed action is set to DisabledType.high for the duration.
                // StopInputFromEveryOneNeeded sets it back to none.
                contr.inputHandler.SetDisabledInputValue(InputHandler.RewiredActionToInputType(ReInput.mapping.GetAction(parameters.actionNeeded)), DisabledType.high);
            }
        }

        // For example, 2 presses each with 3 players gives a shared target of 6.
        neededInputs = parameters.numberOfInputsNeeded * spawnedPlayer.Count;

        finishedAllInputs = new Dictionary<Custom2DController, bool>();
        foreach (Custom2DController contr in spawnedPlayer)
        {
            finishedAllInputs.Add(contr, false);
        }

        if (parameters.neededInputGraphicPosition)
        {
            // Fetched only when a world position is given. Otherwise iconUITransform keeps its
            // earlier value.
            iconUITransform = iconGameObject.GetComponent<RectTransform>();
            iconUITransform.anchoredPosition = MagicGeometry.WorldToCanvasPosition(canvas, cam, parameters.neededInputGraphicPosition.position);
        }
    }

    /// <summary>
    /// (DEPRECATED)Start the battle with multiple icon (all different).
    /// Heavy to modify/deprecated for now, don't forgot to modify (update logic).
    /// </summary>
    /// <param name="spriteToShow">The sprite to show</param>
    [System.Obsolete]
    void OldWayMultiPlayerStart(Sprite spriteToShow)
    {

    }

    /// <summary>
    /// Stop the battle for players
    /// </summary>
    /// <param name="obj">Not important just fill a null for now</param>
    void StopInputFromEveryOneNeeded(object obj = null)
    {
        // Makes repeated stops harmless, since GlobalSuccess and GlobalFail both call this.
        if (!started)
            return;

        started = false;
        if(iconAnimator && !allSuccessDone)
        {
            iconAnimator.SetTrigger("FadeOut");
        }

        // Re-enabling mirrors the disabling in OneIconStart, for any action id.
        if (parameters.disableNeededInput)
        {
            // Uses the current spawned list, not the list captured at start.
            foreach (Custom2DController contr in PlayerNetSpawner.SpawnedPlayers)
            {
                contr.inputHandler.SetDisabledInputValue(InputHandler.RewiredActionToInputType(ReInput.mapping.GetAction(parameters.actionNeeded)), DisabledType.none);
            }
        }

        if (parameters.disableAllInputsOfPlayers)
        {
            CinematicManager.PlayersWillMove(ref movableControllers);
            CinematicManager.MakeAllPlayerVisibleAgain(ref invisibleControllers);
            CinematicManager.ReInitVisiblePlayers();
            CinematicManager.CanSpawnPlayers(true);
        }
    }
    #endregion

    #region Ending Mecanic
    /// <summary>
    /// If battle finished, activate. (after failed, or action completed -> success or not)
    /// </summary>
    void GlobalSuccess()
    {
        // Stopping first keeps the challenge from ending twice. InputDone then replaces the
        // fade-out trigger set by the stop.
        StopInputFromEveryOneNeeded();
        startedSince = 0;

        if (iconAnimator)
        {
            iconAnimator.Play("InputDone");
        }

        // The code callback runs before the listed activables.
        if (parameters.toRunIfSuccess != null)
        {
            parameters.toRunIfSuccess();
        }

        if (parameters.toActivateIfSuccess != null)
        {
            foreach (Activable activable in parameters.toActivateIfSuccess)
            {
                if (activable)
                    activable.Activate();
            }
        }
    }

    /// <summary>
    /// The activable instances are shared across players, and each call replaces their references
    /// with this player's object.
    /// </summary>
    void SuccessOnePlayer(Custom2DController contr)
    {
        foreach (Activable activable in parameters.perPlayerQTEParam.toActivateIfSuccess)
        {
            if (activable is ReferenceActivable)
            {
                ReferenceActivable refAct = ((activable as ReferenceActivable));
                refAct.references = new Object[1];
                refAct.references[0] = contr.gameObject;
                refAct.Activate();
            }
            else
            {
                activable.Activate();
            }
        }
    }
    /// <summary>
    /// Mirrors SuccessOnePlayer using the fail list.
    /// </summary>
    void FailOnePlayer(Custom2DController contr)
    {
        foreach (Activable activable in parameters.perPlayerQTEParam.toActivateIfFail)
        {
            if (activable is ReferenceActivable)
            {
                ReferenceActivable refAct = ((activable as ReferenceActivable));
                refAct.references = new Object[1];
                refAct.references[0] = contr.gameObject;
                refAct.Activate();
            }
            else
            {
                activable.Activate();
            }
        }
    }

    void GlobalFail()
    {
        StopInputFromEveryOneNeeded();

        // started is already false after the stop. The timer is reset for the next run.
        started = false;
        startedSince = 0;
        if (parameters.toRunIfFail != null)
        {
            parameters.toRunIfFail();
        }

        if (parameters.toActivateIfFail != null)
        {
            foreach (Activable activable in parameters.toActivateIfFail)
            {
                if (activable)
                    activable.Activate();
            }
        }
    }
    #endregion

    /// <summary>
    /// Only the icon image is hidden when a cinematic starts; the challenge state is left as it is.
    /// </summary>
    void CinematicStart(object obj)
    {
        if (iconImg)
        {
            iconImg.enabled = false;
        }
    }
}
