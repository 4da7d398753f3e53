/*
 * Drives a sliding soul on a rigidbody. FixedUpdate clamps horizontal velocity between minSpeedX
 * and maxSpeedX and vertical velocity within plus or minus maxSpeedY. It also reads grounding from
 * groundCheckEnumerator and switches particle emission only when that state changes. Update starts
 * a jump when the soul is grounded and any spawned player presses the jump action. The jump
 * coroutine applies force each physics step for minDuration, extended while any player holds the
 * button, up to maxDuration. isJumping blocks new jumps from Update until the coroutine ends.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class SoulSlider : MonoBehaviour
{
    public Rigidbody2D rigid;

    [Header("Jump")]
    public Vector2 jumpVector;
    public AnimationCurve forceCurve;
    [ActionIdProperty(typeof(RewiredActions))]
    public int jumpAction;

    [Header("GroundCheck")]
    public CollidingEnumerator groundCheckEnumerator;
    public GameObject toEnableParticlesOnGrounded;
    private bool isGrounded;

    private bool isJumping;
    private float currentJumpDuration;

    //INTERNAL
    private Coroutine jumpRoutine;

    [Header("Move")]
    public float minSpeedX = 10f;
    public float maxSpeedX = 40f;
    public float maxSpeedY = 40f;

    public float minDuration = 0.2f;
    public float maxDuration = 0.4f;

    /// <summary>
    /// A single wait object is reused for every physics step of the jump.
    /// </summary>
    private WaitForFixedUpdate wait = new WaitForFixedUpdate();

    /// <summary>
    /// Filled once in Start from the children of toEnableParticlesOnGrounded.
    /// </summary>
    private List<ParticleSystem> allEmitters = new List<ParticleSystem>();

    public void Start()
    {
        if (!rigid)
            rigid = GetComponent<Rigidbody2D>();

        if (toEnableParticlesOnGrounded)
            toEnableParticlesOnGrounded.GetComponentsInChildren(allEmitters);
    }

    public void FixedUpdate()
    {
        if (rigid)
        {
            // With the defaults, x speed stays between 10 and 40, so the soul never stops or moves
            // left.
            rigid.velocity = new Vector2(Mathf.Clamp(rigid.velocity.x, minSpeedX, maxSpeedX), Mathf.Clamp(rigid.velocity.y, -maxSpeedY, maxSpeedY));
        }

        var previousGrounded = isGrounded;
        isGrounded = groundCheckEnumerator.GetCollidingObjectCount() > 0;

        if(isGrounded != previousGrounded)
        {
            EnableParticles(isGrounded);
        }
    }

    private void EnableParticles(bool enable)
    {
        for (int i = 0; i < allEmitters.Count; i++)
        {
            var emitter = allEmitters[i].emission;
            emitter.enabled = enable;
        }
    }

    public void Update()
    {
        if (rigid && isGrounded && !isJumping)
        {
            for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
            {
                // The first player found pressing the button triggers the jump, and the loop stops
                // there.
                if(PlayerNetSpawner.SpawnedPlayers[i].PlayerInput != null && PlayerNetSpawner.SpawnedPlayers[i].PlayerInput.GetButtonDown(jumpAction))
                {
                    Jump();
                    break;
                }
            }
        }
    }

    public void Jump()
    {
        isJumping = true;
        // Update only jumps when no jump is running, but Jump is public, so a running jump is
        // stopped and restarted here.
        if (jumpRoutine != null)
        {
            StopCoroutine(jumpRoutine);
            jumpRoutine = null;
        }
        jumpRoutine = StartCoroutine(AddForceDuringTime());
    }

    private IEnumerator AddForceDuringTime()
    {
        var time = 0f;
        currentJumpDuration = minDuration;
        while (time < currentJumpDuration)
        {
            // The curve is sampled at the fraction of the current duration, so extending the
            // duration stretches the curve over the remaining steps.
            rigid.AddForce(jumpVector * forceCurve.Evaluate(time / currentJumpDuration));
            time += Time.fixedDeltaTime;

            for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
            {
                if (PlayerNetSpawner.SpawnedPlayers[i].PlayerInput != null && PlayerNetSpawner.SpawnedPlayers[i].PlayerInput.GetButton(jumpAction))
                {
                    // Holding adds two steps to the duration while one step elapses. With
                    // fixedDeltaTime 0.02 and durations 0.2 to 0.4, the cap is reached after 5
                    // held steps, and the jump then lasts 20 steps in all.
                    currentJumpDuration = Mathf.Min(currentJumpDuration + 2f * Time.fixedDeltaTime, maxDuration);
                    break;
                }
            }

            yield return wait;
        }
        isJumping = false;
        jumpRoutine = null;
    }
}
