/*
 * Builds small PlayMaker state machines and activable objects around one level player to check
 * quick-time events and pad rumble. QteMachine wires a LaunchQTE action between an Idle state and
 * Won or Lost states. Each test then sends START or calls Activate, steps engine time and feeds
 * presses and releases for player 0 through ReInput's host calls. The team QTE tests create
 * InputVisual and an InputNeededFromEveryOne display before the launcher. The rumble test connects
 * a host joystick and puts the saved vibration option back in a finally block, because that option
 * lives in shared save data.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Rewired;
using UnityEngine;
using Xunit;

namespace Level
{
    // Job 27: a QTE launched by the level's FSM succeeds on the right button in time and fails on a
    // wrong one or when time runs out; a team QTE (InputNeededFromEveryOne) counts the presses of
    // every player; rumble starts on the player's pad and stops after its time.
    public class QteAndRumbleTests
    {
        // The level's FSM: Idle, then the QTE on START, then Won or Lost on its events.
        private static PlayMakerFSM QteMachine(LaunchQTE qte)
        {
            PlayMakerFSM fsm = new GameObject("GateQte").AddComponent<PlayMakerFSM>();
            qte.glyphGameObject = new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject };
            // The action's success and failure events are named WIN and LOSE so that the Qte
            // state's transitions below catch them.
            qte.onPlayerSuccess = FsmEvent.GetFsmEvent("WIN");
            qte.onPlayerFailure = FsmEvent.GetFsmEvent("LOSE");
            fsm.Fsm.AddState("Idle");
            fsm.Fsm.AddState("Qte", qte);
            fsm.Fsm.AddState("Won");
            fsm.Fsm.AddState("Lost");
            fsm.Fsm.AddTransition("Idle", "START", "Qte");
            fsm.Fsm.AddTransition("Qte", "WIN", "Won");
            fsm.Fsm.AddTransition("Qte", "LOSE", "Lost");
            // One engine step lets the new machine start before it is handed back, so the caller's
            // START event finds it running.
            EngineHost.Step();
            return fsm;
        }

        [Theory]
        [InlineData(RewiredActions.attack, "Won")]      // the needed button
        [InlineData(RewiredActions.grab, "Lost")]       // a wrong button fails the QTE
        [InlineData(-1, "Lost")]                        // nothing pressed: time runs out
        public void QteSucceedsOnlyOnTheRightButtonInTime(int pressed, string expected)
        {
            TestWorld.Reset();
            PlayerControllerCustom player = LevelScene.LevelWithPlayer(new Vector2(0f, 0.05f));
            EngineHost.StepSeconds(0.5f);

            FsmGameObject who = new FsmGameObject("Who");
            // Needed and wrong actions are bit masks over InputType: attack is needed and grab is
            // wrong. With wrongInputFailsQTE set, a grab press ends in Lost instead of being
            // ignored.
            PlayMakerFSM fsm = QteMachine(new LaunchQTE
            {
                players = new FsmArray("Players") { Values = new object[] { player.gameObject } },
                storePlayer = who,
                inputs = new[] { new HutongGames.PlayMaker.Actions.InputNeeded { actionsNeeded = 1 << (int)InputType.attack, wrongActions = 1 << (int)InputType.grab } },
                inputDuration = 1f,
                timeBetweenInputs = 0f,
                wrongInputFailsQTE = true,
            });

            fsm.SendEvent("START");
            // 0.3 s in, the QTE must still be running, well inside its 1 s input window.
            EngineHost.StepSeconds(0.3f);
            Assert.Equal("Qte", fsm.ActiveStateName);
            // For a press, one step held and five steps after the release give the machine time to
            // take its transition; storePlayer must then hold the player who answered.
            if (pressed >= 0)
            {
                ReInput.HostPress(0, pressed);
                EngineHost.Step();
                ReInput.HostRelease(0, pressed);
                EngineHost.Step(5);
                Assert.Equal(expected, fsm.ActiveStateName);
                Assert.Same(player.gameObject, who.Value);
            }
            // A further second passes the 1 s window. The no-press case reaches Lost only here,
            // and the pressed cases must not change state afterwards.
            EngineHost.StepSeconds(1f);
            Assert.Equal(expected, fsm.ActiveStateName);
        }

        // Two inputs with a pause between them: the second input still gets its whole time after
        // the pause.
        [Fact]
        public void QteSecondInputGetsItsWholeTimeAfterThePause()
        {
            TestWorld.Reset();
            PlayerControllerCustom player = LevelScene.LevelWithPlayer(new Vector2(0f, 0.05f));
            EngineHost.StepSeconds(0.5f);

            PlayMakerFSM fsm = QteMachine(new LaunchQTE
            {
                players = new FsmArray("Players") { Values = new object[] { player.gameObject } },
                storePlayer = new FsmGameObject("Who"),
                inputs = new[]
                {
                    new HutongGames.PlayMaker.Actions.InputNeeded { actionsNeeded = 1 << (int)InputType.attack },
                    new HutongGames.PlayMaker.Actions.InputNeeded { actionsNeeded = 1 << (int)InputType.attack },
                },
                inputDuration = 1f,
                timeBetweenInputs = 1f,
            });

            fsm.SendEvent("START");
            // The first press at 0.3 s, the second 0.3 s into the second input, after the 1 s pause.
            foreach (float wait in new[] { 0.3f, 1.3f })
            {
                // The second press lands about 1.6 s after START. A window counted from START (0
                // to 1 s), or from the first press without the pause (0.3 to 1.3 s), would already
                // be over, so it wins only if the pause is added.
                EngineHost.StepSeconds(wait);
                // The state must still be Qte before each press, so neither the first press nor
                // the pause ends the QTE early.
                Assert.Equal("Qte", fsm.ActiveStateName);
                ReInput.HostPress(0, RewiredActions.attack);
                EngineHost.Step();
                ReInput.HostRelease(0, RewiredActions.attack);
            }
            EngineHost.Step(5);
            Assert.Equal("Won", fsm.ActiveStateName);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RumbleActivableShakesThePlayersPadForItsDurationWhenTheOptionAllowsIt(bool option)
        {
            TestWorld.Reset();
            // The vibration option is shared saved data, so its value is kept here and restored in
            // finally whatever the outcome.
            bool before = SaveManager.GetSavedData().optionsGameValues.vibration;
            try
            {
                // The pad is connected before the player is built; its motor values are what the
                // test reads.
                Joystick pad = ReInput.HostConnectJoystick();
                PlayerControllerCustom player = LevelScene.LevelWithPlayer(new Vector2(0f, 0.05f));
                new GameObject("Vibration").AddComponent<Vibration>();
                GameObject rumbleGo = new GameObject("QuakeRumble");
                // Kept inactive while its references, duration and strength are set, so its
                // enable-time code sees them.
                rumbleGo.SetActive(false);
                VibrationActivable rumble = rumbleGo.AddComponent<VibrationActivable>();
                rumble.references = new Object[] { player.gameObject };
                rumble.duration = 0.5f;
                rumble.vibrationValue = 0.8f;
                rumbleGo.SetActive(true);
                EngineHost.StepSeconds(0.3f);
                // Player 0 of the input system must be this player's input, so the rumble goes to
                // the pad the test reads.
                Assert.Same(ReInput.players.GetPlayer(0), player.PlayerInput);

                // The option is set just before Activate. One step later both motors must read 0.8
                // when it is on, and 0 when it is off.
                SaveManager.GetSavedData().optionsGameValues.vibration = option;
                rumble.Activate();
                EngineHost.Step();
                Assert.Equal(option ? 0.8f : 0f, pad.vibrationLeftMotor);
                Assert.Equal(option ? 0.8f : 0f, pad.vibrationRightMotor);
                // 0.7 s is past the 0.5 s duration, so the left motor must be back at 0 in both
                // cases.
                EngineHost.StepSeconds(0.7f);
                Assert.Equal(0f, pad.vibrationLeftMotor);
            }
            finally
            {
                SaveManager.GetSavedData().optionsGameValues.vibration = before;
            }
        }

        // Everyone must mash the button: enough presses before the time is up win, fewer lose.
        [Theory]
        [InlineData(3, true)]
        [InlineData(2, false)]
        public void TeamQteNeedsEnoughPressesBeforeTheTimeIsUp(int presses, bool win)
        {
            TestWorld.Reset();
            PlayerControllerCustom player = LevelScene.LevelWithPlayer(new Vector2(0f, 0.05f));
            InputVisual glyphs = new GameObject("InputVisual").AddComponent<InputVisual>();
            // A generic keyboard sprite is given so the test can check, after Activate, that the
            // icon shows player 0's keyboard glyph.
            glyphs.generickeyboardSprite = Sprite.Create(new Texture2D(64, 64), new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
            GameObject hud = new GameObject("TeamQte");
            // Inactive while the icon and its Animator are added, so the component finds them when
            // enabled.
            hud.SetActive(false);
            InputNeededFromEveryOne qte = hud.AddComponent<InputNeededFromEveryOne>();
            qte.iconGameObject = new GameObject("Icon");
            qte.iconGameObject.transform.SetParent(hud.transform, false);
            UnityEngine.UI.Image icon = qte.iconGameObject.AddComponent<UnityEngine.UI.Image>();
            qte.iconGameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
            hud.SetActive(true);

            ToggleActivable won = new GameObject("Won").AddComponent<ToggleActivable>();
            ToggleActivable lost = new GameObject("Lost").AddComponent<ToggleActivable>();
            GameObject launcherGo = new GameObject("FinishHim");
            launcherGo.SetActive(false);
            InputNeededFromEveryOneActivable launcher = launcherGo.AddComponent<InputNeededFromEveryOneActivable>();
            Players.PlayerBuilder.FillSerialized(launcher, 0);
            launcher.actionNeeded = RewiredActions.attack;
            // Three presses are needed, in both the general count and the one-player count, within
            // 2 s; the theory's 3 presses must win and 2 must lose.
            launcher.numberOfInputsNeededPerPlayer = 3;
            launcher.numberOfInputDependingOnPlayerCount.onePlayerInputsNeeded = 3;
            launcher.maxTimeToReact = 2f;
            launcher.toActivateIfSuccess = new Activable[] { won };
            launcher.toActivateIfFail = new Activable[] { lost };
            launcherGo.SetActive(true);
            EngineHost.StepSeconds(0.3f);

            launcher.Activate();
            EngineHost.Step(2);
            Assert.Same(glyphs.generickeyboardSprite, icon.sprite);     // the keyboard glyph of player 0
            for (int i = 0; i < presses; i++)
            {
                // Each press is held 2 steps and released for 3 steps, so every press starts from
                // a released button.
                ReInput.HostPress(0, RewiredActions.attack);
                EngineHost.Step(2);
                ReInput.HostRelease(0, RewiredActions.attack);
                EngineHost.Step(3);
            }
            // Two more seconds take the time past maxTimeToReact; exactly one of the two toggles
            // must then be activated.
            EngineHost.StepSeconds(2f);
            Assert.Equal(win, won.activated);
            Assert.Equal(!win, lost.activated);
        }

        // A team QTE on the move axis blocks moving while it runs and gives it back when it ends.
        [Fact]
        public void TeamQteOnTheMoveAxisGivesMovingBackWhenItEnds()
        {
            TestWorld.Reset();
            PlayerControllerCustom player = LevelScene.LevelWithPlayer(new Vector2(0f, 0.05f));
            new GameObject("InputVisual").AddComponent<InputVisual>();
            new GameObject("TeamQte").AddComponent<InputNeededFromEveryOne>();
            GameObject launcherGo = new GameObject("Wiggle");
            launcherGo.SetActive(false);
            InputNeededFromEveryOneActivable launcher = launcherGo.AddComponent<InputNeededFromEveryOneActivable>();
            Players.PlayerBuilder.FillSerialized(launcher, 0);
            // The needed action is the horizontal axis itself, with 1 s to react.
            launcher.actionNeeded = RewiredActions.horizontal;
            launcher.maxTimeToReact = 1f;
            launcherGo.SetActive(true);
            EngineHost.StepSeconds(0.3f);

            launcher.Activate();
            EngineHost.Step(3);
            // A few steps after Activate, horizontal input must be disabled for the player.
            Assert.True(player.inputHandler.GetDisabledInputValue(InputType.horizontal, DisabledType.none));
            EngineHost.StepSeconds(1.5f);                // nobody wiggles: the time is up
            // Once the time is up, half a second of full right input must move the player more
            // than 1 unit, showing that moving was given back.
            float x = player.transform.position.x;
            ReInput.HostSetAxis(0, "Move Horizontal", 1f);
            EngineHost.StepSeconds(0.5f);
            ReInput.HostSetAxis(0, "Move Horizontal", 0f);
            Assert.True(player.transform.position.x > x + 1f);
        }
    }
}
