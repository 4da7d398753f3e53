/*
 * Holds the links and runtime state of the soul object and runs its glide fade-out.
 * OnExitGlideTrigger and ForceGlideAtRatio start a coroutine that lowers glidingRatio to zero at a
 * rate from UnderworldSoulParam, scaling the children and setting gravity in proportion to the
 * ratio. It fires the stop-growing event when the ratio reaches zero. Each start first stops the
 * previous fade through StopGlideFadeOut, so fades do not overlap. The properties are plain state
 * that other code sets and reads.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Magic.Helpers;
using UnityEngine;

public class SoulReferences : MonoBehaviour
{
    [Header("FXs")]
    [FxName]
    public string fxOnDeath;
    [Header("Links")]
    public Rigidbody2D rigid;
    public SpringJoint2D joint;
    public SpriteRenderer shootArrow;
    public SpriteRenderer JumpArrow;
    public Transform JumpArrowMover;
    public CollidingEnumerator underSoulColList;
    public PlayerSoulSounds sounds;
    public Animation animationComp;
    [Header("Sprite Change")]
    public SpriteRenderer spriteRend;
    public Sprite[] spritePerPlayer;
    /// <summary>
    /// Handle of the last fade started, used to stop it before another begins.
    /// </summary>
    private Coroutine fadeOutGlide;
    [Header("Anims")]
    public string idleAnim = "PlayerSoul_Charge";
    public string soulPullingAnim = "PlayerSoul_Idle";

    public float soulModeStopMove { get; set; }
    public bool isElasticJumping { get; set; }
    public bool isPullingElastic { get; set; }
    public Vector2 lastPullingDir { get; set; }
    public Vector2 lastShootingDir { get; set; }
    public float canPullIn { get; set; }
    public bool gliding { get; set; }
    public float glidingRatio { get; set; }
    public bool overridedValues { get; set; }
    public float currentForceFromPlayerRatio { get; set; }
    public float lastTimeShoot { get; set; }
    public float glideOutSpeedRatio { get; set; }
    public GameObject specialShootObject { get; set; }
    public ChangeTransformRigidbodyRandom.ChangeRigidbody2DValues newRigidValuesOnActivation { get; set; }
    /// <summary>
    /// Last scale applied by SetLocalScale; children are rescaled relative to it.
    /// </summary>
    private Vector3 lastScale = Vector3.one;

    public void StopGlideFadeOut(bool stopSound = true)
    {
        if(fadeOutGlide != null)
        {
            StopCoroutine(fadeOutGlide);
            // ForceGlideAtRatio passes true so the cut fade's growing sound is closed.
            // OnExitGlideTrigger passes false.
            if (stopSound)
                MasterAudio.FireCustomEvent(sounds.onSoulStopGrowing, sounds.gameObject, "Stop Soul Growing - cut");
        }
    }

    public void InitSprite(int id)
    {
        // An id outside the sprite array, or an empty array, leaves the current sprite unchanged.
        if (spriteRend && id >= 0 && spritePerPlayer.Length > 0 && id < spritePerPlayer.Length)
            spriteRend.sprite = spritePerPlayer[id];
    }

    public void OnExitGlideTrigger(float glideOutSpeedRatio = 1f)
    {
        StopGlideFadeOut(false);
        fadeOutGlide = StartCoroutine(SmoothFadeOutGlide(glideOutSpeedRatio));
    }

    public void ForceGlideAtRatio(float ratio, float glideOutSpeedRatio)
    {
        StopGlideFadeOut(true);
        glidingRatio = ratio;
        fadeOutGlide = StartCoroutine(SmoothFadeOutGlide(glideOutSpeedRatio));
    }

    private IEnumerator SmoothFadeOutGlide(float glideOutSpeedRatioParam = 1f)
    {
        // The rate is kept in the public property and read every frame, so changing
        // glideOutSpeedRatio mid-fade changes the speed.
        glideOutSpeedRatio = glideOutSpeedRatioParam;
        while (glidingRatio > 0f)
        {
            // MoveTowards never passes zero, so the loop ends exactly at 0. Starting from 1 with
            // glideOutSpeed 2 at 60 frames per second, the ratio drops about 0.033 per frame and
            // reaches zero in half a second.
            glidingRatio = Mathf.MoveTowards(glidingRatio, 0f, UnderworldSoulParam.singleton.glideOutSpeed * Time.deltaTime * glideOutSpeedRatio);
            // Scale goes from 1 at ratio 0 to maxScale at ratio 1. With maxScale 2 and ratio 0.5
            // it is 1.5, and gravity is interpolated the same way between baseGravity and
            // maxGravity.
            SetLocalScale(Vector3.one + (UnderworldSoulParam.singleton.maxScale * Vector3.one - Vector3.one) * glidingRatio);
            this.rigid.gravityScale = UnderworldSoulParam.singleton.baseGravity + (UnderworldSoulParam.singleton.maxGravity - UnderworldSoulParam.singleton.baseGravity) * glidingRatio;
            yield return null;
        }
        glidingRatio = 0f;
        this.rigid.transform.localScale = Vector3.one;
        this.rigid.gravityScale = UnderworldSoulParam.singleton.baseGravity;
        MasterAudio.FireCustomEvent(sounds.onSoulStopGrowing, sounds.gameObject, "Stop Soul Growing - end");
    }

    public void SetLocalScale(Vector3 newScale)
    {
        // Children are multiplied by the ratio of the new scale to the previous one, so their own
        // scales are kept. Going from 1.5 to 1.2 multiplies each by 0.8. Every component of
        // newScale must be nonzero, since it becomes the next divisor.
        Vector3 realScale = new Vector3(newScale.x / lastScale.x, newScale.y / lastScale.y, newScale.z / lastScale.z);
        for (int i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            child.localScale = new Vector3(realScale.x * child.localScale.x, realScale.y * child.localScale.y, realScale.z * child.localScale.z);
        }
        lastScale = newScale;
    }

    public void OnDeath()
    {
        // Death ends the growing sound and stops the slide sound if one is set.
        MasterAudio.FireCustomEvent(sounds.onSoulStopGrowing, sounds.gameObject, "Stop Soul Growing - death");
        if (sounds.soundDuringSlide)
            sounds.soundDuringSlide.Stop();
    }
}
