/*
 * Drains health every frame at lifePerSecond, pausing while any listed state is active on the
 * controller's state machine.
 */
using UnityEngine;

public class LooseLifeDuringTime : MonoBehaviour
{
	public CustomBehavior controller;
	public HealthManagerGeneric healthManager;
	public float lifePerSecond;
	public string[] exceptionStates;

	private void Start()
	{
		if (healthManager == null)
		{
			healthManager = GetComponent<HealthManagerGeneric>();
		}
		if (controller == null)
		{
			controller = GetComponent<CustomBehavior>();
		}
	}

	private void Update()
	{
		bool lostLife = true;
		if (controller)
		{
			foreach (string exceptionState in exceptionStates)
			{
				if (this.controller.stateMachine.IsStateActive(exceptionState))
					lostLife = false;
			}
		}
			
		if(lostLife)
		{
			// Per-frame damage is deltaTime times the rate, e.g. 0.02 × 5 = 0.1, so about 5 per
			// second.
			healthManager.ApplyDamage(Time.deltaTime * lifePerSecond, gameObject);
		}
	}
}
