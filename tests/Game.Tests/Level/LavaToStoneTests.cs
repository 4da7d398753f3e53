using System.Collections.Generic;
using Rewired;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Level
{
    // Job 30: a lava column rises when seen, and the fan blowing on it turns it to stone block by
    // block (solid ground, no more burn); the stone then sinks, hides, and rises again as lava.
    public class LavaToStoneTests
    {
        readonly ITestOutputHelper output;
        public LavaToStoneTests(ITestOutputHelper output) { this.output = output; }

        static T Child<T>(GameObject parent, string name) where T : Component
        {
            return LevelScene.Child<T>(parent, name);
        }

        // The column prefab: the group on a kinematic body, its ground and burning triggers, and
        // `blocks` blocks under its items root, each with its ground box, hit receiver and look.
        static LavaToStoneGroup Column(Vector2 position, int blocks)
        {
            GameObject root = new GameObject("LavaColumn");
            root.SetActive(false);
            root.transform.position = position;
            Rigidbody2D body = root.AddComponent<Rigidbody2D>();
            body.isKinematic = true;
            LavaToStoneGroup group = root.AddComponent<LavaToStoneGroup>();
            Players.PlayerBuilder.FillSerialized(group, 0);
            group.mainRigidbody2D = body;
            group.moveInAnimation = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            group.moveOutAnimation = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            group.moveInDuration = 0.5f;
            group.waitHotDuration = 1f;
            group.stoningDuration = 0.2f;
            group.StoneDuration = 0.5f;
            group.moveOutDuration = 0.5f;
            group.hiddenDuration = 0.3f;
            group.columnGroup = Child<Transform>(root, "Column");
            group.groundCol = Child<BoxCollider2D>(group.columnGroup.gameObject, "Ground");
            group.groundCol.gameObject.layer = Players.PlayerBuilder.GroundLayer;
            group.damageTriggerCol = Child<BoxCollider2D>(group.columnGroup.gameObject, "Burn");
            group.damageTriggerCol.isTrigger = true;
            Players.PlayerBuilder.FillSerialized(group.damageTriggerCol.gameObject.AddComponent<DamageTrigger>(), 0);
            group.itemsRoot = Child<Transform>(group.columnGroup.gameObject, "Items");
            List<LavaToStoneItem> items = new List<LavaToStoneItem>();
            for (int i = 0; i < blocks; i++)
            {
                LavaToStoneItem item = Child<LavaToStoneItem>(group.itemsRoot.gameObject, "Block" + i);
                item.gameObject.AddComponent<BoxCollider2D>();
                BoxCollider2D hitReceiver = item.gameObject.AddComponent<BoxCollider2D>();
                hitReceiver.isTrigger = true;
                hitReceiver.size = new Vector2(10.5f, 10.5f);
                item.hitReceiver = hitReceiver;
                item.rend = Child<MeshRenderer>(item.gameObject, "Look");
                item.rend.sharedMaterial = new Material((Shader)null);
                Mesh square = new Mesh();                // the block's look fills its 10 x 10 square
                square.bounds = new Bounds(Vector3.zero, new Vector3(10f, 10f, 0f));
                item.rend.gameObject.AddComponent<MeshFilter>().sharedMesh = square;
                item.rend.gameObject.AddComponent<Magic.Visual.BrownianMotion>();
                items.Add(item);
            }
            group.lavaToStoneItems = items.ToArray();
            group.gameObject.AddComponent<LavaToStoneGroupReference>().lavaToStoneGroup = group;
            return group;
        }

        // The fan in the player's hands (its holdable goes to the first player), used by the special
        // attack button: it blows on what its colliding enumerator lists.
        static Holdable Fan()
        {
            GameObject fanGo = new GameObject("Fan");
            fanGo.SetActive(false);
            BoxCollider2D blowZone = fanGo.AddComponent<BoxCollider2D>();
            blowZone.isTrigger = true;
            blowZone.size = new Vector2(10f, 60f);
            CollidingEnumerator blown = fanGo.AddComponent<CollidingEnumerator>();
            Players.PlayerBuilder.FillSerialized(blown, 0);
            blown.needToBePlayerOrControlled = false;
            blown.mask = ~0;
            Holdable holdable = fanGo.AddComponent<Holdable>();
            Players.PlayerBuilder.FillSerialized(holdable, 0);
            holdable.inputNeeded = Child<InputNeeded>(fanGo, "GrabPrompt");
            holdable.boneF = Child<Spine.Unity.BoneFollower>(fanGo, "FollowHand");
            holdable.autoGetFirstPlayer = true;          // the fan is in the player's hands
            holdable.inputToMakeAction = RewiredActions.specialAttack;
            LavaToStoneFan fan = fanGo.AddComponent<LavaToStoneFan>();
            fan.holdable = holdable;
            fan.allLava = blown;
            fanGo.SetActive(true);
            return holdable;
        }

        // A stone time of 0 keeps the column stone for good; its stoning still lasts its own stoningDuration.
        [Theory]
        [InlineData(0.5f)]
        [InlineData(0f)]
        public void FanTurnsTheRisingLavaToStoneThenItSinksAndComesBackAsLava(float stoneTime)
        {
            TestWorld.Reset();
            LevelScene.LevelWithPlayer(new Vector2(-8f, 0.05f));   // the player who will hold the fan
            // The frieze settings asset's corner trigger prefab, which stone blocks put on their edges.
            FriezeSettingGet.FriezeSettingParam.cornerTriggerBlockPrefab = EngineHost.CreatePrefab("CornerTrigger");
            LavaToStoneGroup lava = Column(new Vector2(0f, -8f), 2);   // its top block in the camera's view
            lava.StoneDuration = stoneTime;
            lava.waitHotDuration = 3f;
            Holdable holdable = Fan();
            lava.gameObject.SetActive(true);

            EngineHost.StepSeconds(0.3f);
            Assert.True(holdable.Hold);
            output.WriteLine("rising: y " + lava.transform.position.y);
            Assert.True(lava.statemachine.IsStateActive("MoveIn"));
            Assert.True(lava.lavaToStoneItems[0].statemachine.IsStateActive("Lava"));
            Assert.False(lava.lavaToStoneItems[0].ground.enabled);
            Assert.True(lava.damageTriggerCol.enabled);

            EngineHost.StepSeconds(1f);                  // risen, hot, the player ready to use the fan
            Assert.True(lava.statemachine.IsStateActive("WaitHot"));
            Assert.True(lava.damageTriggerCol.enabled);
            ReInput.HostPress(0, RewiredActions.specialAttack);
            EngineHost.Step(2);
            ReInput.HostRelease(0, RewiredActions.specialAttack);
            EngineHost.StepSeconds(0.4f);
            output.WriteLine("blown: y " + lava.transform.position.y);
            Assert.True(lava.statemachine.IsStateActive("Stone"));
            foreach (LavaToStoneItem block in lava.lavaToStoneItems)
            {
                Assert.True(block.statemachine.IsStateActive("Stone"));
                Assert.True(block.ground.enabled);
            }
            Assert.False(lava.damageTriggerCol.enabled);
            float stoneHeight = lava.transform.position.y;

            EngineHost.StepSeconds(1.2f);                // stone time, sinking, hidden: lava again
            output.WriteLine("later: y " + lava.transform.position.y);
            if (stoneTime == 0f)
            {
                Assert.True(lava.statemachine.IsStateActive("Stone"));
                Assert.Equal(stoneHeight, lava.transform.position.y);
                return;
            }
            Assert.True(lava.statemachine.IsStateActive("MoveIn") || lava.statemachine.IsStateActive("WaitHot"));
            Assert.True(lava.lavaToStoneItems[0].statemachine.IsStateActive("Lava"));
            Assert.False(lava.lavaToStoneItems[0].ground.enabled);
            Assert.True(lava.damageTriggerCol.enabled);
            Assert.True(stoneHeight > -8f);
        }

        // A sword hit breaks a stone block; the blocks it held up fall, then break too.
        [Fact]
        public void SwordBreaksTheBottomStoneBlockAndTheBlockAboveFalls()
        {
            TestWorld.Reset();
            PlayerControllerCustom player = LevelScene.LevelWithPlayer(new Vector2(-8f, 0.05f));
            FriezeSettingGet.FriezeSettingParam.cornerTriggerBlockPrefab = EngineHost.CreatePrefab("CornerTrigger");
            LavaToStoneGroup lava = Column(new Vector2(0f, -8f), 2);
            lava.StoneDuration = 0f;                     // stone for good
            Fan();
            lava.gameObject.SetActive(true);
            EngineHost.StepSeconds(1.3f);                // risen; the fan turns it to stone
            ReInput.HostPress(0, RewiredActions.specialAttack);
            EngineHost.Step(2);
            ReInput.HostRelease(0, RewiredActions.specialAttack);
            EngineHost.StepSeconds(0.4f);
            ReInput.HostSetAxis(0, "Move Horizontal", 1f);   // walks up to the stone
            EngineHost.StepSeconds(0.5f);
            ReInput.HostSetAxis(0, "Move Horizontal", 0f);
            EngineHost.Step(3);
            LavaToStoneItem bottom = lava.lavaToStoneItems[0];
            LavaToStoneItem top = lava.lavaToStoneItems[1];
            Assert.True(bottom.statemachine.IsStateActive("Stone"));
            Assert.True(top.statemachine.IsStateActive("Stone"));

            ReInput.HostPress(0, "Attack");
            EngineHost.Step(2);
            ReInput.HostRelease(0, "Attack");
            EngineHost.StepSeconds(0.3f);
            Assert.False(bottom.statemachine.IsStateActive("Stone"));   // broken
            Assert.False(bottom.ground.enabled);
            Assert.True(top.statemachine.IsStateActive("Falling"));
            Assert.True(top.isFalling);

            EngineHost.StepSeconds(1f);                  // its fall ends: it breaks too
            Assert.False(top.isFalling);
            Assert.False(top.ground.enabled);
            Assert.True(lava.statemachine.IsStateActive("Stone"));
        }
    }
}
