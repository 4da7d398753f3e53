/*
 * Abstract Unity base component for characters: it caches its sibling components in Awake, tracks
 * the winds currently pushing it, and wraps animator playback, bone lookup and position and
 * rotation access. Position reads and writes go through the Rigidbody2D when one exists and fall
 * back to the Transform otherwise. Subclasses supply death, spawning, flipping, force application,
 * grounding and the player or controlled tests, and the base class builds on them:
 * CanBePushedByWind combines GetIsPlayer and GetIsControlled, and adding or removing winds calls
 * the abstract SetPushed. UpdateAnimatorData must run before the tag, name or time queries,
 * because those read the cached CurrentStateInfo rather than the live animator.
 */
using Magic.Helpers;
using UnityEngine;
using System.Collections.Generic;
using System;

public abstract class CustomBehavior : MonoBehaviour, IWindPushable
{
    #region Serialized Fields

    [Header("Custom Behavior ----------")]

    public GameObject graphics;

    public Magic.StateMachine.StateMachine stateMachine;

    [Header("Physic")]
    //Le Layer du sol, typiquement c'est 9
    public int groundLayer = 9;

    public float windForceRatio = 1f;

    [Header("Hits")]
    public bool canBeHit = true;
    public int animHitCount = 2;

    //Multiplieur de la force qui envoit le personnage en arrière lorsqu'il prend un hit
    public float receiveForceFromHitsRatio = 1f;
    public float receiveForceFromDeathRatio = 1f;

    //Multiplieur de la force de haut en bas après un hit
    public float hitForceDuration = 0.25f;
    public float yHitForceRatio = 1f;

    //Options pour contrôler jusqu'à quel niveau de force il va passer dans l'anim "Hit" ou "JumpHit"
    public float minimumYForceForJumpHitAnim = -1f;
    public float minimumXForceForHitAnim = -1f;

    //Groupe des Wind par lequel le individu passe
    protected List<Wind> allWinds = new List<Wind>();

    //Courbe d'animation caractérisant les chutes d'un hit
    public AnimationCurve hitForceCurve;

    #endregion

    #region Properties and delegates/events

    public delegate void NoParamDelegate();

    public event NoParamDelegate OnReceiveHit;

    /// <summary>
    /// Filled from base.transform at the end of Awake, so the Transform property returns null
    /// before Awake has run.
    /// </summary>
    private Transform transformLock;

    public Transform Transform
    {
        get { return transformLock; }
        set { transformLock = value; }
    }

    public HealthManager HealthManager
    {
        get;
        set;
    }

    public Animator Animator
    {
        get;
        set;
    }

    private FXEmitter FXEmitterComp;

    /// <summary>
    /// The component is fetched lazily on first read; Unity's null check on the cached value means
    /// a missing or destroyed emitter causes a fresh GetComponent on every read.
    /// </summary>
    public FXEmitter FXEmitter
    {
        get
        {
            if (!FXEmitterComp)
            {
                FXEmitterComp = GetComponent<FXEmitter>();
            }
            return FXEmitterComp;
        }
    }

    public FightComponent Fight
    {
        get;
        set;
    }

    public Rigidbody2D RigidB2D
    {
        get;
        set;
    }

    public CustomAnimator customAnimator
    {
        get;
        set;
    }

    /// <summary>
    /// Returns this same instance cast when the concrete subclass is a Custom2DController, and null
    /// otherwise, so callers must check the result.
    /// </summary>
    public Custom2DController Custom2DController
    {
        get
        {
            if (this is Custom2DController)
                return (this as Custom2DController);
            return null;
        }
    }

    public AnimatorStateInfo CurrentStateInfo
    {
        get;
        set;
    }

    public List<AnimatorClipInfo> CurrentClipInfo
    {
        get;
        set;
    }

    private GameObject relatedGameObject;

