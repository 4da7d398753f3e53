/*
 * Applies each configured Spine attachment change on Awake, giving entries without a renderer this
 * object's SkeletonRenderer. ApplyChanges can be called again later.
 */
using UnityEngine;
using Spine.Unity;

public class ChangeSpineAttachment : MonoBehaviour {
    public SpineChangingAttachment[] spineChangingAttachment;
    private SkeletonRenderer skelRend;


    public ChangeSpineAttachment() {
    }

    private void Awake() {
        this.skelRend = base.GetComponent<SkeletonRenderer>();
        this.ApplyChanges();
    }

    public void ApplyChanges() {
        foreach (SpineChangingAttachment attachmentChange in this.spineChangingAttachment) {
            // The filled-in renderer stays on the entry, so later calls reuse it.
            if (attachmentChange.skeletonRenderer == null) {
                attachmentChange.skeletonRenderer = this.skelRend;
            }
            attachmentChange.SetNewAttachment();
        }
    }
}
