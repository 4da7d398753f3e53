/*
 * Switches a set of behaviours, particle systems, animators, renderers, child objects and 2D
 * rigidbodies off when the object stops being visible and back on when it becomes visible again,
 * driven by the visibility events of the UpdateOnVisible base class. StartVisible subscribes to
 * the enable and disable visibility events, optionally collects the lists from the children, and
 * starts switched off when no renderer is visible. Each switch-off records in disableStates which
 * items were already off, and switching on skips those, so items off for other reasons stay off.
 * Both switches are ignored while PauseManager reports time paused.
 */
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

using Magic.Visual;
using Object = UnityEngine.Object;

[ExecuteInEditMode]
public class UpdateOnVisibleComponents : UpdateOnVisible
{
    public bool                                     autoRegisterChildsComponents;

    public List<Behaviour>                          components;
    public List<ParticleSystem>                     particuleSystems;
    public List<Animator>                           animators;              // le mode hidden active toujours les animator au moins le premier

    [HideInInspector]
    public bool                                     isActive;
    public bool                                     resetOnAwake    = true;
    public List<Renderer>                           renderers;

    public List<Object>                             disableStateAtStart;    // évite d'activer les composants désactivé au départ (enabled = false c.f. les systèmes verticaux)

    public List<GameObject>                         gameObjects;
    public List<Rigidbody2D>                        rigidbodies;

    /// <summary>
    /// Items to leave alone on the next switch-on; rebuilt by each switch-off and seeded from
    /// disableStateAtStart at start.
    /// </summary>
    HashSet<Object>                                 disableStates;

    /// <summary>
    /// Creates the set only once, so a later Awake keeps what it holds.
    /// </summary>
    public void                                     Awake()
    {
        // la bonne initialisation est dans start mais l'annulation d'event doit se faire dans l'awake

        if (disableStates == null)
            disableStates = new HashSet<Object>();

        mode = eMode.VisibilityActivator;
    }

    public override void                            StartVisible()
    {
        // These only attach or detach the visibility handlers; the switching itself happens
        // through _OnBecameVisible and _OnBecameInvisible while visibility is enabled.
        OnEnableVisible += OnEnableVisibleEvent;
        OnDisableVisible += OnDisableVisibleEvent;

        // initialize component
        if (autoRegisterChildsComponents)
        {
            AutoregisterComponents();

            foreach (var animator in animators)
            {
                // Each animator's object gets a PreserveAnimatorOnDisable helper, flagged DontSave
                // and NotEditable so it is neither written to the scene nor editable in the
                // inspector.
                var comp = animator.gameObject.AddComponent<PreserveAnimatorOnDisable>();
                comp.hideFlags = HideFlags.DontSave | HideFlags.NotEditable;
            }
        }

        if (getAllRenderer) // si les renderers sont enleves de la list alors il ne sont pas archivé par le systeme de culling
        {
            renderers.Clear();
        }

        if (resetOnAwake)
        {
            var     fsmType = new TypeDelegator(typeof(PlayMakerFSM));

            foreach (var x in components)
            {
                // TypeDelegator.Equals compares underlying types, so only components whose runtime
                // type is exactly PlayMakerFSM match, and those no longer restart their state
                // machine when re-enabled.
                if (x != null && fsmType.Equals(x.GetType()))
                {
                    ((PlayMakerFSM)x).Fsm.RestartOnEnable = false;
                }
            }
        }

        // With no visible renderer the object starts switched off; the state this records is
        // discarded by the clear just below.
        if (visibleRendererCounter == 0)
            DisableComponents();

        disableStates.Clear();
        // Only objects listed in disableStateAtStart stay off at the first switch-on.
        if (disableStateAtStart.Count > 0)
        {
            foreach (var x in disableStateAtStart)
                disableStates.Add(x);
        }
    }

    void                                            EnableComponent()
    {
        // While time is paused, visibility changes are dropped, not queued.
        if (PauseManager.IsTimePaused == true)
            return;
        
        ChangeComponentsState(true);
    }