    /// <summary>
    /// Falls back to this component's own GameObject while nothing is assigned;
    /// RelatedGameObjectOnly returns the raw field so callers can tell an explicit link from that
    /// fallback.
    /// </summary>
    public GameObject RelatedGameObject
    {
        get
        {
            if (relatedGameObject == null)
                return this.gameObject;
            return relatedGameObject;
        }
        set
        {
            relatedGameObject = value;
        }
    }

    public GameObject RelatedGameObjectOnly
    {
        get
        {
            return relatedGameObject;
        }
    }

    public bool IsDead
    {
        get;
        set;
    }

    public bool Hidden
    {
        get;
        set;
    }

    /// <summary>
    /// Holds the single pending deferred-play coroutine; AnimatorCrossFade and AnimatorPlay stop it
    /// before starting a new one, so only the latest requested state ends up playing.
    /// </summary>
    protected Coroutine animatorWaitForAnim;

    /// <summary>
    /// Set only in Awake, and only when a PhotonView was found or assigned; while it is false,
    /// MyPhotonView returns null even if a view was later given through its setter.
    /// </summary>
    private bool hasPhotonView;

    private PhotonView photonView;

    public PhotonView MyPhotonView
    {
        get
        {
            if (hasPhotonView)
            {
                if (photonView == null)
                {
                    photonView = GetComponent<PhotonView>();
                }

                return photonView;
            }
            else
            {
                return null;
            }
        }
        set
        {
            photonView = value;
        }
    }

    /// <summary>
    /// When several handlers subscribe, invoking the delegate returns only the last handler's
    /// GameObject.
    /// </summary>
    public delegate GameObject FXEventHandler(string e, bool p);
    public event FXEventHandler FXEvent;

    public delegate GameObject GroundFXEventHandler(string e, bool p);
    public event GroundFXEventHandler GroundFXEvent;

    #endregion

    /// <summary>
    /// Each lookup runs only while its property is still unset, so references injected before Awake
    /// are kept and Awake can be called again on reuse. Animator and CustomAnimator are read from
    /// graphics, so graphics must be assigned before Awake.
    /// </summary>
    protected virtual void Awake()
    {
        if (!(HealthManager))
        {
            HealthManager = GetComponent<HealthManager>();
        }

        if (!(Animator))
        {
            Animator = this.graphics.GetComponent<Animator>();
        }

        if (!(Fight))
        {
            Fight = GetComponent<FightComponent>();
        }

        if (!(RigidB2D))
        {
            RigidB2D = GetComponent<Rigidbody2D>();
        }


        // The PhotonView is looked up only when PlayerNetSpawner.isOnline is set; offline,
        // hasPhotonView stays false unless a view was assigned before Awake.
        if (photonView == null && PlayerNetSpawner.isOnline)
        {
            photonView = GetComponent<PhotonView>();
        }

        if (photonView != null)
        {
            hasPhotonView = true;
        }

        if (CurrentClipInfo == null)
        {
            CurrentClipInfo = new List<AnimatorClipInfo>();
        }

        if (customAnimator == null)
        {
            customAnimator = graphics.GetComponent<CustomAnimator>();
        }

        // Clearing on every Awake drops winds that were left in the list from an earlier life of a
        // reused object.
        allWinds.Clear();

        Transform = base.transform;
    }

    //Ennemis uniquement
    public virtual bool KillWhenOffCam()
    {
        return true;
    }

    #region Abstracts

    public abstract void Death(GameObject killer = null);

    public abstract void InitSpawning(Vector3 spawnTarget, float speed,
                                      bool spawnWithoutCollider, EnemySpawnerActivable.EnemiesModifiers enemiesModifier,
                                      HutongGames.PlayMaker.Actions.SpawnEnemies.EnemyModifiers modifiers = null, bool skipSpawningState = false, EnemiesPropertiesPreset preset = null);

    public abstract void FlipCharacter(bool force = false);

    public abstract void AddForceToRigidBody(Vector2 force);

    public abstract bool CanBounce();

    #endregion


    #region Virtuals

    public virtual bool GetIsPlayerIA()
    {
        return false;
    }

