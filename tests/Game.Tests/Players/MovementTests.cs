/*
 * Runs a spawned player through scripted input and fixed engine steps, then checks its position,
 * grounded flags, animator, jump count, active state and inputs: running and jumping, the single
 * air jump, sticking to and jumping off a wall, the character collider in versus, leaving a slide
 * dash by a jump, and a push blocked by a wall. Each test builds its world through PlayerBuilder,
 * either by SpawnOnGround or by a copy of its steps. Time moves only through EngineHost.Step and
 * StepSeconds, so each input change is followed by steps before anything is asserted.
 */
using Rewired;
using UnityEngine;
using Xunit;

namespace Players
{
    // Job 11: the player controller, its state machine and input on a ground collider.
    public class MovementTests
    {
        /// <summary>
        /// Resets the world, then builds a prefab, the level singletons with that prefab as the
        /// only hero, and a ground whose top is at y = 0. It then spawns the player with its feet
        /// 0.05 above the ground, and the half second of steps brings it to rest before the
        /// caller's first check. Level runs before the spawn so the singletons it installs already
        /// exist when the player copy starts.
        /// </summary>
        internal static PlayerControllerCustom SpawnOnGround()
        {
            TestWorld.Reset();
            GameObject hero = PlayerBuilder.PlayerPrefab();
            PlayerBuilder.Level(hero);
            PlayerBuilder.Ground(0f);
            PlayerControllerCustom pc = PlayerBuilder.Player(hero, new Vector2(0f, 0.05f));
            EngineHost.StepSeconds(0.5f);
            return pc;
        }

        [Fact]
        public void RunsWithMoveAxisJumpsWithJumpAndLands()
        {
            PlayerControllerCustom pc = SpawnOnGround();
            Assert.True(pc.GetIsGrounded());
            Assert.True(pc.stateMachine.IsStateActive("NormalMovement"));

            // Full right for one second. Against the max run speed of 10 that PlayerBuilder sets,
            // the bound x > 3 leaves room for acceleration from rest.
            ReInput.HostSetAxis(0, "Move Horizontal", 1f);
            EngineHost.StepSeconds(1f);
            ReInput.HostSetAxis(0, "Move Horizontal", 0f);
            Assert.True(pc.transform.position.x > 3f, "ran right: " + pc.transform.position);

            float startX = pc.transform.position.x;
            ReInput.HostPress(0, "Jump");
            float top = 0f;
            bool leftGround = false;
            // Holds Jump for thirty frames. top keeps the highest y seen, and leftGround latches
            // true on any frame where both the controller and the animator's isGrounded report
            // airborne, so one such frame is enough.
            for (int i = 0; i < 30; i++)
            {
                EngineHost.Step(1);
                top = Mathf.Max(top, pc.transform.position.y);
                leftGround |= !pc.GetIsGrounded() && !pc.Animator.GetBool(AnimToHashCode.isGrounded);
            }
            ReInput.HostRelease(0, "Jump");
            Assert.True(leftGround);
            Assert.True(top > 1f, "jump height " + top);

            // Two seconds lets the player fall back. Landing must then show in the controller, the
            // animator and IsJumping alike, with y within -0.1 to 0.2 of the ground top at 0.
            EngineHost.StepSeconds(2f);
            Assert.True(pc.GetIsGrounded());
            Assert.True(pc.Animator.GetBool(AnimToHashCode.isGrounded));
            Assert.False(pc.IsJumping);
            Assert.InRange(pc.transform.position.y, -0.1f, 0.2f);
        }

        /// <summary>
        /// Holds Jump for the given number of frames and records the highest y, starting from the y
        /// at the press, then releases and runs two more frames before the caller checks state.
        /// Since top starts at the press height, a press that lifts nothing returns about that
        /// height.
        /// </summary>
        static float PressJumpAndTrackTop(PlayerControllerCustom pc, int frames)
        {
            float top = pc.transform.position.y;
            ReInput.HostPress(0, "Jump");
            for (int i = 0; i < frames; i++)
            {
                EngineHost.Step(1);
                top = Mathf.Max(top, pc.transform.position.y);
            }
            ReInput.HostRelease(0, "Jump");
            EngineHost.Step(2);
            return top;
        }

