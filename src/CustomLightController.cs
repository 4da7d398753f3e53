/*
 * Pooled character that reports itself as never a player, never grounded and never pushed, and
 * that turns around either by playing a Uturn animation or by flipping its scale. OnInstantiate
 * runs ResetAll, which re-runs the base Awake, restarts the state machine, restores health and the
 * ability to deal damage, and announces the spawn; OnRelease announces the unspawn.
 */
using Magic.Helpers;
using UnityEngine;

public class CustomLightController : CustomBehavior, PrefabPool.IPooled
{
    public string animatorStateToPlayOnHit = string.Empty;

    public PixelShaderPresets pixelShaderPresetsComponent;

    /// <summary>
    /// Time at which a Uturn animation started, or 0 when none is pending; MeshDirectionChoose only
    /// considers turning while it is 0 or less, and FlipCharacter clears it.
    /// </summary>
    float PerformUturn;

    public override void AddForceToRigidBody(Vector2 force)
    {
        RigidB2D.AddForce(force);
    }

    public override bool CanBounce()
    {
        return false;
    }

    #region Death
    /// <summary>
    /// The IsDead guard makes repeat calls do nothing, so the Dead transition happens once per
    /// life; ResetAll clears the flag on the next spawn.
    /// </summary>
    public override void Death(GameObject killer)
    {
        if (IsDead)
            return;

        IsDead = true;
        if (stateMachine)
        {
            stateMachine.TransitionTo("Dead", null, false);
        }
    }
    #endregion

    public override bool GetIsControlled()
    {
        return false;
    }

    public override bool GetIsGrounded()
    {
        return false;
    }

    public override bool GetIsPlayer()
    {
        return false;
    }

    public override void InitSpawning(Vector3 spawnTarget, float speed, bool spawnWithoutCollider, EnemySpawnerActivable.EnemiesModifiers enemiesModifier, HutongGames.PlayMaker.Actions.SpawnEnemies.EnemyModifiers modifiers = null, bool skipSpawningState = false, EnemiesPropertiesPreset preset = null)
    {

    }

    public override bool IsPushed()
    {
        return false;
    }

    public override void SetPushed(bool isPushed, Transform origin = null, bool disable = false)
    {

    }

    public override void OnScaleChange(Vector3 change)
    {

    }

    public override bool GetIsControllable()
    {
        return false;
    }

    public void OnInstantiate()
    {
        // ResetAll sends EnemySpawned, once per pooled spawn.
        ResetAll();
    }

    public void OnRelease()
    {
        EventManager.SendMessage(this.gameObject, CustomMessage.EnemyUnspawned);
    }

    /// <summary>
    /// Awake runs after IsDead is cleared and before the animator, health and fight references are
    /// used, because Awake fills those references when unset. The spawn message is sent last, once
    /// everything has been restored.
    /// </summary>
    public virtual void ResetAll()
    {
        if (pixelShaderPresetsComponent == null)
            pixelShaderPresetsComponent = GetComponentInChildren<PixelShaderPresets>();

        if (pixelShaderPresetsComponent)
            pixelShaderPresetsComponent.ResetToDefault();

        IsDead = false;

        PerformUturn = 0;

        Awake();

        if (stateMachine)
        {
            stateMachine.ResetStateMachine();
            stateMachine.StartStateMachine();
        }

        if (Animator)
        {
            Animator.enabled = true;
        }

        if (HealthManager)
        {
            HealthManager.SetFullLife();
        }

        if (Fight)
        {
            Fight.CanApplyDamage = true;
        }

        EventManager.SendMessage(this.gameObject, CustomMessage.EnemySpawned);
    }

    #region Spriteflip
    public override void FlipCharacter(bool force = false)
    {
        Transform.localScale = new Vector3(Transform.localScale.x * -1,
                                           Transform.localScale.y,
                                           Transform.localScale.z);
        PerformUturn = 0;
    }

    public override float GetSpriteDirection()
    {
        return Mathf.Sign(Transform.localScale.x);
    }

    /// <summary>
    /// Compares the current facing with the side the target lies on; for example, facing 1 with
    /// target x 3 and position x 5 gives sign -1, so a turn starts. With an Animator, only Uturn is
    /// played and PerformUturn blocks further turns until FlipCharacter resets it; without one, the
    /// flip is immediate. Mathf.Sign returns 1 for 0, so a target at the same x counts as lying to
    /// the right.
    /// </summary>
    public void MeshDirectionChoose(Vector2 target)
    {
        if (PerformUturn <= 0)
        {
            if (GetSpriteDirection() != Mathf.Sign(target.x - GetPosition().x))
            {
                if (Animator)
                {
                    Animator.Play("Uturn");
                    PerformUturn = Time.time;
                }
                else
                {
                    FlipCharacter();
                }
            }
        }

    }
    #endregion
}
