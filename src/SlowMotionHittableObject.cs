/*
 * Tracks players inside a trigger zone and, when one of them is attacking, puts that player into
 * the "SlowMoHit" state while this object's rigidbody gets heavy drag and a direction arrow is
 * shown. Trigger enter and exit add and remove PlayersToSlow entries. Update drops entries whose
 * player became invalid, times the running slow motion against maxTime, and starts it for the
 * first attacking player when none is running. HitDirection ends the slow motion, pushes the body
 * and narrows damage to enemies until the next OnEnable. Removal goes through Remove and
 * StopSlowMo, which restore drag and the player's state.
 */
using Magic.Helpers;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SlowMotionHittableObject : MonoBehaviour
{
    /// <summary>
    /// Per-player record. duration adds up seconds spent in slow motion, inState marks the entry
    /// currently driven into SlowMoHit, and wasInFlyMode keeps whether FlyMode was active when it
    /// started, so StopSlowMo can return to it.
    /// </summary>
    public class PlayersToSlow
    {
        public PlayerControllerCustom player;
        public float duration;
        public bool inState;
        public bool wasInFlyMode;
    }

    [Header("Links")]
    public Transform arrow;
    public Rigidbody2D rigid;
    public DamageTrigger damage;
    public DestroyOnCollision destroyOnCol;

    [Header("Collision")]
    public LayerMask mask;


    [Header("Values")]
    public float maxTime = 2.5f;
    public float dragToApply = 100;
    public float forceOnHit = 300;

    /// <summary>
    /// Players currently inside the trigger, with at most one entry per controller because
    /// OnTriggerEnter2D checks Contains first.
    /// </summary>
    private List<PlayersToSlow> allPlayers = new List<PlayersToSlow>();
    private float normalDrag;
    private bool startedSlowMo;
    /// <summary>
    /// Cleared by HitDirection, so an object already struck cannot slow anyone again until it is
    /// re-enabled.
    /// </summary>
    private bool canGoSlowMo;
    // Use this for initialization
    public void OnEnable()
    {
        rigid.transform.localPosition = Vector3.zero;
        if (rigid)
        {
            // Drag is captured here so StopSlowMo and OnDisable can restore it after dragToApply
            // was set.
            normalDrag = rigid.drag;
        }
        StopSlowMo();
        allPlayers.Clear();
        arrow.gameObject.SetActive(false);
        startedSlowMo = false;
        canGoSlowMo = true;

        if(damage)
        {
            // Before being hit, the object damages every target, players included; HitDirection
            // narrows this to enemies.
            damage.targetType = DamageTrigger.TargetType.All;
        }

        if(destroyOnCol)
        {
            // Sets the Player layer bit so the object is destroyed on touching a player, until
            // HitDirection clears the bit again.
            destroyOnCol.collisionLayer |= 1 << LayerMask.NameToLayer("Player");
        }
    }

    public void OnDisable()
    {
        rigid.transform.localPosition = Vector3.zero;
        // Remove deletes the entry from the list, so the index is stepped back to read the element
        // that shifted into slot i. Starting from 0 it goes to -1, then back to 0 after the
        // increment.
        for (int i = 0; i < allPlayers.Count; i++)
        {
            Remove(allPlayers[i]);
            i--;
        }
        rigid.drag = normalDrag;
        arrow.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        for (int i = 0; i < allPlayers.Count; i++)
        {
            // Only presence, activity, life and ejection are checked here, so a player who is
            // already in SlowMoHit or is not attacking stays tracked.
            if(!CheckPlayerState(allPlayers[i].player, false, false))
            {
                Remove(allPlayers[i]);
                i--;
            }
        }

        PlayersToSlow playerToSlo = AtLeastOneInSloMo();
        if (playerToSlo != null)
        {
            // Time counts only while the entry is in slow motion. With maxTime 2.5 at 60 frames
            // per second, the player is released after about 150 frames.
            playerToSlo.duration += Time.deltaTime;
            if(playerToSlo.duration > maxTime)
            {
                // Removal also ends the slow motion, and the player is tracked again only through
                // a new OnTriggerEnter2D.
                Remove(playerToSlo.player);
            }
        }
        else if(canGoSlowMo)
        {
            for (int i = 0; i < allPlayers.Count; i++)
            {
                // Starting requires an Attack-tagged animator state and no active SlowMoHit; only
                // the first match in list order is slowed.
                if(CheckPlayerState(allPlayers[i].player,true,true))
                {
                    StartSlowMo(allPlayers[i]);
                    break;
                }
            }
        }

        // Restores drag and hides the arrow if slow motion was flagged as started but no tracked
        // entry is in state any more.
        if (startedSlowMo && AtLeastOneInSloMo() == null)
        {
            StopSlowMo();
        }
    }
    public void OnTriggerEnter2D(Collider2D collision)
    {
        PlayerControllerCustom playerController = IsPlayer(collision);
        if (playerController && !Contains(playerController))
        {
            PlayersToSlow newPlayerToSlo = new PlayersToSlow();
            newPlayerToSlo.player = playerController;
            allPlayers.Add(newPlayerToSlo);
        }
    }

    public void OnTriggerExit2D(Collider2D collision)
    {
        PlayerControllerCustom playerController = IsPlayer(collision);
        if (playerController && Contains(playerController))
        {
            Remove(playerController);
        }
    }

    public void HitDirection(Vector2 dir)
    {
        // Called with no player, StopSlowMo only restores drag and hides the arrow; no player
        // state is changed here.
        StopSlowMo();
        canGoSlowMo = false;
        rigid.AddForce(dir* forceOnHit, ForceMode2D.Impulse);

        if (damage)
        {
            damage.targetType = DamageTrigger.TargetType.Enemies;
        }

        if (destroyOnCol)
        {
            // Clears the Player layer bit set in OnEnable, so the struck object is no longer
            // destroyed by players.
            destroyOnCol.collisionLayer &= ~(1 << LayerMask.NameToLayer("Player"));
        }
    }

    public bool CheckPlayerState(PlayerControllerCustom player, bool notInSlowMo, bool checkAttackState)
    {
        // notInSlowMo rejects players already in SlowMoHit, and checkAttackState requires an
        // Attack-tagged animator state. Null, inactive, dead and ejected players fail in every
        // mode.
        if (player == null || !player.gameObject.activeInHierarchy || player.IsDead
            || (notInSlowMo && player.stateMachine.IsStateActive("SlowMoHit"))
            || player.Ejected || (checkAttackState && !player.IsAnimatorStateWithTagActive("Attack")) )
        {
            return false;
        }
        return true;
    }

    private void StartSlowMo(PlayersToSlow toStart)
    {
        if(toStart != null)
        {
            toStart.inState = true;
            toStart.player.FightP.ClearLastAttackFXs();
            // Read before the transition to SlowMoHit, so the state at the moment slow motion
            // began is kept.
            toStart.wasInFlyMode = toStart.player.stateMachine.IsStateActive("FlyMode");
            toStart.player.stateMachine.TransitionTo("SlowMoHit", this);

        }

        if (rigid)
        {
            rigid.drag = dragToApply;
        }
        // The arrow angle comes from a vector with GetSpriteDirection() as its horizontal part and
        // 1 as its vertical part, minus 90 on the Z rotation.
        arrow.transform.rotation = Quaternion.Euler(0, 0, MagicGeometry.AngleFromVector2(new Vector2(toStart.player.GetSpriteDirection(), 1), true) - 90);
        arrow.gameObject.SetActive(true);
        startedSlowMo = true;
    }

    public void StopSlowMo(PlayerControllerCustom toStop = null, bool noPlayerStateChange = false)
    {
        if (toStop != null)
        {
            // A player no longer in the list is ignored, so Remove must call this before deleting
            // the entry.
            if(!Contains(toStop))
            {
                return;
            }
        }

        if(toStop && !noPlayerStateChange)
        {
            // With the AlwaysFlyMode rule active, a player who was flying goes back to FlyMode;
            // every other player gets ResetBehavior instead.
            if(GetPlayersToSlow(toStop).wasInFlyMode && SpecialRules.singleton.IsRuleActive(SpecialRules.RuleType.AlwaysFlyMode))
            {
                if(!toStop.stateMachine.IsStateActive("FlyMode"))
                {
                    toStop.stateMachine.TransitionTo("FlyMode");
                }
            }
            else
            {
                toStop.ResetBehavior(false, true);
            }
        }
        if(rigid)
        {
            rigid.drag = normalDrag;
        }
        arrow.gameObject.SetActive(false);
        startedSlowMo = false;
    }

    public PlayersToSlow GetPlayersToSlow(PlayerControllerCustom player)
    {
        for (int i = 0; i < allPlayers.Count; i++)
        {
            if (allPlayers[i].player == player)
            {
                return allPlayers[i];
            }
        }
        return null;
    }

    private bool Contains(PlayerControllerCustom player)
    {
        for (int i = 0; i < allPlayers.Count; i++)
        {
            if (allPlayers[i].player == player)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Removal by controller. The entry's slow motion is stopped while the entry is still listed,
    /// so StopSlowMo's Contains check passes; then the entry is deleted. Exceptions are logged, not
    /// thrown.
    /// </summary>
    public void Remove(PlayerControllerCustom player, bool noPlayerStateChange = false)
    {
        try
        {
            for (int i = 0; i < allPlayers.Count; i++)
            {
                if (allPlayers[i].player == player)
                {
                    PlayersToSlow toRemove = allPlayers[i];
                    if (toRemove.inState)
                    {
                        StopSlowMo(player, noPlayerStateChange);
                    }

                    if (toRemove != null && allPlayers.Count > 0)
                    {
                        allPlayers.Remove(toRemove);
                    }
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            MagicDebug.DebugLogError("Strange SlowMotionHittableObject :" + ex.Message);
        }
    }

    /// <summary>
    /// Same as the public Remove, but matches the entry by reference; the loops in Update and
    /// OnDisable use it.
    /// </summary>
    private void Remove(PlayersToSlow player, bool noPlayerStateChange = false)
    {
        try
        {
            for (int i = 0; i < allPlayers.Count; i++)
            {
                if (allPlayers[i] == player)
                {
                    PlayersToSlow toRemove = allPlayers[i];
                    if (toRemove.inState)
                    {
                        StopSlowMo(toRemove.player, noPlayerStateChange);
                    }

                    if (toRemove != null && allPlayers.Count > 0)
                    {
                        allPlayers.Remove(toRemove);
                    }
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            MagicDebug.DebugLogError("Strange SlowMotionHittableObject :" + ex.Message);
        }
    }

    /// <summary>
    /// Returns the first entry in slow motion, or null. Update only calls StartSlowMo when this is
    /// null.
    /// </summary>
    private PlayersToSlow AtLeastOneInSloMo()
    {
        for (int i = 0; i < allPlayers.Count; i++)
        {
            if (allPlayers[i].inState)
            {
                return allPlayers[i];
            }
        }
        return null;
    }

    private PlayerControllerCustom IsPlayer(Collider2D collision)
    {
        // Tests the collider's layer against mask. On layer 8 the bit is 1 << 8 = 256, and that
        // bit must be set in mask.value.
        if ((mask.value & (1 << collision.gameObject.layer)) != 0)
        {
            // Looks on the collider's own object and its ancestors.
            PlayerControllerCustom controller = collision.GetComponentInParent<PlayerControllerCustom>();
            if (controller)
            {
                return controller;
            }
        }
        return null;
    }
}