        [Fact]
        public void InTheAirOneMoreJumpIsAllowedThenNoneUntilLanding()
        {
            PlayerControllerCustom pc = SpawnOnGround();
            // The first jump leaves the ground, and the player is still airborne after it, so the
            // next press counts as a jump in the air.
            float first = PressJumpAndTrackTop(pc, 20);
            Assert.False(pc.GetIsGrounded());
            float second = PressJumpAndTrackTop(pc, 20);
            // The second peak must beat the first by more than 0.5, which a jump started from
            // mid-air gives; after it no jumps are left.
            Assert.True(second > first + 0.5f, "double jump: " + first + " then " + second);
            Assert.Equal(0, pc.AvailableJumps);
            // Steps until the player stops rising, so the third press comes at or after the peak.
            // Without a jump, top can't pass atPress, and 0.01 allows for rounding.
            while (pc.RigidB2D.velocity.y > 0f)
            {
                EngineHost.Step(1);
            }
            float atPress = pc.transform.position.y;
            float third = PressJumpAndTrackTop(pc, 20);
            Assert.True(third <= atPress + 0.01f, "no third jump: pressed at " + atPress + ", top " + third);
            EngineHost.StepSeconds(2f);
            Assert.True(pc.GetIsGrounded());
            // A fresh jump from the ground must pass 1 again, which shows that landing restored
            // the count.
            Assert.True(PressJumpAndTrackTop(pc, 20) > 1f, "landing gives the jumps back");
        }

        [Fact]
        public void FallingWhilePushingIntoAWallSticksToItAndAJumpPushesAway()
        {
            PlayerControllerCustom pc = SpawnOnGround();
            // Wall(2.5) puts the wall's left face 2.5 to the right of the player standing at x =
            // 0.
            PlayerBuilder.Wall(2.5f);
            EngineHost.Step(2);
            // The axis stays at 1 through the jump and the wait below, so the player keeps pushing
            // into the wall while it falls.
            ReInput.HostSetAxis(0, "Move Horizontal", 1f);
            PressJumpAndTrackTop(pc, 20);
            bool stuck = false;
            // Waits at most 90 frames and stops at the first frame in which StickOnWall is active.
            for (int i = 0; i < 90 && !stuck; i++)
            {
                EngineHost.Step(1);
                stuck = pc.stateMachine.IsStateActive("StickOnWall");
            }
            Assert.True(stuck);
            // Accepts either wall check, and the message prints both flags, the facing and the
            // position.
            Assert.True(pc.WallFront || pc.WallBack, "front " + pc.WallFront + " back " + pc.WallBack + " dir " + pc.GetSpriteDirection() + " pos " + pc.transform.position);
            Assert.False(pc.GetIsGrounded());

            // A jump from the wall pushes away from it.
            float x = pc.transform.position.x;
            // With the axis at 0, the sideways move comes from the jump alone: the "wall"
            // JumpValues carries an X force of 60, and the player must end more than 0.3 left of
            // where it stuck.
            ReInput.HostSetAxis(0, "Move Horizontal", 0f);
            PressJumpAndTrackTop(pc, 15);
            Assert.False(pc.stateMachine.IsStateActive("StickOnWall"));
            Assert.True(pc.transform.position.x < x - 0.3f, "wall jump from " + x + " to " + pc.transform.position.x);
        }