    /// <summary>
    /// With massIndependent set, the force is multiplied by the body's mass so every body gets the
    /// same acceleration; for example, force (2,0) with ratio 1 and mass 3 passes (6,0) to
    /// AddForceToRigidBody.
    /// </summary>
    public virtual void ReceiveForceFromWind(Vector2 force, bool massIndependent)
    {
        AddForceToRigidBody(massIndependent ? windForceRatio * force * RigidB2D.mass : windForceRatio * force);
    }
    #endregion

    #region IWindPushable

    /// <summary>
    /// Dead characters ignore new winds; for a living character, SetPushed(true) is called on every
    /// add, even when the wind is already in the list.
    /// </summary>
    public void AddWind(Wind wind, Transform origin = null, bool disable = false)
    {
        if (!IsDead)
        {
            allWinds.AddUniqueList(wind);
            SetPushed(true, origin, disable);
        }
    }

    /// <summary>
    /// The list is replaced by MagicUtility.RemoveNull's result before the count check, and
    /// SetPushed(false) fires only once no wind remains.
    /// </summary>
    public void RemoveWind(Wind wind)
    {
        allWinds.Remove(wind);

        allWinds = MagicUtility.RemoveNull(allWinds);

        if (allWinds.Count <= 0)
        {
            SetPushed(false, null, false);
        }
    }

    /// <summary>
    /// The count check always passes right after Clear, so SetPushed(false) runs on every call.
    /// </summary>
    public void RemoveAllWind()
    {
        allWinds.Clear();

        if (allWinds.Count <= 0)
        {
            SetPushed(false, null, false);
        }
    }

    /// <summary>
    /// Players and controlled characters are pushed only when affectPlayers is set, and every other
    /// character only when affetEnemies is set.
    /// </summary>
    public bool CanBePushedByWind(bool affectPlayers, bool affetEnemies, bool affectWindPushable)
    {
        return (affectPlayers && GetIsPlayerOrControlled() || affetEnemies && !GetIsPlayerOrControlled());
    }

    public abstract bool GetIsGrounded();

    public abstract void SetPushed(bool isPushed, Transform origin = null, bool disable = false);

    public abstract bool IsPushed();

    #endregion

    #region Animations

    /// <summary>
    /// Refreshes the cached state and clip info for layer 0 only while the animator object is
    /// active, enabled and initialized; otherwise the previous values remain, and the queries below
    /// read them.
    /// </summary>
    public void UpdateAnimatorData()
    {
        if (Animator.gameObject.activeSelf && // to fix a weird lag spike
           Animator.enabled && Animator.isInitialized)
        {
            CurrentStateInfo = Animator.GetCurrentAnimatorStateInfo(0);
            // Fills the existing list that Awake creates instead of allocating a new one on each
            // update.
            Animator.GetCurrentAnimatorClipInfo(0, CurrentClipInfo);
        }
    }


    /// <summary>
    /// When the global newAnimSystem flag is on, a cross-fade becomes an immediate play and time is
    /// ignored. At animator speed 0, a coroutine waits to play the state instead, replacing any
    /// request still pending.
    /// </summary>
    public void AnimatorCrossFade(string state, float time = 0.1f)
    {
        if (GlobalGameParam.singleton.newAnimSystem)
        {
            AnimatorPlay(state);
            return;
        }
        if (Animator.speed > 0)
        {
            Animator.CrossFade(state, time);
        }
        else
        {
            if (animatorWaitForAnim != null)
            {
                StopCoroutine(animatorWaitForAnim);
            }
            animatorWaitForAnim = StartCoroutine(MagicAnimation.PlayAnimatorStateWhenPossible(Animator, state, time, 0));
        }
    }

    /// <summary>
    /// Restarts the state on layer 0 at normalized time 0. While the component is disabled and the
    /// animator is paused, the earlier pending request is cancelled and the new one is not queued.
    /// </summary>
    public void AnimatorPlay(string state)
    {
        if (Animator.speed > 0)
        {
            Animator.Play(state, 0, 0);
        }
        else
        {
            if (animatorWaitForAnim != null)
            {
                StopCoroutine(animatorWaitForAnim);
            }

            if (this.enabled)
                animatorWaitForAnim = StartCoroutine(MagicAnimation.PlayAnimatorStateWhenPossible(Animator, state, 0f, 0));
        }
    }

