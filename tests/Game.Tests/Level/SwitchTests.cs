/*
 * Each test builds a small level under a root object kept inactive while its components are wired,
 * activates the root, steps the engine and checks what the switch's activables end up doing. Every
 * test calls a world reset first. Conditions and activations go through the Cond and Act helpers.
 * The tests cover four cases: a trigger plate whose activation waits 0.2 s, the AND, OR and XOR
 * connectors with a negated condition, toggle mode, and a player-count condition. In the last case
 * the switch counts dead players too and has no type chosen.
 */
using UnityEngine;
using Xunit;

namespace Level
{
    // Job 30: a switch with its conditions activates its activables.
    public class SwitchTests
    {
        /// <summary>
        /// Wraps a condition component for the switch's array. Setting not inverts its result: in
        /// the last connector row, A true and B false gives true because B is negated.
        /// </summary>
        static Switch.Condition Cond(SwitchCondition trigger, bool not = false)
        {
            return new Switch.Condition { trigger = trigger, not = not };
        }

        /// <summary>
        /// Always builds an activation that turns the target on. The switch waits delay seconds
        /// before applying it, so the default of 0 applies it at once.
        /// </summary>
        static Switch.Activation Act(Activable target, float delay = 0f)
        {
            return new Switch.Activation { activate = true, activable = target, timeBeforeActivation = delay };
        }

        [Fact]
        public void PressurePlateOpensTheDoorWhileABodyStandsOnItAndClosesItAfter()
        {
            TestWorld.Reset();
            int playerLayer = LayerMask.NameToLayer("Player");

            GameObject level = new GameObject("Level");
            // Unity does not call Awake on components of an inactive object, so every field below
            // is set before any component starts.
            level.SetActive(false);

            GameObject door = new GameObject("Door");
            door.transform.parent = level.transform;
            GameObject openerGo = new GameObject("DoorOpener");
            openerGo.transform.parent = level.transform;
            EnableActivable opener = openerGo.AddComponent<EnableActivable>();
            opener.references = new Object[] { door };
            // The door starts off, so the first assert proves nothing opened it before a body
            // arrived.
            opener.startActive = false;

            GameObject plate = new GameObject("Plate");
            plate.transform.parent = level.transform;
            plate.transform.position = new Vector3(5f, 0f, 0f);
            BoxCollider2D plateBox = plate.AddComponent<BoxCollider2D>();
            plateBox.isTrigger = true;
            // Centred at x 5 and 2 wide, the plate spans x 4 to 6.
            plateBox.size = new Vector2(2f, 1f);
            ContactSwitchCondition contact = plate.AddComponent<ContactSwitchCondition>();
            // The mask holds only the Player layer bit, so the body must be put on that layer to
            // count.
            contact.options = new CollisionOptions { layers = 1 << playerLayer };

            Switch sw = plate.AddComponent<Switch>();
            sw.conditions = new[] { Cond(contact) };
            sw.activations = new[] { Act(opener, 0.2f) };

            level.SetActive(true);
            // Two frames to let the switch start; with nothing on the plate the door stays closed.
            EngineHost.Step(2);
            Assert.False(door.activeSelf);

            GameObject body = new GameObject("Body");
            body.layer = playerLayer;
            body.transform.position = new Vector3(0f, 0f, 0f);
            Rigidbody2D rb = body.AddComponent<Rigidbody2D>();
            // A kinematic body ignores gravity and moves only by the velocity set here.
            rb.bodyType = RigidbodyType2D.Kinematic;
            body.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
            rb.velocity = new Vector2(10f, 0f);
            EngineHost.StepSeconds(0.5f);          // reaches the plate at x 4
            rb.velocity = Vector2.zero;
            Assert.True(contact.LastStatus);
            Assert.False(door.activeSelf);          // the activation waits its 0.2 s
            // 0.3 s is longer than the 0.2 s delay, so the delayed activation has now run.
            EngineHost.StepSeconds(0.3f);
            Assert.True(door.activeSelf);

            rb.velocity = new Vector2(10f, 0f);
            // At 10 units per second, 0.4 s carries the body about 4 units, well past the plate's
            // right edge at x 6.
            EngineHost.StepSeconds(0.4f);           // leaves the plate
            // The extra time after leaving lets the switch catch up before the door is checked
            // closed.
            EngineHost.StepSeconds(0.3f);
            Assert.False(contact.LastStatus);
            Assert.False(door.activeSelf);
        }

