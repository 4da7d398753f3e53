/*
 * Abstract life store with clamped setters. Subclasses supply how damage and heals apply, and
 * ApplyDamage and ApplyHeal forward to them.
 */
using UnityEngine;
using UnityEngine.Rendering;

public abstract class HealthManagerGeneric : MonoBehaviour
{
    [Header("General")]
    public float maxLife = 100f;
    public float minLife;
    /// <summary>
    /// Starts at -1 so Start fills it; any value at or below zero at Start becomes maxLife.
    /// </summary>
    public float currentLife = -1f;

    public float CurrentLifeRatio => CurrentLife / maxLife;
    public virtual float CurrentLife {
        get { return currentLife; }
        set { currentLife = value; } 
    }

    public virtual void Start()
    {
        if (CurrentLife <= 0f)
        {
            CurrentLife = maxLife;
        }
    }

    public virtual float GetDamageMultiplier()
    {
        return 1f;
    }

    /// <summary>
    /// Overload taking a value, distinct from HealthManager's parameterless OnLifeChanged; it only
    /// writes CurrentLife.
    /// </summary>
    public virtual void OnLifeChanged(float newVal)
    {
        CurrentLife = newVal;
    }

    public abstract bool EffectiveApplyDamage(float damageValue, GameObject attacker);
    public virtual bool ApplyDamage(float damageValue, GameObject attacker)
    {
        return EffectiveApplyDamage(damageValue, attacker);
    }

    public abstract void EffectiveApplyHeal(float healValue);
    public virtual void ApplyHeal(float healValue)
    {
        EffectiveApplyHeal(healValue);
    }

    public virtual void SetFullLife()
    {
        CurrentLife = maxLife;
    }

    public virtual void SetLifeTo(float v)
    {
        // Values outside minLife..maxLife are clamped; for example, 150 with a max of 100 gives
        // 100.
        CurrentLife = Mathf.Clamp(v, minLife, maxLife);
    }
}
