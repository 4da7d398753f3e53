/*
 * Moves the graphics of referenced objects to the BackgroundArt layer on activation and back to
 * Art on deactivation. For a controller, its graphics object changes. For a plain GameObject, the
 * code searches the children for one named by SetToChildrenCalled.
 */
using Magic.Helpers;
using System;
using UnityEngine;

[AddComponentMenu("Activable/SetToBlurTargetActivable")]
public class SetToBlurTargetActivable : ReferenceActivable
{
    private static readonly Type[] compatibleTypes = new Type[] { typeof(GameObject), typeof(Reference), typeof(Custom2DController) };
    public override Type[] CompatibleTypes { get { return compatibleTypes; } }

    public string SetToChildrenCalled = "Graphics";

    public override void OnEnable()
    {
        activationCallbacks[typeof(GameObject)] = (bool activated, UnityEngine.Object reference) => { SetToBlur(activated, (GameObject)reference); };
        activationCallbacks[typeof(Custom2DController)] = (bool activated, UnityEngine.Object reference) => { EffectiveSetToBlur(activated, (Custom2DController)reference); };
        
        base.OnEnable();
    }

    private void SetToBlur(bool activated, GameObject go)
    {
        // A GameObject that carries a controller takes the controller path, so SetToChildrenCalled
        // plays no part for it.
        Custom2DController custom2DController = go.GetComponent<Custom2DController>();
        if (custom2DController)
        {
            EffectiveSetToBlur(activated, custom2DController);
        }
        else
        {
            EffectiveSetToBlur(activated, go);
        }
    }

    private void EffectiveSetToBlur(bool activated, GameObject go)
    {
        if (go == null) return;
        Transform tr = go.transform.FindChildRecursive(SetToChildrenCalled);
        if (tr)
        {
            // Only the found child's own layer changes; its descendants keep theirs.
            tr.gameObject.layer = GetLayer(activated);
        }
    }

    private int GetLayer(bool activated)
    {
        return activated ? LayerMask.NameToLayer("BackgroundArt") : LayerMask.NameToLayer("Art");
    }

    private void EffectiveSetToBlur(bool activated, Custom2DController controller)
    {
        if (controller == null) return;
        controller.graphics.layer = GetLayer(activated);
    }
}