    public bool IsAnimatorStateWithTagActive(string tagParam)
    {
        return CurrentStateInfo.IsTag(tagParam);
    }
    /// <summary>
    /// The integer part of normalizedTime counts completed loops; with modulo set, 2.3 becomes 0.3,
    /// the progress within the current loop.
    /// </summary>
    public float GetAnimatorStateTime(bool modulo = false)
    {
        return modulo ? CurrentStateInfo.normalizedTime % 1 : CurrentStateInfo.normalizedTime;
    }

    public bool IsAnimatorStateWithNameActive(string name)
    {
        return CurrentStateInfo.IsName(name);
    }

    #endregion

    #region Tests

    public bool GetIsPlayerOrControlled()
    {
        return GetIsPlayer() || GetIsControlled();
    }

    /// <summary>
    /// The this == null test uses Unity's overloaded comparison, so a destroyed component counts as
    /// null, and inactive or Hidden characters are treated the same way.
    /// </summary>
    public bool IsNull()
    {
        return this == null || !gameObject.activeInHierarchy || Hidden;
    }

    #endregion

    #region Animations

    public Vector3 GetBonePosition(string bone, float factor = 1f)
    {
        return GetBonePosition(GetBone(bone), factor);
    }

    /// <summary>
    /// Bone coordinates are in the graphics object's local space and are scaled by factor before
    /// being turned into a world position; for example, bone (1,2) with factor 0.5 becomes local
    /// point (0.5,1,0).
    /// </summary>
    public Vector3 GetBonePosition(CustomAnimator.CustomBoneFloat bone, float factor = 1f)
    {
        return graphics.transform.TransformPoint(new Vector3(bone.x * factor, bone.y * factor, 0));
    }

    /// <summary>
    /// Without a CustomAnimator, a newly constructed bone is returned instead of null, so
    /// GetBonePosition can still compute a point.
    /// </summary>
    public CustomAnimator.CustomBoneFloat GetBone(string bone)
    {
        if (customAnimator != null)
        {
            return customAnimator.GetBoneData(bone);
        }

        return new CustomAnimator.CustomBoneFloat();
    }

    #endregion

    #region Position&Rotations ON TRANSFORM

    /// <summary>
    /// Converting the Rigidbody2D's Vector2 position to Vector3 gives z = 0, whereas the Transform
    /// fallback keeps its real z.
    /// </summary>
    public Vector3 GetPosition()
    {
        if (RigidB2D)
            return RigidB2D.position;
        return this.Transform.position;
    }

    public Vector3 GetGraphicLocalPosition()
    {
        return graphics.transform.localPosition;
    }

    public Vector2 GetRigidPosition()
    {
        if (RigidB2D)
            return RigidB2D.position;
        return this.Transform.position;
    }

    public Vector3 GetGraphicsTransformPosition()
    {
        return graphics.transform.position;
    }

    public Vector3 GetTransformPosition()
    {
        return this.Transform.position;
    }


    public Vector3 GetLocalTransformPosition()
    {
        return this.Transform.localPosition;
    }

    public void SetTransformPosition(Vector3 newPos)
    {
        Transform.position = newPos;
    }

    /// <summary>
    /// Writing Rigidbody2D.position keeps only x and y, so the z of newPos is dropped when a body
    /// exists.
    /// </summary>
    public void SetPosition(Vector3 newPos)
    {
        if (RigidB2D)
            RigidB2D.position = newPos;
        else
            SetTransformPosition(newPos);
    }

    public void SetGraphicLocalPosition(Vector3 newPos)
    {
        if (graphics)
            graphics.transform.localPosition = newPos;
    }

    public float GetRigidBody2DRotation()
    {
        return this.RigidB2D.rotation;
    }

