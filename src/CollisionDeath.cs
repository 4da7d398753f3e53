/*
 * After Init, a collision that comes once the minimum time has passed marks the object killed. The
 * next Update past that time then calls Death on the controller with the controller's own game
 * object. killed is never cleared, so Death is called on every later Update while this component
 * runs.
 */
using UnityEngine;

public class CollisionDeath : MonoBehaviour
{
	public Custom2DController controller;

	public float minimumTimeBeforeDeath;

	private bool killed;

	private float time;

	private bool init;

	public void Init(Custom2DController controller, float minimumTime = 0f)
	{
		this.controller = controller;
		this.minimumTimeBeforeDeath = minimumTime;
		this.init = true;
	}

	private void Update()
	{
		this.time += Time.deltaTime;
		if (this.init && this.killed && this.time > this.minimumTimeBeforeDeath)
		{
			this.controller.Death(this.controller.gameObject);
		}
	}

	private void OnCollisionEnter2D(Collision2D col)
	{
		if (this.init && this.time > this.minimumTimeBeforeDeath)
		{
			this.killed = true;
		}
	}

	private void OnCollisionStay2D(Collision2D col)
	{
		if (this.init && this.time > this.minimumTimeBeforeDeath)
		{
			this.killed = true;
		}
	}
}
