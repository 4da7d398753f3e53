/*
 * Calls a stored callback with a stored parameter when this object touches a collider. Init's
 * trigger flag chooses between physical contacts and trigger overlaps. Nothing fires before Init
 * or before the minimum time has passed, and an optional layer mask filters contacts. Enter and
 * Stay share one handler, so with onlyOneTime cleared the callback runs on every physics step of
 * contact.
 */
using System;
using UnityEngine;

public class CollisionAction : MonoBehaviour
{
	public bool done { get; set; }

	public void Init(Action<object> toDo, object param, float minimumTime = 0f, bool trigger = false, LayerMask maskParam = default(LayerMask))
	{
		// A zero mask turns filtering off. Any other mask needs the other object's layer bit; for
		// example, layer 8 tests bit 256.
		this.uslayer = ((int)maskParam != 0);
		this.mask = maskParam;
		this.param = param;
		this.toDo = toDo;
		this.trigger = trigger;
		this.minimumTimeBeforeAction = minimumTime;
		this.init = true;
		// Resetting the timer and done lets a repeated Init arm the action again.
		this.time = 0f;
		this.done = false;
	}

	private void Update()
	{
		this.time += Time.deltaTime;
	}

	private void OnCollisionEnter2D(Collision2D col)
	{
		// The comparison is strict, so even with minimumTime 0 some frame time must have
		// accumulated.
		if (!this.trigger && this.init && this.time > this.minimumTimeBeforeAction && (!this.done || !this.onlyOneTime))
		{
			if (!this.uslayer || (1 << col.gameObject.layer & (int)this.mask) != 0)
			{
				// done is set even when no callback was supplied.
				this.done = true;
				if (this.toDo != null)
				{
					this.toDo(this.param);
				}
			}
		}
	}

	private void OnCollisionStay2D(Collision2D col)
	{
		this.OnCollisionEnter2D(col);
	}

	private void OnTriggerEnter2D(Collider2D col)
	{
		this.OnTriggerStay2D(col);
	}

	private void OnTriggerStay2D(Collider2D col)
	{
		if (this.trigger && this.init && this.time > this.minimumTimeBeforeAction && (!this.done || !this.onlyOneTime))
		{
			if (!this.uslayer || (1 << col.gameObject.layer & (int)this.mask) != 0)
			{
				this.done = true;
				if (this.toDo != null)
				{
					this.toDo(this.param);
				}
			}
		}
	}

	public float minimumTimeBeforeAction;

	public bool onlyOneTime = true;

	private LayerMask mask;

	private float time;

	private bool init;

	private Action<object> toDo;

	private object param;

	private bool trigger;

	private bool uslayer;
}
