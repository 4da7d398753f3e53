/*
 * Builds a level with one player, a door, and a lever zone whose InputSwitchCondition drives a
 * Switch that opens the door through EnableActivable, then presses grab from outside and inside
 * the zone. The first test gives the player UI a button prefab and InputVisual a keyboard sprite.
 * That lets it check the glyph shown under the holder and see it cleared after use. The second
 * test gives neither a holder nor sprites, and moves the player out and back before pressing.
 */
using Rewired;
using UnityEngine;
using Xunit;

namespace Level
{
    // Job 27/30: a lever zone (InputSwitchCondition) prompts the player inside with the glyph of the
    // device in use, and opens its door when that player presses the needed button, and only then.
    public class LeverTests
    {
        [Fact]
        public void PlayerInTheLeverZonePressingGrabOpensTheDoor()
        {
            TestWorld.Reset();
            PlayerControllerCustom player = LevelScene.LevelWithPlayer(new Vector2(0f, 0.05f));
            // The prompt prefab gets a SpriteRenderer, which the glyph asserts read from the
            // holder's children.
            GameObject button = EngineHost.CreatePrefab("UIButtonControl");
            button.AddComponent<SpriteRenderer>();
            PlayerUI.GetPlayerUI().UIButtonControl = button;
            InputVisual glyphs = new GameObject("InputVisual").AddComponent<InputVisual>();
            glyphs.generickeyboardSprite = Sprite.Create(new Texture2D(64, 64), new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));

            GameObject holder = null;
            GameObject door = LevelScene.DoorOpenedBy("Lever", lever =>
            {
                lever.transform.position = new Vector3(6f, 1f, 0f);
                BoxCollider2D zone = lever.AddComponent<BoxCollider2D>();
                zone.isTrigger = true;
                // Centred at x 6, the 2 by 3 zone spans x 5 to 7 and y -0.5 to 2.5.
                zone.size = new Vector2(2f, 3f);
                holder = new GameObject("ButtonHolder");
                holder.transform.SetParent(lever.transform, false);
                InputSwitchCondition condition = lever.AddComponent<InputSwitchCondition>();
                condition.actionNeeded = RewiredActions.grab;
                // Only colliders on the Player layer count.
                condition.collisionOptions = new CollisionOptions { layers = 1 << LayerMask.NameToLayer("Player") };
                condition.UIButtonHolder = holder.transform;
                return condition;
            });
            EngineHost.StepSeconds(0.3f);

            // The player still stands at x 0, five units short of the zone's left edge.
            ReInput.HostPress(0, RewiredActions.grab);        // outside the zone: nothing
            EngineHost.Step(2);
            ReInput.HostRelease(0, RewiredActions.grab);
            EngineHost.Step(2);
            Assert.False(door.activeSelf);

            player.transform.position = new Vector3(6f, 0.05f, 0f);
            EngineHost.StepSeconds(0.3f);
            // Standing inside without pressing leaves the door shut.
            Assert.False(door.activeSelf);
            // The prompt shows the keyboard glyph, the device player 0 plays with.
            Assert.Same(glyphs.generickeyboardSprite, holder.GetComponentInChildren<SpriteRenderer>().sprite);
            ReInput.HostPress(0, RewiredActions.grab);
            // Grab is held for three steps, then released, and the door must open on this press.
            EngineHost.Step(3);
            ReInput.HostRelease(0, RewiredActions.grab);
            EngineHost.Step(2);
            Assert.True(door.activeSelf);
            Assert.Null(holder.GetComponentInChildren<SpriteRenderer>().sprite);   // prompt cleared
        }

        // A lever with no glyph holder still works for a player who left its zone and came back.
        [Fact]
        public void LeverWithoutGlyphHolderStillOpensTheDoorAfterThePlayerCameBack()
        {
            TestWorld.Reset();
            // The player starts inside the zone. InputVisual has no sprites, and the condition has
            // no UIButtonHolder.
            PlayerControllerCustom player = LevelScene.LevelWithPlayer(new Vector2(6f, 0.05f));
            new GameObject("InputVisual").AddComponent<InputVisual>();
            GameObject door = LevelScene.DoorOpenedBy("Lever", lever =>
            {
                lever.transform.position = new Vector3(6f, 1f, 0f);
                BoxCollider2D zone = lever.AddComponent<BoxCollider2D>();
                zone.isTrigger = true;
                zone.size = new Vector2(2f, 3f);
                InputSwitchCondition condition = lever.AddComponent<InputSwitchCondition>();
                condition.actionNeeded = RewiredActions.grab;
                condition.collisionOptions = new CollisionOptions { layers = 1 << LayerMask.NameToLayer("Player") };
                return condition;
            });
            EngineHost.StepSeconds(0.3f);
            player.transform.position = new Vector3(0f, 0.05f, 0f);     // leaves the zone
            EngineHost.StepSeconds(0.3f);
            player.transform.position = new Vector3(6f, 0.05f, 0f);     // and comes back
            EngineHost.StepSeconds(0.3f);

            // A press made after coming back must still count.
            ReInput.HostPress(0, RewiredActions.grab);
            EngineHost.Step(3);
            ReInput.HostRelease(0, RewiredActions.grab);
            EngineHost.Step(2);
            Assert.True(door.activeSelf);
        }
    }
}
