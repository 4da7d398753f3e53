/*
 * Lets a Rigidbody2D object be grabbed, thrown or released by a Custom2DController, and registers
 * it with GrabbableManager while enabled. Grab saves and zeroes gravity, records the grabber,
 * blocks regrabs and makes the listed colliders ignore the grabber's. Throw and Release restore
 * the saved gravity, so Grab must come first.
 */
using UnityEngine;
using Magic.Helpers;

public class Grabbable : MonoBehaviour
{
    public bool canBeGrabbed = true;
    public Collider2D[] toDisableOnGrab;
    public Rigidbody2D myRigid;
    public float impulseForceRatio = 1f;

    public Custom2DController lastGrabController { get; set; }

    private void OnEnable()
    {
        SingletonNoEdit<GrabbableManager>.singleton.AddGrabbable(this);
    }

    private void OnDisable()
    {
        SingletonNoEdit<GrabbableManager>.singleton.RemoveGrabbable(this);
    }

    float lastGravity;

    public void Grab(Custom2DController grabber)
    {
        lastGravity = myRigid.gravityScale;
        myRigid.gravityScale = 0f;

        lastGrabController = grabber;

        canBeGrabbed = false;

        EnableCols(false);
    }

    /// <summary>
    /// Calls IgnoreCollision with the inverse of the given flag for every pair of toDisableOnGrab collider and
    /// grabber physics collider. It does nothing if no grabber has been recorded.
    /// </summary>
    void EnableCols(bool enable)
    {
        if (lastGrabController != null)
        {
            for (int i = 0; i < toDisableOnGrab.Length; i++)
            {
                if (toDisableOnGrab[i])
                {
                    for (int j = 0; j < lastGrabController.PhysicColComp.Length; j++)
                    {
                        if (lastGrabController.PhysicColComp[j])
                        {
                            Physics2D.IgnoreCollision(lastGrabController.PhysicColComp[j], toDisableOnGrab[i], !enable);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The impulse starts one physics step later and is scaled by mass, which cancels mass out of
    /// the resulting acceleration. The direction is normalised, so only its angle matters. Because
    /// Release runs next, canBeGrabbed ends up true.
    /// </summary>
    public void Throw(Vector2 direction)
    {
        canBeGrabbed = false;

        MagicUtility.RunAfter(this, () =>
        {
            var throwForceOnTrans = impulseForceRatio * GlobalGameParam.singleton.thrownBaseForce * direction.normalized * myRigid.mass;
            StartCoroutine(MagicAnimation.ApplyForce(myRigid, throwForceOnTrans, GlobalGameParam.singleton.thrownBaseDuration));
        }, Time.fixedDeltaTime);

        LeaveStateOnCol();

        myRigid.gravityScale = lastGravity;
    }

    public void LeaveStateOnCol()
    {
        Release();
    }

    /// <summary>
    /// Collisions with the last grabber return after 0.25 s, while grabbability and gravity are
    /// restored immediately. lastGrabController is not cleared.
    /// </summary>
    public void Release()
    {
        MagicUtility.RunAfter(this, () => { EnableCols(true); }, 0.25f);
        canBeGrabbed = true;
        myRigid.gravityScale = lastGravity;
    }
}
