/*
 * Runs the game's PlayMaker actions inside states added in code and checks their effect on the
 * level. A lift FSM reads the door's state, moves a kinematic body to a target, then activates an
 * opener and a lamp. A lone Activate state turns off a list that holds null and destroyed entries.
 * Two OverrideCharacterAnimation actions change the hero's Idle override until a
 * BeforeSceneLoading message restores it.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

namespace Level
{
    // Job 30: the game's PlayMaker actions run in the states of an FSM and reach the level.
    public class PlayMakerActionTests
    {
        [Fact]
        public void LiftFsmChecksTheDoorMovesThePlatformToItsTargetThenOpensTheDoor()
        {
            TestWorld.Reset();
            LevelScene.Managers();

            GameObject door = new GameObject("Door");
            door.SetActive(false);
            ToggleActivable lamp = new GameObject("Lamp").AddComponent<ToggleActivable>();
            GameObject openerGo = new GameObject("Opener");
            // Kept inactive while useStartActiveOnInit and references are set, so the opener wakes
            // with both in place.
            openerGo.SetActive(false);
            EnableActivable opener = openerGo.AddComponent<EnableActivable>();
            opener.useStartActiveOnInit = false;
            opener.references = new Object[] { door };
            openerGo.SetActive(true);
            GameObject stop = new GameObject("Stop");
            stop.transform.position = new Vector3(3f, 0f, 0f);

            GameObject lift = new GameObject("Lift");
            Rigidbody2D rb = lift.AddComponent<Rigidbody2D>();
            rb.bodyType = RigidbodyType2D.Kinematic;
            rb.constraints = RigidbodyConstraints2D.FreezeAll;
            lift.AddComponent<BoxCollider2D>();
            PlayMakerFSM fsm = lift.AddComponent<PlayMakerFSM>();
            FsmBool doorOpen = new FsmBool("DoorOpen");
            fsm.FsmVariables.Add(doorOpen);
            // The door starts inactive, so this state fires CLOSED and stores false in DoorOpen.
            fsm.Fsm.AddState("Check", new GameObjectIsActive
            {
                gameObject = door,
                isActive = FsmEvent.GetFsmEvent("OPEN"),
                isNotActive = FsmEvent.GetFsmEvent("CLOSED"),
                storeResult = doorOpen,
            });
            fsm.Fsm.AddState("Idle");
            fsm.Fsm.AddState("Move", new MovePlatform
            {
                speed = 5f,
                target = stop,
                reachTargetDistance = 0.2f,
                reachTargetEvent = FsmEvent.GetFsmEvent("ARRIVED"),
            });
            // Activates both the opener, which turns the door on, and the lamp.
            fsm.Fsm.AddState("Open", new Activate { activate = true, activables = new Activable[] { opener, lamp } });
            fsm.Fsm.AddTransition("Check", "CLOSED", "Idle");
            fsm.Fsm.AddTransition("Check", "OPEN", "Open");
            fsm.Fsm.AddTransition("Idle", "GO", "Move");
            fsm.Fsm.AddTransition("Move", "ARRIVED", "Open");

            // Two steps let Check run and follow CLOSED into Idle.
            EngineHost.Step(2);
            Assert.Equal("Idle", fsm.ActiveStateName);
            Assert.False(doorOpen.Value);

            fsm.SendEvent("GO");
            // At speed 5, 0.3 seconds covers about 1.5 units toward the stop at x 3, hence the
            // range 0.5 to 2.5.
            EngineHost.StepSeconds(0.3f);
            Assert.Equal("Move", fsm.ActiveStateName);
            Assert.InRange(lift.transform.position.x, 0.5f, 2.5f);

            // 0.9 seconds in all allows about 4.5 units of travel, so the lift has come within the
            // 0.2 reach distance of x 3 and ARRIVED has led to Open.
            EngineHost.StepSeconds(0.6f);
            Assert.Equal("Open", fsm.ActiveStateName);
            Assert.InRange(lift.transform.position.x, 2.7f, 3.1f);
            Assert.Equal(Vector2.zero, rb.velocity);                         // braked on arrival
            Assert.Equal(RigidbodyConstraints2D.FreezeAll, rb.constraints);  // and frozen again
            Assert.True(door.activeSelf);
            Assert.True(lamp.activated);
        }

        [Fact]
        public void ActivateSkipsDestroyedSlotsAndDeactivates()
        {
            TestWorld.Reset();
            ToggleActivable a = new GameObject("A").AddComponent<ToggleActivable>();
            ToggleActivable gone = new GameObject("Gone").AddComponent<ToggleActivable>();
            ToggleActivable b = new GameObject("B").AddComponent<ToggleActivable>();
            a.activated = true;
            b.activated = true;
            // Unity destroys objects at the end of the frame, so a step follows before gone is
            // used.
            Object.Destroy(gone.gameObject);
            EngineHost.Step();

            PlayMakerFSM fsm = new GameObject("Fsm").AddComponent<PlayMakerFSM>();
            // Deactivation must pass over both the null slot and the destroyed one, turn off a and
            // b, and finish so that FINISHED leads to Done.
            fsm.Fsm.AddState("Off", new Activate { activate = false, activables = new Activable[] { a, null, gone, b } });
            fsm.Fsm.AddState("Done");
            fsm.Fsm.AddTransition("Off", "FINISHED", "Done");
            EngineHost.Step(2);

            Assert.False(a.activated);
            Assert.False(b.activated);
            Assert.Equal("Done", fsm.ActiveStateName);
        }

        [Fact]
        public void OverriddenHeroClipsGoBackBeforeTheNextSceneLoads()
        {
            PlayerControllerCustom hero = Players.MovementTests.SpawnOnGround();
            // The spawned hero is registered as hardware controller 0's player.
            Assert.Same(hero, PlayerNetSpawner.hardwareController[0].spawnedPlayer);
            // The hero's override controller gives its own look to the shared Idle and Run clips.
            AnimationClip idle = new AnimationClip("Idle", 1f);
            AnimationClip run = new AnimationClip("Run", 1f);
            AnimationClip heroIdle = new AnimationClip("HeroIdle", 1f);
            AnimatorOverrideController looks = new AnimatorOverrideController();
            looks.AddState("Idle").clip = idle;
            looks.AddState("Run").clip = run;
            // Idle is overridden by heroIdle, while Run keeps its own clip.
            looks.ApplyOverrides(new[] { new KeyValuePair<AnimationClip, AnimationClip>(idle, heroIdle) });
            hero.Animator.runtimeAnimatorController = looks;

            // The level swaps Run for another character only, then Idle for this hero.
            PlayMakerFSM fsm = new GameObject("Fsm").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Override",
                new OverrideCharacterAnimation { characterController = hero.gameObject, animToOverride = run, ShiffuNewAnim = new AnimationClip("OtherRun", 1f) },
                new OverrideCharacterAnimation { characterController = hero.gameObject, animToOverride = idle, MonkeyKingNewAnim = new AnimationClip("TiredIdle", 1f) });
            EngineHost.Step(2);
            // GetOverrides fills this list with one original and override pair per clip.
            List<KeyValuePair<AnimationClip, AnimationClip>> overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();
            looks.GetOverrides(overrides);
            // After the state runs, Idle's override is TiredIdle rather than heroIdle.
            Assert.Equal("TiredIdle", overrides.Find(o => o.Key == idle).Value.name);

            // BeforeSceneLoading must put back the override the controller had before the FSM ran.
            Magic.Helpers.EventManager.SendMessage(CustomMessage.BeforeSceneLoading);
            // The same list is reused, and GetOverrides replaces its contents.
            looks.GetOverrides(overrides);
            Assert.Same(heroIdle, overrides.Find(o => o.Key == idle).Value);
        }
    }
}
