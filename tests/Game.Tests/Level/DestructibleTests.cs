/*
 * Crates are built inactive with a box collider and a Destructible, set up, then activated. In the
 * first test, a DestructionSwitchCondition needing all of its references opens a door. A PlayMaker
 * FSM waits for crate A's destruction to switch on a lamp, and a rock that nobody can break sits
 * among them. Each Hit lowers currentHealth, so a crate of health 2 survives one hit of 1 and
 * breaks on the second. The second test checks that a pooled crate with DestroyOverTime breaks
 * again after being disabled and re-enabled.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

namespace Level
{
    // Job 30: destructibles broken by hits; a destruction condition opens a door once all are
    // broken, and a level FSM waits for one of them.
    public class DestructibleTests
    {
        static Destructible Crate(string name, float x, float health)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = new Vector3(x, 0.5f, 0f);
            go.AddComponent<BoxCollider2D>();
            Destructible crate = go.AddComponent<Destructible>();
            crate.maxHealth = health;
            // Unset names are empty strings in the scene's data.
            crate.toSpawnOnDestruct = string.Empty;
            // Only soundOnDestruct has a name, and the first test checks it among the fired audio
            // events.
            crate.toSpawnOnHit = string.Empty;
            crate.toSpawnWhenCantHit = string.Empty;
            crate.soundOnDestruct = "Crate_Break";
            crate.soundOnHit = string.Empty;
            crate.soundWhenCantHit = string.Empty;
            go.SetActive(true);
            return crate;
        }

        [Fact]
        public void BreakingEveryCrateOpensTheDoorAndTheFsmSeesTheFirstOneBreak()
        {
            TestWorld.Reset();
            // Global params load only while FxList is still null, so one load is shared across the
            // tests.
            if (GlobalParam.FxList == null)
            {
                GlobalParam.LoadAll();
            }
            Destructible crateA = Crate("CrateA", 2f, 2f);
            Destructible crateB = Crate("CrateB", 4f, 2f);
            Destructible rock = Crate("Rock", 6f, 1f);
            rock.canBeDestroyBy = Destructible.DestructibleByType.Nobody;

            GameObject door = LevelScene.DoorOpenedBy("AllCratesBroken", go =>
            {
                DestructionSwitchCondition broken = go.AddComponent<DestructionSwitchCondition>();
                // Crate A is referenced as a GameObject and crate B as its component, and the door
                // is expected to open only when both are destroyed.
                broken.references = new Object[] { crateA.gameObject, crateB };
                broken.needAllToRespectCondition = true;
                broken.triggerOnlyOnce = true;
                return broken;
            });

            ToggleActivable lamp = new GameObject("Lamp").AddComponent<ToggleActivable>();
            PlayMakerFSM fsm = new GameObject("Watcher").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Wait", new WaitForDestruction { target = crateA.gameObject, destructionEvent = FsmEvent.GetFsmEvent("BROKEN") });
            fsm.Fsm.AddState("Cheer", new Activate { activate = true, activables = new Activable[] { lamp } });
            fsm.Fsm.AddTransition("Wait", "BROKEN", "Cheer");
            // With no hits yet, the door stays closed after the FSM and condition have had two
            // steps.
            EngineHost.Step(2);
            Assert.False(door.activeSelf);

            crateA.Hit(1f);
            EngineHost.Step(3);
            // Health 2 minus a hit of 1 leaves 1, so the crate stands and the FSM stays in Wait.
            Assert.Equal(1f, crateA.currentHealth);
            Assert.Equal("Wait", fsm.ActiveStateName);

            crateA.Hit(1f);
            // A hit of 5 is more than the rock's health of 1, so only its Nobody setting keeps it
            // standing.
            rock.Hit(5f);                                   // nobody can break the rock
            EngineHost.Step(3);
            Assert.True(crateA.wasDestroyed);
            Assert.False(rock.wasDestroyed);
            Assert.Equal("Cheer", fsm.ActiveStateName);
            Assert.True(lamp.activated);
            Assert.False(door.activeSelf);                  // crate B still stands

            // A hit of 2 takes crate B from 2 to 0, and it is the last reference, so the door
            // opens.
            crateB.Hit(2f);
            EngineHost.Step(3);
            Assert.True(crateB.wasDestroyed);
            Assert.True(door.activeSelf);
            Assert.Contains(DarkTonic.MasterAudio.MasterAudio.HostFiredEvents, e => e.customEventName == "Crate_Break");
        }

        // A crate that breaks over time breaks over time again when its object is reused.
        [Fact]
        public void ACrateBreakingOverTimeBreaksAgainWhenReused()
        {
            TestWorld.Reset();
            if (GlobalParam.FxList == null)
            {
                GlobalParam.LoadAll();
            }
            Destructible crate = Crate("Fuse", 2f, 2f);
            // With reallyDestroy false the object survives its destruction, so it can be disabled
            // and enabled again below.
            crate.reallyDestroy = false;                          // kept, as the pool keeps it
            crate.gameObject.AddComponent<DestroyOverTime>().delayBetweenHits = 0.5f;
            // 1.2 s spans two 0.5 s intervals, and the crate of health 2 is expected to break
            // within it.
            EngineHost.StepSeconds(1.2f);
            Assert.True(crate.wasDestroyed);

            crate.gameObject.SetActive(false);                    // put away, then taken again
            crate.gameObject.SetActive(true);
            // Re-enabling alone clears wasDestroyed before any step runs.
            Assert.False(crate.wasDestroyed);
            EngineHost.StepSeconds(1.2f);
            Assert.True(crate.wasDestroyed);
        }
    }
}
