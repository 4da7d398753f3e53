/*
 * Tracks health for a breakable object and drives its hit, refused-hit and destruction feedback:
 * animations, fx, MasterAudio events and collectible drops. Hit subtracts damage unless the object
 * is invincible, already at zero, or barred by canBeDestroyBy. Reaching zero calls DoDestroy,
 * which also sends an RPC to other Photon clients when the view is owned locally. WaitAndDestroy
 * plays the destroyed clips, raises DestroyedEvent and turns off colliders and DestroyOnCollision
 * components. It then returns the object to PrefabPool when reallyDestroy is set. OnEnable
 * restores colliders and calls Reset, which refills health and raises ResetEvent.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using Magic.Helpers;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Destructible : Savable, IFxReferences
{
    [Serializable]
    public class DestructibleToPlay
    {
        public AnimationClip destroyed;
        public AnimationClip destroyedIdle;
        public AnimationClip hit;
        public AnimationClip idle;
        public AnimationClip hitNoDamage;
    }

    public enum DestructibleByType { All, OnlySandMonk, Nobody } 

    public bool destroyRoot = false;
    [Header("Behavior")]
    public bool reallyDestroy = true;
    public float maxHealth = 1;
    /// <summary>
    /// Only values above zero start the AutoDestroyAfter timer in Reset; -1 leaves it off.
    /// </summary>
    public float autoDestroyAfter = -1;
    public bool isIdleAnimation = true;

    [Header("Anims")]
    public Animation animationComp;
    public DestructibleToPlay toPlay;

    [Header("Fxs")]
    [FxName]
    public string toSpawnOnDestruct;
    [FxName]
    public string toSpawnOnHit;
    [FxName]
    public string toSpawnWhenCantHit;

    [Header("Collectible")]
    public bool enableCollectible;
    public bool lifeOnly;
    public int collectibleMultiplier = 1;

    [Space]
    [Header("Sounds")]
    public string soundOnDestruct;
    public string soundOnHit;
    public string soundWhenCantHit;
    public float cooldownFx = 0.5f;

    public DestructibleByType canBeDestroyBy;

    public event Action DestroyedEvent;
    public event Action ResetEvent;

    /// <summary>
    /// Seconds left before hit fx and sound may play again; counted down by WaitCooldown.
    /// </summary>
    float currentCD;
    Coroutine cooldownRun;
    DamageTrigger damageTrigger;
    Collider2D[] allCols;
    DestroyOnCollision[] allDestroy;
    PhotonView myView;
    /// <summary>
    /// When set, OnEnable turns colliders on only for the first enable, so later enables keep them
    /// as they were.
    /// </summary>
    public bool definitiveDestroy;

    /// <summary>
    /// One cached 0.1 s wait, reused by every online destruction.
    /// </summary>
    WaitForSeconds waitOnline = new WaitForSeconds(0.1f);

    public float currentHealth { get; private set; }
    /// <summary>
    /// Health is not clamped, so any value at or below zero counts as destroyed.
    /// </summary>
    public bool wasDestroyed { get { return currentHealth <= 0; } }

    public bool invincible { get; set; }

    bool isOnce = false;

    /// <summary>
    /// Builds a new list on each read; the setter discards its value.
    /// </summary>
    public List<string> FxReferences { get { return new List<string>() { toSpawnOnDestruct, toSpawnWhenCantHit, toSpawnOnHit }; } set { } }

    public void Start()
    {
        damageTrigger = GetComponentInChildren<DamageTrigger>();
        myView = GetComponent<PhotonView>();
    }

    public void OnEnable()
    {
        if (definitiveDestroy)
        {
            if (!isOnce)
            {
                SetCollidersActive(true);
            }

            isOnce = true;
        }
        else
        {
            SetCollidersActive(true);
        }

        Reset();
    }

    /// <summary>
    /// Applies the destroyed state directly, with no events, fx or sounds. With reallyDestroy the
    /// object goes back to the pool. Otherwise it stays with colliders off, zero health and the
    /// destroyedIdle clip.
    /// </summary>
    public override void Load()
    {
        if (reallyDestroy)
        {
            PrefabPool.Release(destroyRoot ? gameObject.transform.root.gameObject : gameObject);
            return;
        }

        SetCollidersActive(false);
        currentHealth = 0;
        if (animationComp)
        {
            animationComp.Play(toPlay.destroyedIdle.name);
        }
    }

    /// <summary>
    /// Receiving side of DoDestroy. Health is zeroed at once so further Hit calls return early, and
    /// destruction runs after a 0.1 s wait. The sequence is skipped when the object is inactive,
    /// since a coroutine cannot start there.
    /// </summary>
    [PunRPC]
    public void DoDestroyRPC()
    {
        currentHealth = 0;
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(WaitAndDestroy(true));
        }
    }

    /// <summary>
    /// Callers zero health first. Only the owner of the PhotonView relays to others, and the local
    /// sequence runs without the online wait.
    /// </summary>
    public void DoDestroy()
    {
        if (PlayerNetSpawner.isOnline && myView && myView.isMine)
        {
            myView.RPC("DoDestroyRPC", PhotonTargets.Others);
        }

        StartCoroutine(WaitAndDestroy(false));
    }

    public void Hit(float damage = 1, Custom2DController controller = null)
    {
        if (currentHealth <= 0 || invincible)
            return;

        // A refused hit happens with Nobody, or with OnlySandMonk when no controller is given or
        // it is not the SandMonk type. It plays the cannot-hit feedback, pushes the controller
        // away and leaves health unchanged.
        if (canBeDestroyBy == DestructibleByType.Nobody || (canBeDestroyBy == DestructibleByType.OnlySandMonk && (controller == null || !controller.IsPlayerPrefabType(PlayerPrefabType.SandMonk))))
        {
            FxSpawner.SpawnFx(toSpawnWhenCantHit, transform.position, new Quaternion());

            if (soundWhenCantHit != string.Empty)
            {
                MasterAudio.FireCustomEvent(soundWhenCantHit, gameObject, "Destructible Cannot hit");
            }

            if (animationComp && toPlay.hitNoDamage != null)
            {
                animationComp.Play(toPlay.hitNoDamage.name);
            }
            else if (animationComp && toPlay.hitNoDamage == null)
            {
                MagicDebug.DebugLogWarning("Destructible : HitNoDamage animation is not set");
            }

            if (controller != null)
            {
                // The push points from this object toward the controller, scaled by
                // forceOnHitDefendingEnemy. Players also play BreakAttack and drop their last
                // attack fx.
                controller.AddForceToRigidBodyImpulse((controller.GetPosition() - transform.position).normalized * GlobalGameParam.singleton.forceOnHitDefendingEnemy);

                if (controller.GetIsPlayer())
                {
                    controller.AnimatorPlay("BreakAttack");
                    controller.FightP.ClearLastAttackFXs();
                }
            }

            return;
        }

        // With 1 health and a hit of 3, health becomes -2 and destruction starts.
        currentHealth -= damage;

        if (currentHealth <= 0)
        {
            DoDestroy();
        }
        else
        {
            // Hits within cooldownFx seconds of the last fx skip fx and sound but still play the
            // hit clip.
            if (currentCD <= 0)
            {
                FxSpawner.SpawnFx(toSpawnOnHit, transform.position, new Quaternion());

                if (soundOnHit != string.Empty)
                {
                    MasterAudio.FireCustomEvent(soundOnHit, gameObject, "Destructible Hit");
                }

                currentCD = cooldownFx;

                // Stops any running countdown so only one coroutine changes currentCD.
                if (cooldownRun != null)
                {
                    StopCoroutine(cooldownRun);
                }

                cooldownRun = StartCoroutine(WaitCooldown());
            }

            if (animationComp)
            {
                animationComp.Play(toPlay.hit.name);
                // The idle clip is queued to follow the hit clip.
                animationComp.PlayQueued(toPlay.idle.name);
            }
        }
    }

    IEnumerator WaitCooldown()
    {
        while(currentCD > 0)
        {
            currentCD -= Time.deltaTime;
            yield return null;
        }

        cooldownRun = null;
    }

    /// <summary>
    /// Refills health, clears the fx cooldown and replays idle. It restarts the auto-destroy timer
    /// and raises ResetEvent. Colliders are not touched here; OnEnable enables them before calling
    /// this.
    /// </summary>
    public void Reset()
    {
        currentCD = 0;
        currentHealth = maxHealth;

        if (animationComp)
        {
            animationComp.enabled = true;
            animationComp.Play(toPlay.idle.name);
        }

        if(autoDestroyAfter > 0)
            StartCoroutine(AutoDestroyAfter());

        if(ResetEvent != null)
            ResetEvent();
    }

    IEnumerator WaitAndDestroy(bool online = false)
    {
        if(online)
            yield return waitOnline;

        if (animationComp != null)
        {
            animationComp.Play(toPlay.destroyed.name, PlayMode.StopAll);
            animationComp.PlayQueued(toPlay.destroyedIdle.name);
            // Waits one frame after starting the destroyed clip before listeners hear
            // DestroyedEvent.
            yield return null;
           
        }

        if (DestroyedEvent != null)
            DestroyedEvent();

        SetCollidersActive(false);

        if (!isIdleAnimation && animationComp)
        {
            animationComp.enabled = false;
        }

        if (!string.IsNullOrEmpty(toSpawnOnDestruct))
        {
            var newInstance = FxSpawner.SpawnFx(toSpawnOnDestruct, this.transform.position, new Quaternion());

            // The spawned fx's DamageTrigger takes over this object's target type, owner, team and
            // root-hit setting.
            if (newInstance && damageTrigger)
            {
                var newInstanceTrigger = newInstance.GetComponent<DamageTrigger>();
                if (newInstanceTrigger)
                {
                    newInstanceTrigger.targetType = damageTrigger.targetType;
                    newInstanceTrigger.Owner = damageTrigger.Owner;
                    newInstanceTrigger.lastTeam = damageTrigger.lastTeam;
                    newInstanceTrigger.ShouldNotHitRootObjects = damageTrigger.ShouldNotHitRootObjects;
                }
            }
        }
        if (enableCollectible)
        {
            // Each of collectibleMultiplier rolls drops with probability CollectibleRatio. A drop
            // is a life collectible if lifeOnly; otherwise it is life with probability
            // lifeManaCollectibleRatio, else mana. With multiplier 3 and ratio 0.5, about 1.5
            // drops are expected.
            for (int i = 0; i < collectibleMultiplier; i++)
            {
                if (UnityEngine.Random.value <= GlobalGameParam.singleton.CollectibleRatio)
                {
                    SpawnFx(lifeOnly ? GlobalGameParam.singleton.lifeCollectible : (UnityEngine.Random.value < GlobalGameParam.singleton.lifeManaCollectibleRatio ? GlobalGameParam.singleton.lifeCollectible : GlobalGameParam.singleton.manaCollectible));
                }
            }

        }

        if (soundOnDestruct != string.Empty)
        {
            MasterAudio.FireCustomEvent(soundOnDestruct, this.gameObject, "Destructible Destruct");
        }

        // Reset does not clear invincible, so it is cleared here before the object can be reused.
        invincible = false;

        yield return null;
        yield return null;

        if (reallyDestroy)
        {
            PrefabPool.Release(destroyRoot ? gameObject.transform.root.gameObject : gameObject);
        }
    }

    /// <summary>
    /// Counts frame time up to autoDestroyAfter, then zeroes health and destroys. It stops early if
    /// the object is already destroyed, this component is disabled, or the object is inactive.
    /// </summary>
    IEnumerator AutoDestroyAfter()
    {
        float time = 0;
        while (time < autoDestroyAfter)
        {
            if (wasDestroyed || !enabled || !gameObject.activeInHierarchy)
                yield break;

            time += Time.deltaTime;
            yield return null;
        }

        currentHealth = 0;
        DoDestroy();
    }

    /// <summary>
    /// Runs before OnEnable, which needs these arrays. It collects components from GameObjects
    /// active at this moment.
    /// </summary>
    void Awake()
    {
        allCols = GetComponentsInChildren<Collider2D>();
        allDestroy = GetComponentsInChildren<DestroyOnCollision>();
    }

    void SetCollidersActive(bool active)
    {
        for (int i = 0; i < allCols.Length; i++)
        {
            // Colliders on the Art layer are never switched.
            if (allCols[i].gameObject.layer != LayerMask.NameToLayer("Art"))
                allCols[i].enabled = active;
        }

        for (int i = 0; i < allDestroy.Length; i++)
        {
            allDestroy[i].enabled = active;
        }
    }
    
    /// <summary>
    /// Skips empty names; used for collectible drops.
    /// </summary>
    void SpawnFx(string fxName)
    {
        if (fxName != string.Empty)
            FxSpawner.SpawnFx(fxName, this.transform.position, new Quaternion());
    }
}
