using Rewired;
using UnityEngine;
using Xunit;

namespace Players
{
    // Job 11: the player controller, its state machine and input on a ground collider.
    public class MovementTests
    {
        static PlayerControllerCustom SpawnOnGround()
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

            ReInput.HostSetAxis(0, "Move Horizontal", 1f);
            EngineHost.StepSeconds(1f);
            ReInput.HostSetAxis(0, "Move Horizontal", 0f);
            Assert.True(pc.transform.position.x > 3f, "ran right: " + pc.transform.position);

            float startX = pc.transform.position.x;
            ReInput.HostPress(0, "Jump");
            float top = 0f;
            bool leftGround = false;
            for (int i = 0; i < 30; i++)
            {
                EngineHost.Step(1);
                top = Mathf.Max(top, pc.transform.position.y);
                leftGround |= !pc.GetIsGrounded() && !pc.Animator.GetBool(AnimToHashCode.isGrounded);
            }
            ReInput.HostRelease(0, "Jump");
            Assert.True(leftGround);
            Assert.True(top > 1f, "jump height " + top);

            EngineHost.StepSeconds(2f);
            Assert.True(pc.GetIsGrounded());
            Assert.True(pc.Animator.GetBool(AnimToHashCode.isGrounded));
            Assert.False(pc.IsJumping);
            Assert.InRange(pc.transform.position.y, -0.1f, 0.2f);
        }
    }
}