        // In versus, a hero who lands inside another character keeps its character collider off until
        // it is clear of both character-collision layers.
        [Fact]
        public void InVersusALandingHeroGetsItsCharacterColliderBackOnlyOnceClearOfOtherCharacters()
        {
            // Repeats SpawnOnGround's steps but adds a character collider to the prefab before
            // Level, since Player copies the prefab.
            TestWorld.Reset();
            GameObject hero = PlayerBuilder.PlayerPrefab();
            GameObject body = new GameObject("CharacterCollider");
            body.transform.SetParent(hero.transform, false);
            // Centered 1 above the feet and 1.8 tall, the body spans y 0.1 to 1.9. This is the
            // same box as the other character at (0, 1), so the two overlap fully at spawn.
            body.transform.localPosition = new Vector3(0f, 1f, 0f);
            body.layer = LayerMask.NameToLayer("PlayerCharacterCollision");
            body.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 1.8f);
            hero.GetComponent<PlayerControllerCustom>().characterColliderGameObject = body;
            PlayerBuilder.Level(hero);
            PlayerBuilder.Ground(0f);
            // The project's layer matrix: a character's body only pushes other characters' bodies.
            int other = LayerMask.NameToLayer("CharacterCollision");
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), other, true);
            Physics2D.IgnoreLayerCollision(PlayerBuilder.GroundLayer, other, true);
            // The other character stands where the hero spawns, so the hero starts inside it.
            GameObject standing = new GameObject("OtherCharacter");
            standing.layer = other;
            standing.transform.position = new Vector3(0f, 1f, 0f);
            standing.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 1.8f);
            // The mode switch comes before the spawn, so the hero starts in PvP.
            GlobalGameplayManager.singleton.ChangeGameMode(GlobalGameplayManager.GameMode.PvP);
            PlayerControllerCustom pc = PlayerBuilder.Player(hero, new Vector2(0f, 0.05f));
            EngineHost.StepSeconds(0.5f);
            Collider2D heroBody = pc.CharacterCollider[0];

            // The hero jumps straight up and lands where it started, still inside the other box,
            // so its body stays off.
            PressJumpAndTrackTop(pc, 20);
            EngineHost.StepSeconds(2f);
            Assert.True(pc.GetIsGrounded());
            Assert.False(heroBody.enabled, "still inside the other character");

            // Both boxes are 0.8 wide, so they stop overlapping once their centers are more than
            // 0.8 apart. Half a second of running right and half a second of rest must leave the
            // hero past that point.
            ReInput.HostSetAxis(0, "Move Horizontal", 1f);
            EngineHost.StepSeconds(0.5f);
            ReInput.HostSetAxis(0, "Move Horizontal", 0f);
            EngineHost.StepSeconds(0.5f);
            Assert.True(heroBody.enabled, "clear of it at " + pc.transform.position.x);
        }

        // A slide zone as the level holds it: a trigger of the level design layer, tagged for the
        // controller's slide check, whose slide doubles gravity.
        static GameObject SlideZone(float x, float width)
        {
            // The zone stays inactive until its layer, tag, trigger box and SlideTrigger are all
            // set, so its components' Awake and OnEnable run on a complete object.
            GameObject zone = new GameObject("SlideZone");
            zone.SetActive(false);
            zone.layer = LayerMask.NameToLayer("Level Design");
            zone.tag = "SlideTrigger";
            // Centered at y = 1 and 4 tall, the box spans y -1 to 3 and covers a player standing
            // on the ground at 0.
            zone.transform.position = new Vector3(x, 1f, 0f);
            BoxCollider2D box = zone.AddComponent<BoxCollider2D>();
            box.size = new Vector2(width, 4f);
            box.isTrigger = true;
            zone.AddComponent<SlideTrigger>().gravityRatio = 2f;
            zone.SetActive(true);
            return zone;
        }

        // A dash in a slide that is left by a jump (not back into the slide) undoes the slide's
        // gravity and ground alignment once, so the player falls as before the slide.
        [Fact]
        public void JumpingOutOfADashInASlideGivesBackTheGravityOfBeforeTheSlide()
        {
            // Records the values from before the slide, so the end can compare them exactly.
            PlayerControllerCustom pc = SpawnOnGround();
            float gravity = pc.CustomGravity;
            float align = pc.alignToGroundSpeed;
            // A 30-wide zone at x = 0 spans -15 to 15 around the player, so three steps put it in
            // Slide with gravity doubled.
            GameObject zone = SlideZone(0f, 30f);
            EngineHost.Step(3);
            Assert.True(pc.stateMachine.IsStateActive("Slide"));
            Assert.Equal(gravity * 2f, pc.CustomGravity);

            // Dash is driven as an axis for three frames and then let go, and the player must then
            // be in SlideDash.
            ReInput.HostSetAxis(0, RewiredActions.dash, 1f);
            EngineHost.Step(3);
            ReInput.HostSetAxis(0, RewiredActions.dash, 0f);
            Assert.True(pc.stateMachine.IsStateActive("SlideDash"));
            // A quarter second into the dash, a one-frame Jump press must leave it straight for
            // NormalMovement.
            EngineHost.StepSeconds(0.25f);
            ReInput.HostPress(0, "Jump");
            EngineHost.Step(1);
            ReInput.HostRelease(0, "Jump");
            Assert.True(pc.stateMachine.IsStateActive("NormalMovement"));
            // Turning the zone off keeps the player from sliding again during the second of
            // falling, so the final values reflect only the exit from the dash.
            zone.SetActive(false);
            EngineHost.StepSeconds(1f);

            Assert.True(pc.stateMachine.IsStateActive("NormalMovement"));
            Assert.Equal(gravity, pc.CustomGravity);
            Assert.Equal(align, pc.alignToGroundSpeed);
        }

        // A push toward a target behind a wall gives up after its two seconds and hands back the
        // inputs.
        [Fact]
        public void APushBlockedByAWallEndsAfterItsTimeout()
        {
            PlayerControllerCustom pc = SpawnOnGround();
            PlayerBuilder.Wall(2.5f);
            // The push state is added by hand under NormalBehavior and initialised before anything
            // moves to it.
            PlayerState_Pushed pushed = new PlayerState_Pushed();
            pc.stateMachine.GetState("NormalBehavior").AddChild(pushed, "Pushed");
            pushed.Init();
            EngineHost.Step(2);
            // The target at x = 10 lies beyond the wall's face at 2.5, so the push can't reach it.
            // Right after the move, inputs are off.
            pc.stateMachine.TransitionTo("Pushed", new FastRunTransitionParam { target = new Vector2(10f, 0f), speedRatio = 1f });
            EngineHost.Step(1);
            Assert.True(pc.stateMachine.IsStateActive("Pushed"));
            Assert.False(pc.EnableInputs);

            // Three seconds covers the push's time limit with margin. The player must still be
            // left of the wall, back in NormalMovement, with inputs on again.
            EngineHost.StepSeconds(3f);
            Assert.True(pc.transform.position.x < 2.5f, "blocked at " + pc.transform.position.x);
            Assert.True(pc.stateMachine.IsStateActive("NormalMovement"));
            Assert.True(pc.EnableInputs);
        }
    }
}