    public Quaternion GetRotation()
    {
        if (RigidB2D)
            return Quaternion.Euler(0, 0, RigidB2D.rotation);
        return this.Transform.rotation;
    }

    public Quaternion GetTransformRotation()
    {
        return Transform.rotation;
    }

    public float GetTransformRotationZ()
    {
        return Transform.rotation.eulerAngles.z;
    }

    public Quaternion GetGraphicLocalRotation()
    {
        return graphics.transform.localRotation;
    }

    public Quaternion GetLocalRotation()
    {
        return Transform.localRotation;
    }

    /// <summary>
    /// Only the z Euler angle is kept, since a 2D body rotates only around z; neither overload has
    /// a Transform fallback, so a Rigidbody2D is required.
    /// </summary>
    public void SetRotation(Quaternion newRot)
    {
        RigidB2D.rotation = newRot.eulerAngles.z;
    }

    public void SetRotation(float newRot)
    {
        RigidB2D.rotation = newRot;
    }

    public void SetGraphicRotation(Quaternion newRot)
    {
        if (graphics)
            graphics.transform.rotation = newRot;
    }

    public void SetGraphicLocalRotation(Quaternion newRot)
    {
        if (graphics)
            graphics.transform.localRotation = newRot;
    }

    /// <summary>
    /// Each direct child's scale is multiplied per axis by the ratio newScale/lastScale after
    /// SetSign(1), while this Transform's own scale is left unchanged. OnScaleChange receives the
    /// ratio as computed; for example, new (2,4,1) over last (1,2,1) gives (2,2,1). A zero in
    /// lastScale makes that ratio component infinite or NaN.
    /// </summary>
    public void SetLocalScale(Vector3 newScale, Vector3 lastScale)
    {
        Vector3 changeLocalScale = new Vector3(newScale.x / lastScale.x,
                                               newScale.y / lastScale.y,
                                               newScale.z / lastScale.z);
        for (int i = 0; i < Transform.childCount; i++)
        {
            Transform child = Transform.GetChild(i);
            child.localScale = new Vector3(changeLocalScale.x.SetSign(1) * child.localScale.x,
                                           changeLocalScale.y.SetSign(1) * child.localScale.y,
                                           changeLocalScale.z.SetSign(1) * child.localScale.z);
        }

        OnScaleChange(changeLocalScale);
    }

    public abstract void OnScaleChange(Vector3 change);

    public void SetLocalScaleForce(Vector3 newScale)
    {
        Transform.localScale = newScale;
    }

    /// <summary>
    /// Negating x mirrors the character, and subclasses such as the light controller read its
    /// facing back from the sign of this value.
    /// </summary>
    public void FlipScale()
    {
        Transform.localScale = new Vector3(Transform.localScale.x * -1,
                                           Transform.localScale.y,
                                           Transform.localScale.z);
    }

    public abstract float GetSpriteDirection();
    public abstract bool GetIsPlayer();
    public abstract bool GetIsControllable();
    public abstract bool GetIsControlled();
    #endregion

    public virtual float GetReceiveDamageMultiplier()
    {
        return 1f;
    }

    public void FireOnReceiveHitEvent()
    {
        if (OnReceiveHit != null)
            OnReceiveHit();
    }

    /// <summary>
    /// Use in PLAYMAKERS gamebject .. DO NOT ERASE
    /// </summary>
    public GameObject OnFXEvent(string e, bool p = true)
    {
        if (FXEvent != null)
            return FXEvent(e, p);
        return null;
    }

    /// <summary>
    /// Use in PLAYMAKERS gamebject .. DO NOT ERASE
    /// </summary>
    public GameObject OnGroundFXEvent(string e, bool p = true)
    {
        if (GroundFXEvent != null)
            return GroundFXEvent(e, p);
        return null;
    }

    /// <summary>
    /// Reads through the lazy FXEmitter property, so nothing happens when the object has no
    /// FXEmitter component.
    /// </summary>
    public void SetFXEmitterActive(bool active)
    {
        FXEmitter emitt = FXEmitter;
        if (emitt)
            emitt.enabled = active;
    }

}