    void                                            DisableComponents()
    {
        if (PauseManager.IsTimePaused == true)
            return;

        ChangeComponentsState(false);
    }

    /// <summary>
    /// Worked case: component A is enabled and B is already disabled; switching off disables A and
    /// records B, and switching on re-enables A while B stays off.
    /// </summary>
    void                                            ChangeComponentsState(bool isActive)
    {
        if (isActive == false)
        {
            // Starting from an empty set means each switch-off fully replaces the record of the
            // previous one.
            disableStates.Clear();

            foreach (var cpnt in components)
            {
                if (cpnt == null)
                    continue;

                if (cpnt.enabled && gameObject.activeSelf == true) // sinon declenche une erreur unity car vue qu'on est sur le point de desactiver le gameObject du behaviour, on a pas le droit de le modifier
                    cpnt.enabled = false;
                else
                    disableStates.Add(cpnt);
            }

            foreach (var partSystem in particuleSystems)
            {
                if (partSystem == null)
                    continue;

                // A particle system that isn't emitting is recorded, so switching on won't Play
                // it.
                if (partSystem.isEmitting == true && gameObject.activeSelf == true)
                    partSystem.Stop();
                else
                    disableStates.Add(partSystem);
            }

            foreach (var anim in animators)
            {
                if (anim == null)
                    continue;

                if (anim.enabled == true && gameObject.activeSelf == true)
                    anim.enabled = false;
                else
                    disableStates.Add(anim);
            }

            // Renderers are switched only when cullingRadius is positive, matching the same check
            // on the way back on.
            if (cullingRadius > 0)
            {
                foreach (var rend in renderers)
                {
                    if (rend == null)
                        continue;

                    if (rend.enabled == true && gameObject.activeSelf == true)
                        rend.enabled = false;
                    else
                        disableStates.Add(rend);
                }
            }

            foreach (var go in gameObjects)
            {
                if (go == null)
                    continue;

                // Listed game objects are checked on their own activeSelf, unlike the other lists,
                // which also require this object to be active.
                if (go.activeSelf == true)
                    go.SetActive(false);
                else
                    disableStates.Add(go);
            }

            foreach (var rigid in rigidbodies)
            {
                if (rigid == null)
                    continue;

                if (rigid.simulated == true && gameObject.activeSelf == true)
                    rigid.simulated = false;
                else
                    disableStates.Add(rigid);
            }

            return;
        }

        // Switching on skips nulls and anything recorded in disableStates.
        foreach (var e in components)
        {
            if (e != null && disableStates.Contains(e) == false)
                e.enabled = true;
        }

        foreach (var ps in particuleSystems)
        {
            if (ps != null && disableStates.Contains(ps) == false)
                ps.Play();
        }

        foreach (var anim in animators)
        {
            if (anim != null && disableStates.Contains(anim) == false)
                anim.enabled = true;
        }

        if (cullingRadius > 0)
        {
            foreach (var e in renderers)
            {
                if (e != null && disableStates.Contains(e) == false)
                    e.enabled = true;
            }
        }

        foreach (var go in gameObjects)
        {
            if (go != null && disableStates.Contains(go) == false)
                go.SetActive(true);
        }

        foreach (var rigid in rigidbodies)
        {
            if (rigid != null && disableStates.Contains(rigid) == false)
                rigid.simulated = true;
        }
    }

    void                                             OnEnableVisibleEvent()
    {
        // OnDisableVisibleEvent removes these same two handlers.
        _OnBecameVisible += EnableComponent;
        _OnBecameInvisible += DisableComponents;

        if (visibleCustomCulling != null && visibleCustomCulling.cullingGroup != null && visibleCustomCulling.cullingGroup.IsVisible(0) == true) // patch car il y a des blocage sur le camera sensor car certain element sont enableVisible sans etre dans le cone de vision de la caméra
            ChangeComponentsState(true);
    }

    void                                            OnDisableVisibleEvent()
    {
        _OnBecameVisible -= EnableComponent;
        _OnBecameInvisible -= DisableComponents;
    }

