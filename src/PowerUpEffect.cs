/*
 * Abstract base for power-up effects; each subclass implements ApplyPowerUpEffect.
 */
using UnityEngine;

public abstract class PowerUpEffect : MonoBehaviour
{
	public abstract void ApplyPowerUpEffect();
}
