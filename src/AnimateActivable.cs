/*
 * Plays or cross-fades a named Animator state when activated, either on referenced Animators or on
 * the first Animator found in a referenced GameObject or its children.
 */
using UnityEngine;
using System;
using Magic.Helpers;

[AddComponentMenu ("Activable/AnimateActivable")]
public class AnimateActivable : ReferenceActivable
{
    [Space]
    [Tooltip("Animator state name")]
    public string stateToPlay;
    [Tooltip("Transition duration")]
    public float blend;

    [Space]
    [CustomToolTip("Animator layer. If < 0 , will take any layer", 10)]
    public int layer = -1;

    public override Type[] CompatibleTypes
    {
        get
        {
            return compatibleTypes;
        }
    }

    public override void OnEnable()
    {
        activationCallbacks[typeof(Animator)] = ActivateAnimator;
        activationCallbacks[typeof(GameObject)] = ActivateGameObject;
        base.OnEnable();
    }

    /// <summary>
    /// Deactivation does nothing, and nothing plays unless the state exists. With layer -1 that
    /// existence is checked on layer 0 only, while the layerless Play and CrossFade calls leave the
    /// layer choice to Unity. A blend of zero or less switches at once, and anything higher
    /// cross-fades.
    /// </summary>
    private void ActivateAnimator(bool activated, UnityEngine.Object reference)
    {
        if (!activated)
            return;
        Animator anim = reference as Animator;
        if (anim != null) {
			if ( anim.HasState (layer == -1 ? 0 : layer, Animator.StringToHash (stateToPlay))) {
				if (layer >= 0)
				{
					if (blend <= 0f)
						anim.Play (stateToPlay, layer);
					else
						anim.CrossFade (stateToPlay, blend, layer);
				}
				else
				{
					if (blend <= 0f)
						anim.Play (stateToPlay);
					else
						anim.CrossFade (stateToPlay, blend);
				}
			}
		}
    }

    private void ActivateGameObject(bool activated, UnityEngine.Object reference)
    {
        GameObject go = reference as GameObject;
        if (go == null)
            return;
        // GetComponentInChildren also checks the GameObject itself; the activated flag is passed
        // on so ActivateAnimator makes the decision.
        Animator anim = go.GetComponentInChildren<Animator>();
        if (anim != null)
            ActivateAnimator(activated, anim);
    }

    static readonly Type[] compatibleTypes = new Type[] { typeof(GameObject), typeof(Reference), typeof(Animator)};
}
