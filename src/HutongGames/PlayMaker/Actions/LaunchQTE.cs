/*
 * Runs a multi-step quick-time event for the players in an array and reports outcomes through FSM
 * events. NextInput advances through inputs, sets a pause and the step's start time, and clears
 * the player list so UpdatePlayers restricts every player's inputs again for the new step. Each
 * update resolves players, sends at most one queued event, moves on when time runs out or the step
 * is decided, and otherwise lets the current InputNeeded evaluate players. Step outcomes queue
 * inside the input; last-step success and QTE-wide failure queue here until ManageEvents sends
 * them.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{

    [ActionCategory("Magic/Controller"), Tooltip("Launch a QTE and wait for it to be either successful or failed.")]
    public class LaunchQTE : ComponentAction<Custom2DController>
    {

        /// <summary>
        /// How players are held back while a step runs: not at all, only the step's right and wrong
        /// inputs, or all movement and input.
        /// </summary>
        public enum DisableInputs
        {
            None,
            NeededInput,
            AllInputs,
        }

        [ArrayEditor(VariableType.GameObject)]
        [UIHint(UIHint.Variable)]
        public FsmArray players;

        /// <summary>
        /// Set to the player an event concerns just before that event is sent.
        /// </summary>
        [UIHint(UIHint.Variable)]
        public FsmGameObject storePlayer;

        public FsmEvent onQTEEnd;
        public FsmEvent onPlayerSuccess;
        public FsmEvent onPlayerFailure;
        public FsmEvent onPlayerInputSuccess;
        public FsmEvent onInputRight;
        public FsmEvent onInputWrong;

        /// <summary>
        /// Steps play in array order; an empty array ends the QTE as soon as it starts.
        /// </summary>
        public InputNeeded[] inputs = new InputNeeded[0];

        public FsmFloat inputDuration;
        public FsmFloat timeBetweenInputs;

        [ObjectType(typeof(DisableInputs))]
        public FsmEnum disableInputs;

        /// <summary>
        /// When set, steps are never decided early and final success or failure events wait for the
        /// step's time to run out.
        /// </summary>
        public bool waitFullDuration;

        public bool wrongInputFailsQTE;
        public bool stopOnFirstSuccess;

        public FsmOwnerDefault glyphGameObject;

        /// <summary>
        /// Negative means no QTE is running; OnEnter only starts one in that case.
        /// </summary>
        private float startTime = -1;
        private float downTime;
        /// <summary>
        /// Starts at -1 before the first step; past the last index the current input reads as null.
        /// </summary>
        private int inputIdx = -1;
        private List<Custom2DController> playerList = new List<Custom2DController>();
        private Queue<Custom2DController> successfulPlayers = new Queue<Custom2DController>(); // will store when everyone reach the last input
        /// <summary>
        /// Players awaiting the onPlayerFailure event, whether they timed out on the last step or
        /// were eliminated early.
        /// </summary>
        private Queue<Custom2DController> failedPlayers = new Queue<Custom2DController>();
        /// <summary>
        /// Players out of the whole QTE; each new step starts by marking them failed so they cannot
        /// take part.
        /// </summary>
        private HashSet<Custom2DController> failedInQTE = new HashSet<Custom2DController>();
        private GameObject buttonDisplay;
        private InputVisual.GlyphInfo glyph = new InputVisual.GlyphInfo();
        private bool glyphInitDone;

        private InputNeeded input
        {
            get
            {
                return inputIdx >= 0 && inputIdx < inputs.Length ? inputs[inputIdx] : null;
            }
        }

        /// <summary>
        /// startTime already includes the pause, so with Time.time 10, a pause of 0.5 and a
        /// duration of 2 the step times out at 12.5.
        /// </summary>
        private bool timesUp
        {
            get
            {
                return Time.time >= startTime + inputDuration.Value;
            }
        }

        private IEnumerable<Custom2DController> activePlayers
        {
            get
            {
                return playerList
                    .Except(input.Succeeded)
                    .Except(input.Failed);
            }
        }

        private bool inputFinished
        {
            get
            {
                if (waitFullDuration && !timesUp)
                {
                    return false;
                }

                if (input == null)
                {
                    return false;
                }

                // Without stopOnFirstSuccess, an empty players array never finishes a step early;
                // it ends only when its time runs out.
                return stopOnFirstSuccess ?
                    // if someone succeed, it's over
                    input.Succeeded.Any() :
                    // if there are is no more active players, we call it finish
                    !activePlayers.Any() && players.Length > 0;
            }
        }

        /// <summary>
        /// True while any notification is still queued, for the current step or for the whole QTE;
        /// the QTE does not stop until these are sent.
        /// </summary>
        private bool hasPendingEvents
        {
            get
            {
                var inputHasPendingEvents = false;
                if (input != null)
                {
                    inputHasPendingEvents |= input.rightInputPlayers.Any();
                    inputHasPendingEvents |= input.wrongInputPlayers.Any();
                    inputHasPendingEvents |= input.successfulPlayers.Any();
                }

                return successfulPlayers.Any() || failedPlayers.Any() || inputHasPendingEvents;
            }
        }

        public override void OnEnter()
        {
            // The glyph object is set up once per action instance, not on each entry.
            if (!glyphInitDone)
            {
                var go = Fsm.GetOwnerDefaultTarget(glyphGameObject);
                if (go != null)
                {
                    buttonDisplay = InputVisual.InitInputGlyph(go);
                }
                glyphInitDone = true;
            }

            // OnExit leaves startTime as is, so re-entering the state with a QTE in progress
            // resumes it instead of restarting.
            if (startTime < 0f)
            {
                StartQTE();
            }
        }

        public override void OnUpdate()
        {
            UpdatePlayers();

            // send event first
            if (ManageEvents())
            {
                // Only one event is sent per frame; the rest of the update waits for a frame with
                // nothing to send.
                return;
            }

            // switch to next input at the end of time or if player complete current input
            if (timesUp || inputFinished)
            {
                // no new inputs ? qte is done
                if (!NextInput())
                {
                    // finish if there is no pending events
                    if (!hasPendingEvents)
                    {
                        StopQTE();
                    }

                    return;
                }
            }

            // waiting a bit between two inputs
            if (downTime > 0)
            {
                downTime -= Time.deltaTime;
                return;
            }

            // update current input
            UpdateInputs();
        }

        private void StartQTE()
        {
            // clear previous value
            storePlayer.Value = null;
            downTime = 0f;
            failedInQTE.Clear();

            if (!NextInput())
            {
                StopQTE();
                return;
            }

            StartCoroutine(ManageGlyph());
        }

        private void StopQTE(bool evt = true)
        {
            // Inputs are restored before the index is reset, since ManageInputs does nothing
            // without a current input.
            foreach (var p in playerList)
            {
                ManageInputs(p, true);
            }
            startTime = -1;
            inputIdx = -1;

            InputVisual.ClearGlyph(buttonDisplay);

            if (evt)
            {
                Fsm.Event(onQTEEnd);
            }
        }

        private bool NextInput()
        {
            // Runs while the index still names the outgoing step, so the inputs that step disabled
            // are the ones released.
            foreach (var p in playerList)
            {
                ManageInputs(p, true);
            }

            if (inputIdx != -1)
            {
                downTime = timeBetweenInputs.Value;

                // if on last input, it's a fail for every alive player
                if (inputIdx == inputs.Length - 1)
                {
                    foreach (var p in activePlayers)
                    {
                        failedPlayers.Enqueue(p);
                    }
                }
            }

            inputIdx++;
            if (inputIdx < inputs.Length)
            {
                input.Reset();
                // Players eliminated earlier are marked failed on the fresh step so they are never
                // counted as active.
                foreach (var p in failedInQTE)
                {
                    input.PlayerFails(p);
                }
                startTime = Time.time + downTime;
                // Clearing the list makes UpdatePlayers treat every player as new next frame and
                // apply this step's input restrictions.
                playerList.Clear();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Events go out in a fixed priority: right input, wrong input, step success, then final
        /// success and final failure, which may wait for the step's time.
        /// </summary>
        private bool ManageEvents()
        {
            // right input
            if (input != null && input.rightInputPlayers.Any())
            {
                return SendEvent(input.rightInputPlayers.Dequeue(), onInputRight);
            }

            // wrong input
            if (input != null && input.wrongInputPlayers.Any())
            {
                return SendEvent(input.wrongInputPlayers.Dequeue(), onInputWrong);
            }

            // successful input
            if (input != null && input.successfulPlayers.Any())
            {
                return SendEvent(input.successfulPlayers.Dequeue(), onPlayerInputSuccess);
            }

            // player success/failure, wait if asked too
            if (!waitFullDuration || timesUp)
            {
                // successful player
                if (successfulPlayers.Any())
                {
                    return SendEvent(successfulPlayers.Dequeue(), onPlayerSuccess);
                }

                // failed player
                if (failedPlayers.Any())
                {
                    return SendEvent(failedPlayers.Dequeue(), onPlayerFailure);
                }
            }

            return false;
        }

        /// <summary>
        /// A dequeued player who has left the list is dropped without an event and the method
        /// returns false, so the caller's update carries on.
        /// </summary>
        private bool SendEvent(Custom2DController player, FsmEvent e)
        {
            storePlayer.Value = null;

            if (player != null && playerList.Contains(player))
            {
                storePlayer.Value = player.gameObject;
                Fsm.Event(e);
                return true;
            }
            return false;
        }

        private void UpdatePlayers()
        {
            // Array entries without a Custom2DController are skipped; comparing with last frame's
            // list restricts a player only on joining and releases them only on leaving.
            var newPlayers = players.Values
                .Cast<GameObject>()
                .Select(obj => obj.GetComponent<Custom2DController>())
                .Where(ctrlr => ctrlr != null)
                .ToList();
			
            // manage new players, disable their inputs
            foreach (var p in newPlayers.Except(playerList))
            {
                ManageInputs(p, false);
            }

            // manage removed players, re-enable their inputs
            foreach (var p in playerList.Except(newPlayers))
            {
                ManageInputs(p, true);
            }
			
            playerList.Clear();
            playerList.AddRange(newPlayers);
        }

        private IEnumerator ManageGlyph()
        {
            // A glyph is shown only when a display exists and the step has exactly one right
            // input; this is checked once, and later steps show their first right input.
            if (buttonDisplay == null || input.RightInputs.Count != 1)
            {
                yield break;
            }

            // A local list read straight from the array, independent of the field that NextInput
            // clears.
            List<Custom2DController> playerList = new List<Custom2DController>();
            InputType currentAction = (InputType)int.MaxValue;

            while (input != null)
            {
                playerList.Clear();
                playerList.AddRange(players.Values
                    .Cast<GameObject>()
                    .Select(obj => obj.GetComponent<Custom2DController>())
                    .Where(ctrlr => ctrlr != null));


                var action = (InputType)input.RightInputs.First();

                if (downTime > 0 || playerList.Count == 0)
                {
                    InputVisual.ClearGlyph(buttonDisplay);
                }
                else if (!InputVisual.IsGlyphActive(buttonDisplay) || action != currentAction)
                {
                    // The glyph is redrawn only when it is not showing or the action changed,
                    // using the first player's input device.
                    var player = playerList.FirstOrDefault().PlayerInput;
                    InputVisual.GetGlyph(glyph, player, action, InputHandler.IsAxisInput(action), input.glyphType);
                    InputVisual.ChangeSpriteAndSize(glyph, buttonDisplay);

                    currentAction = action;
                }

                yield return null;
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            // Only the glyph is cleared; the QTE state and player restrictions are kept for a
            // later OnEnter.
            InputVisual.ClearGlyph(buttonDisplay);
        }

        private void ManageInputs(Custom2DController player, bool enable)
        {
            if (player == null || input == null)
            {
                return;
            }
            
            switch ((DisableInputs)disableInputs.Value)
            {
                case DisableInputs.AllInputs:
                    // Disabling sets WillNeverMove and clears EnableInputs; enabling reverses
                    // both, and None changes nothing.
                    player.WillNeverMove = !enable;
                    player.EnableInputs = enable; break;

                case DisableInputs.NeededInput:
                    foreach (var i in input.RightInputs)
                    {
                        player.inputHandler.SetDisabledInputValue((InputType)i, !enable ? DisabledType.DisabledTemp : DisabledType.NotDisabled);
                    }
                    foreach (var i in input.WrongInputs)
                    {
                        player.inputHandler.SetDisabledInputValue((InputType)i, !enable ? DisabledType.DisabledTemp : DisabledType.NotDisabled);
                    }
                    break;
            }
        }

        private void UpdateInputs()
        {
            if (input == null)
            {
                return;
            }
            // The step evaluates the current players, after which its right, wrong and success
            // queues are read.
            input.Update(playerList);

            // if we are successful on last input, qte is over for us (player enqueued here)
            if (input.successfulPlayers.Any() && inputIdx == inputs.Length - 1)
            {
                foreach (var p in input.successfulPlayers)
                {
                    successfulPlayers.Enqueue(p);
                }
            }

            // if input are wrong, player are failed too
            if (wrongInputFailsQTE)
            {
                // A wrong input eliminates the player from the whole QTE, not only from this step.
                foreach (var p in input.wrongInputPlayers)
                {
                    failedPlayers.Enqueue(p);
                    failedInQTE.Add(p);
                    input.PlayerFails(p);
                }
            }

            // if stopOnFirstSuccess is true and someone is successful, other players failed
            if (stopOnFirstSuccess && input.successfulPlayers.Any())
            {
                // The first success decides the step: everyone still undecided fails this step and
                // the QTE.
                foreach (var p in activePlayers)
                {
                    failedPlayers.Enqueue(p);
                    failedInQTE.Add(p);
                    input.PlayerFails(p);
                }
            }
        }
    }
}
