/*
 * Extends the hero's animator with four grab states and their transitions, builds a crate with a
 * body and a Grabbable, and then drives a grab and a throw with the Grab and Attack buttons. The
 * GrabON and GrabOFF clip events mark when the crate is taken and when it is let go. While held,
 * the crate cannot be grabbed, has no gravity and sits near the hero. After the throw, both are
 * restored and the crate has moved forward and up.
 */
using Rewired;
using UnityEngine;
using Xunit;

namespace Players
{
    // Job 12: Grab picks up the grabbable object in front (PlayerState_Grab, GrabIdle); Attack throws
    // it along the aim (45 degrees forward) when the throw clip's GrabOFF event comes.
    public class GrabTests
    {
        [Fact]
        public void GrabButtonHoldsTheObjectInFrontAndAttackThrowsIt()
        {
            TestWorld.Reset();
            GameObject hero = PlayerBuilder.PlayerPrefab();
            // The hero's grab clips: Grab (its GrabON event takes the target), GrabSuccess, the
            // Grab_Idle loop and Grab_Project (its GrabOFF event lets go), all tagged Grab.
            RuntimeAnimatorController anim = hero.transform.Find("Graphics").GetComponent<Animator>().runtimeAnimatorController;
            // The arguments give the state's name, length in seconds, whether it loops, and its
            // tag; only Grab_Idle loops, so holding stays in it until Attack.
            AnimatorStateDefinition grab = anim.AddState("Grab", 0.4f, false, "Grab");
            grab.clip = new AnimationClip("Grab", 0.4f);
            // Each event fires at 0.2 s, halfway through its 0.4 s clip, so the take and the
            // release happen mid-animation.
            grab.clip.events = new AnimationEvent[] { new AnimationEvent { time = 0.2f, functionName = "GrabON" } };
            anim.AddState("GrabSuccess", 0.3f, false, "Grab");
            anim.AddState("Grab_Idle", 1f, true, "Grab");
            AnimatorStateDefinition project = anim.AddState("Grab_Project", 0.4f, false, "Grab");
            project.clip = new AnimationClip("Grab_Project", 0.4f);
            project.clip.events = new AnimationEvent[] { new AnimationEvent { time = 0.2f, functionName = "GrabOFF" } };
            anim.AddBoolTransition("Grabbing", true, "Grab", "Idle");
            anim.AddBoolTransition("Grabbing", false, "Idle", "Grab");
            // GrabSuccess runs into the Grab_Idle loop, and Grab_Project runs back to Idle, which
            // ends the throw.
            anim.AddExitTransition("GrabSuccess", "Grab_Idle");
            anim.AddExitTransition("Grab_Project", "Idle");
            PlayerBuilder.Level(hero);
            // A GrabbableManager is created before the crate is enabled.
            new GameObject("GrabbableManager").AddComponent<GrabbableManager>();
            PlayerBuilder.Ground(0f);
            Level.LevelScene.CameraRig();
            GameObject box = new GameObject("Crate");
            // The crate stays inactive until its collider, body and Grabbable fields are set.
            box.SetActive(false);
            // A 1x1 crate centred at y=0.5 rests on the ground at x=2, in front of the hero at
            // x=0.
            box.transform.position = new Vector3(2f, 0.5f, 0f);
            box.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            Rigidbody2D body = box.AddComponent<Rigidbody2D>();
            Grabbable grabbable = box.AddComponent<Grabbable>();
            // The crate's own collider is listed to be switched off while it is held.
            grabbable.toDisableOnGrab = new Collider2D[] { box.GetComponent<BoxCollider2D>() };
            grabbable.myRigid = body;
            box.SetActive(true);
            PlayerControllerCustom pc = PlayerBuilder.Player(hero, new Vector2(0f, 0.05f));
            EngineHost.StepSeconds(0.5f);

            ReInput.HostPress(0, "Grab");
            // Grab is held for two frames, and the hero reaches GrabIdle within them.
            EngineHost.Step(2);
            ReInput.HostRelease(0, "Grab");
            Assert.True(pc.stateMachine.IsStateActive("GrabIdle"));
            EngineHost.StepSeconds(1f);
            Assert.True(pc.stateMachine.IsStateActive("GrabIdle"), "holding the crate");
            Assert.False(grabbable.canBeGrabbed);
            Assert.Equal(0f, body.gravityScale);
            float heldX = box.transform.position.x;
            // The crate starts at x=2; a held x under 1.9 shows it was pulled toward the hero.
            Assert.True(heldX < 1.9f, "pulled to the hero's hands: " + heldX);

            ReInput.HostPress(0, "Attack");
            EngineHost.Step(1);
            ReInput.HostRelease(0, "Attack");
            // 0.5 s covers the throw clip up to its GrabOFF event at 0.2 s, and the return to
            // normal movement.
            EngineHost.StepSeconds(0.5f);
            Assert.True(pc.stateMachine.IsStateActive("NormalMovement"));
            Assert.True(grabbable.canBeGrabbed);
            // Gravity goes back to 1 and the crate can be grabbed again once it is released.
            Assert.Equal(1f, body.gravityScale);
            // A 45-degree aim adds both forward and upward speed, so the crate ends more than 1
            // ahead of where it was held and above y=1.
            Assert.True(box.transform.position.x > heldX + 1f, "thrown forward: " + box.transform.position);
            Assert.True(box.transform.position.y > 1f, "thrown upward: " + box.transform.position);
        }
    }
}