        // Two toggle levers A and B, each watched by a condition; the switch combines them.
        [Theory]
        [InlineData(Switch.LogicalConnector.AND, false, true, false, false)]
        [InlineData(Switch.LogicalConnector.AND, false, true, true, true)]
        [InlineData(Switch.LogicalConnector.OR, false, false, true, true)]
        [InlineData(Switch.LogicalConnector.XOR, false, true, true, false)]
        [InlineData(Switch.LogicalConnector.XOR, false, true, false, true)]
        [InlineData(Switch.LogicalConnector.AND, true, true, false, true)]   // "not" on B: A and not B
        public void ConnectorCombinesTheConditions(Switch.LogicalConnector connector, bool notB, bool a, bool b, bool expected)
        {
            TestWorld.Reset();
            GameObject level = new GameObject("Level");
            level.SetActive(false);
            ToggleActivable leverA = level.AddComponent<ToggleActivable>();
            ToggleActivable leverB = level.AddComponent<ToggleActivable>();
            ToggleActivable target = level.AddComponent<ToggleActivable>();
            ToggleActivableSwitchCondition condA = level.AddComponent<ToggleActivableSwitchCondition>();
            condA.needToBeActivated = new[] { leverA };
            // An empty list leaves each condition depending only on its own lever.
            condA.needToBeDeactivated = new ToggleActivable[0];
            ToggleActivableSwitchCondition condB = level.AddComponent<ToggleActivableSwitchCondition>();
            condB.needToBeActivated = new[] { leverB };
            condB.needToBeDeactivated = new ToggleActivable[0];
            Switch sw = level.AddComponent<Switch>();
            sw.logicalConnector = connector;
            sw.conditions = new[] { Cond(condA), Cond(condB, notB) };
            sw.activations = new[] { Act(target) };
            level.SetActive(true);
            // The switch first starts with both levers off; the inputs change only afterwards.
            EngineHost.Step(2);

            leverA.activated = a;
            leverB.activated = b;
            // Three frames let both conditions and the switch pick up the new lever states before
            // the target is read.
            EngineHost.Step(3);
            Assert.Equal(expected, target.activated);
        }

        [Fact]
        public void ToggleSwitchAlternatesOnEachActivationAndIgnoresDeactivation()
        {
            TestWorld.Reset();
            GameObject level = new GameObject("Level");
            level.SetActive(false);
            ToggleActivable lever = level.AddComponent<ToggleActivable>();
            ToggleActivable target = level.AddComponent<ToggleActivable>();
            ToggleActivableSwitchCondition cond = level.AddComponent<ToggleActivableSwitchCondition>();
            cond.needToBeActivated = new[] { lever };
            cond.needToBeDeactivated = new ToggleActivable[0];
            Switch sw = level.AddComponent<Switch>();
            // In toggle mode each time the switch turns on flips the target. The switch turning
            // off leaves the target as it is.
            sw.toggle = true;
            sw.conditions = new[] { Cond(cond) };
            sw.activations = new[] { Act(target) };
            level.SetActive(true);
            EngineHost.Step(2);

            // First activation: lever on, so the target goes on.
            lever.activated = true;
            EngineHost.Step(2);
            Assert.True(target.activated);
            lever.activated = false;                // the switch turns off: a toggle keeps its state
            EngineHost.Step(2);
            Assert.True(target.activated);
            lever.activated = true;                 // second activation turns the target off
            EngineHost.Step(2);
            Assert.False(target.activated);
        }

        // A door whose switch counts the players, the dead ones too, with no type chosen: the
        // hero standing in the level counts, and the door opens.
        [Fact]
        public void PlayerCountWithTheDeadTooAndNoTypeChosenCountsTheHero()
        {
            // Reuses the movement tests' setup to put a hero into the world before the level is
            // built.
            Players.MovementTests.SpawnOnGround();

            GameObject level = new GameObject("Level");
            level.SetActive(false);
            ToggleActivable door = level.AddComponent<ToggleActivable>();
            // With deadPlayersToo set, a player is counted whether alive or dead.
            level.AddComponent<PlayersReference>().deadPlayersToo = true;
            PlayerCountSwitchCondition count = level.AddComponent<PlayerCountSwitchCondition>();
            count.valueNeeded = 1;
            // The condition holds when the count is at least 1, so the single hero gives 1 >= 1
            // and the door opens.
            count.conditionType = Magic.Helpers.MagicMath.FloatConditionType.SuperiorOrEquals;
            Switch sw = level.AddComponent<Switch>();
            sw.conditions = new[] { Cond(count) };
            sw.activations = new[] { Act(door) };
            level.SetActive(true);
            EngineHost.Step(3);
            Assert.True(door.activated);
        }
    }
}
