/*
 * Adds each configured StateHolder's state to the given state machine as a child of the state
 * named by parentTag, or of the root when that tag is empty or "None". Null holders, and holders
 * whose parent is not found, are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using Magic.StateMachine;
using UnityEngine;

public class AdditionalStates : MonoBehaviour
{
	public StateHolder[] allNewStates;

	public void AddNewStates(StateMachine s)
	{
		for (int i = 0; i < allNewStates.Length; i++)
		{
			if (!(allNewStates[i] != null))
			{
				continue;
			}
			State state = null;
			if (allNewStates[i].parentTag == string.Empty || allNewStates[i].parentTag == "None")
			{
				state = s.rootState;
			}
			else
			{
				state = s.GetState(allNewStates[i].parentTag);
			}
			if (state != null)
			{
				if (allNewStates[i].additionnalTags != null && allNewStates[i].additionnalTags.Length > 0)
				{
					// The extra tags and myTag are passed together as the child's tag list.
					List<string> tags = allNewStates[i].additionnalTags.ToList();
					tags.Add(allNewStates[i].myTag);
					state.AddChild(allNewStates[i].GetState(), tags);
				}
				else
				{
					state.AddChild(allNewStates[i].GetState(), allNewStates[i].myTag);
				}
			}
		}
	}
}
