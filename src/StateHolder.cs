/*
 * Serialized tag strings plus a GetState hook that subclasses override; the base returns null.
 */
using VelveTec;
using UnityEngine;

public class StateHolder : MonoBehaviour
{
	[StateName]
	public string parentTag;

	[StateName]
	public string myTag;

	[StateName]
	public string[] additionnalTags;

	public virtual Magic.StateMachine.State GetState()
	{
		return null;
	}
}
