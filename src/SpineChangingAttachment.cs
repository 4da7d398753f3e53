/*
 * Controls one slot/attachment pair on a Spine skeleton. SetNewAttachment applies the chosen
 * attachment, and RemoveAttachment clears the slot once. PermanentRemoveAttachment starts a
 * coroutine on the given MonoBehaviour that clears the slot every frame, so animation keys cannot
 * put the attachment back. RevertPermanentRemove only stops that loop; the slot stays empty until
 * SetNewAttachment is called.
 */
using System;
using System.Collections;
using Spine.Unity;
using UnityEngine;

[Serializable]
public class SpineChangingAttachment
{
    public SpineChangingAttachment(SkeletonRenderer skeletonRenderer)
    {
        this.skeletonRenderer = skeletonRenderer;
    }
    
    public SkeletonRenderer skeletonRenderer;
    [SpineSlot(dataField = "skeletonRenderer")] 
    public string slotToChange;
    [SpineAttachment(dataField = "skeletonRenderer", currentSkinOnly = true)]
    public string attachmentToApply;

    private Coroutine permanentRemoveRun;

    public void SetNewAttachment()
    {
        this.skeletonRenderer.skeleton.SetAttachment(this.slotToChange, this.attachmentToApply);
    }

    public void RemoveAttachment(MonoBehaviour coroutineCaller)
    {
        this.skeletonRenderer.skeleton.SetAttachment(this.slotToChange, null);
    }

    public void PermanentRemoveAttachment(MonoBehaviour coroutineCaller)
    {
        if (coroutineCaller)
        {
            // Any running loop is stopped first, so each instance runs at most one clearing loop.
            if (permanentRemoveRun != null)
            {
                coroutineCaller.StopCoroutine(permanentRemoveRun);
            }

            permanentRemoveRun = coroutineCaller.StartCoroutine(PermanentRemove(coroutineCaller));
        }
    }

    public void RevertPermanentRemove(MonoBehaviour coroutineCaller)
    {
        if (coroutineCaller)
        {
            if (permanentRemoveRun != null)
            {
                coroutineCaller.StopCoroutine(permanentRemoveRun);
            }
        }
    }

    private IEnumerator PermanentRemove(MonoBehaviour caller)
    {
        // The loop ends when the caller is destroyed, which Unity treats as null, or when
        // slotToChange is null. Otherwise it runs until stopped.
        while (slotToChange != null && caller != null)
        {
            skeletonRenderer.skeleton.SetAttachment(slotToChange, null);
            yield return null;
        }
    }
}