    public void                                     AutoregisterComponents()
    {
        // Rectify behaviour
        var                                         filterComponent = new List<Behaviour>();
        // GetComponentsInChildren without includeInactive skips inactive children and includes
        // this object's own components.
        var                                         behaviours = new List<Behaviour>(gameObject.GetComponentsInChildren<Behaviour>());

        foreach (var cpnt in behaviours)
        {
            if (cpnt == this)            
                continue;                

            var                                     isValid = true;

            // Skips behaviours marked with IExcludes_UpdateOnVisibleComponents and anything below
            // a listed game object, since those are switched along with their object.
            if (cpnt is IExcludes_UpdateOnVisibleComponents || (getAllRenderer == true && cpnt.Equals(typeof(Renderer))))
                isValid = false;

            if (isValid == true && IsComponentHidden(cpnt) == false)
            {
                filterComponent.Add(cpnt); // il faut stoper peux importe le type pour eviter des carry over errone ?                        
            }
        }

        // Each list is replaced only when filtering found something, so an empty result keeps the
        // list set in the inspector.
        if (filterComponent.Count > 0)
            components = filterComponent;

        // Rectify particule system
        var                                         filterParticleSystem = new List<ParticleSystem>();
        var                                         particuleSystem = new List<ParticleSystem>(gameObject.GetComponentsInChildren<ParticleSystem>());

        foreach (var ps in particuleSystem)
        {
            var                                     isValid = true;

            if (getAllRenderer == true && ps.Equals(typeof(Renderer)))
                isValid = false;

            if (isValid == true && IsComponentHidden(ps) == false)
                filterParticleSystem.Add(ps);
        }

        if (filterParticleSystem.Count > 0)
            particuleSystems = filterParticleSystem;

        // Rectify rigidbody
        var                                         filterBody = new List<Rigidbody2D>();
        var                                         childBodies = new List<Rigidbody2D>(gameObject.GetComponentsInChildren<Rigidbody2D>());

        foreach (var rigid in childBodies)
        {
            if (IsComponentHidden(rigid) == false)
                filterBody.Add(rigid);
        }

        if (filterBody.Count > 0)
            rigidbodies = filterBody;

        // Fetch animator
        var                                         filterAnimator = new List<Animator>();
        var                                         anims = new List<Animator>(gameObject.GetComponentsInChildren<Animator>());

        foreach (var anim in anims)
        {
            if (IsComponentHidden(anim) == false)
                filterAnimator.Add(anim);
        }

        if (filterAnimator.Count > 0)
            animators = filterAnimator;

        // Rectify renderer
        if (cullingRadius > 0)
        {
            // Renderers are collected only under the same cullingRadius condition under which they
            // are switched.
            var                                     filterRenderer = new List<Renderer>();
            var										childRenderers = new List<Renderer>(gameObject.GetComponentsInChildren<Renderer>());

            foreach (var rend in childRenderers)
            {
                if (IsComponentHidden(rend) == false)
                    filterRenderer.Add(rend);
            }

            if (filterRenderer.Count > 0)
                renderers = filterRenderer;
        }
    }

    /// <summary>
    /// Walks from the component's transform up through its parents, stopping before this object's
    /// own transform, and reports whether any step is one of the listed game objects. For a
    /// component on this object itself the loop body never runs and the result is false; a
    /// component on a child of a listed object G returns true when the walk reaches G.
    /// </summary>
    bool                                            IsComponentHidden<T>(T component) where T : Component
    {
        if (gameObjects == null)
            return false;

        for (var trans = component.transform; trans != transform; trans = trans.parent)
        {
            foreach (var go in gameObjects)
            {
                if (go != null && trans == go.transform)
                    return true;
            }

            // Stops at the scene root in case the component is not under this object.
            if (trans.parent == null)
                break;
        }

        return false;
    }

    /// <summary>
    /// Left empty: this class does its work in the visibility handlers, not per update.
    /// </summary>
    public override void                            UpdateVisible()
    {
    }
}
