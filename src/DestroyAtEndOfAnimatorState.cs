/*
 * Watches one Animator layer and, once one of the listed states has started and then either ended
 * or reached 99% of its normalized time, returns toDestroy to the pool after delay seconds.
 */
using UnityEngine;
using Magic.Helpers;
public class DestroyAtEndOfAnimatorState : MonoBehaviour
{
	public string animState = string.Empty;
	/// <summary>
	/// Checked every frame after animState; Update iterates it directly.
	/// </summary>
	public string[] additionnalAnimState;
	public float delay;
	public int layerIndex;
	public Animator animatorToLookAt;
	public GameObject toDestroy;
	bool animStarted;
	string animThatStarted;
	bool destroyed;

	/// <summary>
	/// Defaults to this object's Animator and GameObject and resets the flags, so a pooled instance
	/// starts watching again.
	/// </summary>
	private void OnEnable()
	{
		if (animatorToLookAt == null)
			animatorToLookAt = GetComponent<Animator>();

		if (toDestroy == null)
			toDestroy = gameObject;

		destroyed = false;
		animStarted = false;
		animThatStarted = string.Empty;
	}

	void Update()
	{
		if (animatorToLookAt)
		{
			CheckShouldDestroy(animState);
			foreach(var anim in additionnalAnimState)
				CheckShouldDestroy(anim);
		}
	}

	void CheckShouldDestroy(string animStateParam)
	{
		if (!animStarted)
		{
			// The first listed state seen as current is latched; the other names are ignored after
			// that.
			animStarted = animatorToLookAt.GetCurrentAnimatorStateInfo(layerIndex).IsName(animStateParam);
			if (animStarted)
				animThatStarted = animStateParam;
		}

		if (!destroyed && animStarted && animThatStarted == animStateParam)
		{
			// normalizedTime counts loops, so a looping state triggers near the end of its first
			// loop.
			if (!animatorToLookAt.GetCurrentAnimatorStateInfo(layerIndex).IsName(animStateParam) || animatorToLookAt.GetCurrentAnimatorStateInfo(layerIndex).normalizedTime >= 0.99f)
			{
				destroyed = true;
				// Unparented first so the released object no longer moves with its old parent.
				toDestroy.transform.parent = null;
				MagicUtility.RunAfter(this, () =>
				{
					PrefabPool.Release(toDestroy);
				}, delay);
			}
		}
	}
}
