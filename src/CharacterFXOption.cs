/*
 * Base class of the effect options: OptionList.Init sets enabled and the FX back-reference, and
 * CharacterFX calls the virtual hooks on enabled options only. OnActivation stores the controller
 * only when the option is enabled.
 */
using UnityEngine;

[System.Serializable]
public class CharacterFXOption
{
    [HideInInspector]
    public bool enabled;
    [HideInInspector]
    public CharacterFX FX;

    protected CustomBehavior Controller { get; private set; }

    public virtual void OnActivation(CustomBehavior cntrlr)
    {
        if (!enabled)
            return;

        Controller = cntrlr;
    }

    public virtual void OnDeactivation()
    { }

    public virtual void Update()
    { }

    public virtual void FixedUpdate()
    { }

    public virtual void LateUpdate()
    { }
}
