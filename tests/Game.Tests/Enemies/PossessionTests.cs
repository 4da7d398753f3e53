/*
 * Tests enemy possession in a stepped engine. In the first test a player takes a downed
 * controllable enemy with Grab and steers it. A PlayMaker graph built inside that test then ejects
 * the player and counts the empty bodies. The second test checks that a body nobody took leaves
 * its base state without logging an error. Input goes through Rewired host calls and time through
 * EngineHost steps, so each assertion follows a fixed number of stepped frames or seconds.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Rewired;
using UnityEngine;
using Xunit;

namespace Enemies
{
    /// <summary>
    /// Derives from EnemyTestsBase, so the spawner statics these scenes change are restored after
    /// each test.
    /// </summary>
    public class PossessionTests : EnemyTestsBase
    {
        // A downed enemy waits for control; the player next to it presses Grab, goes into its
        // Control state, and the enemy then walks with that player's stick. The level's graph then
        // puts the player out (PlayerGetOutOfControlled): the body waits again and is counted among
        // the empty controlled bodies (GetEmptyControlled).
        [Fact]
        public void PlayerTakesADownedEnemyDrivesItAndIsPutOutByTheGraph()
        {
            TestWorld.Reset();
            GameObject hero = Players.PlayerBuilder.PlayerPrefab();
            Players.PlayerBuilder.Level(hero);
            Players.PlayerBuilder.Ground(0f);
            EnemyBuilder.CameraRig();
            PlayerControllerCustom player = Players.PlayerBuilder.Player(hero, new Vector2(0f, 0.05f));
            EngineHost.StepSeconds(0.5f);
            PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned = true;
            AI2DController husk = EnemyBuilder.ControllableEnemy("husk", new Vector3(1.5f, 0f, 0f));
            // The high run speed makes the one-second stick push below carry the body well past
            // the one unit that is asserted.
            husk.runSpeed = 100f;
            husk.gameObject.SetActive(true);
            EngineHost.Step(2);
            // ForceStart picks the state and ResetStateMachine enters it. The 0.3 s that follows
            // lets the player list the husk as nearly dead, which is checked before Grab is
            // pressed.
            husk.stateMachine.ForceStart("WaitForControl");
            husk.stateMachine.ResetStateMachine();
            EngineHost.StepSeconds(0.3f);
            Assert.True(husk.stateMachine.IsStateActive("WaitForControl"));
            Assert.Contains(husk, player.LastNearlyDeadEnemy);

            // Grab is held for a single step and then released, so Control is asserted after
            // exactly one frame of input.
            ReInput.HostPress(0, "Grab");
            EngineHost.Step(1);
            ReInput.HostRelease(0, "Grab");
            Assert.True(player.stateMachine.IsStateActive("Control"));
            // Polls in 0.1 s steps, 60 at most (6 s), and stops early once the body is in
            // NormalMovement.
            for (int i = 0; i < 60 && !husk.stateMachine.IsStateActive("NormalMovement"); i++)
            {
                EngineHost.StepSeconds(0.1f);
            }
            Assert.True(husk.stateMachine.IsStateActive("NormalMovement"));
            // After the handover the body reads the same input id as the player.
            Assert.Equal(player.playerIdInputs, husk.playerIdInputs);

            float x = husk.transform.position.x;
            ReInput.HostSetAxis(0, "Move Horizontal", 1f);
            EngineHost.StepSeconds(1f);
            ReInput.HostSetAxis(0, "Move Horizontal", 0f);
            Assert.True(husk.transform.position.x > x + 1f, "the body walks with the player's stick");

            // The graph waits in Idle for events. EJECT runs PlayerGetOutOfControlled and returns
            // to Idle on FINISHED. COUNT runs GetEmptyControlled, which writes into count.
            GameObject level = new GameObject("levelGraph");
            PlayMakerFSM fsm = level.AddComponent<PlayMakerFSM>();
            FsmInt count = new FsmInt("count");
            fsm.Fsm.AddState("Idle");
            fsm.Fsm.AddState("Eject", new PlayerGetOutOfControlled());
            fsm.Fsm.AddState("Count", new GetEmptyControlled { storeControlled = new FsmArray { UseVariable = true }, storeCount = count });
            fsm.Fsm.AddTransition("Idle", "EJECT", "Eject");
            fsm.Fsm.AddTransition("Eject", "FINISHED", "Idle");
            fsm.Fsm.AddTransition("Idle", "COUNT", "Count");
            // One step lets the FSM start before any event is sent to it.
            EngineHost.Step(1);
            fsm.SendEvent("EJECT");
            EngineHost.StepSeconds(0.5f);
            Assert.True(husk.stateMachine.IsStateActive("WaitForControl"));
            // After ejection the body's input id is -1, no longer the player's.
            Assert.Equal(-1, husk.playerIdInputs);
            Assert.False(player.stateMachine.IsStateActive("Control"));
            fsm.SendEvent("COUNT");
            EngineHost.Step(1);
            // A count of 1 means the ejected husk is the only empty controlled body in this scene.
            Assert.Equal(1, count.Value);
        }

        // A controllable body that no player took yet goes to wait for control: leaving its base
        // state has no player to hand back, and goes without an error.
        [Fact]
        public void UntakenControllableEnemyGoesToWaitForControlWithoutAnError()
        {
            TestWorld.Reset();
            EnemyBuilder.FightScene(1);
            AI2DController husk = EnemyBuilder.ControllableEnemy("husk", new Vector3(1.5f, 0f, 0f));
            husk.gameObject.SetActive(true);
            // One second of stepping brings the body into NormalMovement, the base state it leaves
            // below.
            EngineHost.StepSeconds(1f);
            Assert.True(husk.stateMachine.IsStateActive("NormalMovement"));
            string error = null;
            // Keeps the text of any error-level log, so an error raised by the transition fails
            // the Null check.
            Application.logMessageReceived += (text, trace, type) => { if (type == LogType.Error) error = text; };

            // Called directly, with no stepping, so both checks see the immediate result of the
            // transition.
            husk.stateMachine.TransitionTo("WaitForControl");
            Assert.True(husk.stateMachine.IsStateActive("WaitForControl"));
            Assert.Null(error);
        }
    }
}
