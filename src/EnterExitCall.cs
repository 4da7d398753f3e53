/*
 * Calls parameterless public methods, named by string, by reflection on one animation event
 * component of the Animator's GameObject at set points in an animator state's life: on entry,
 * during transitions and on exit. CheckInstance runs first in each callback, fetching the
 * component chosen by type and sizing the per-call done flags once. OnStateEnter clears those
 * flags, so each once-only transition call fires at most once per visit of the state, and then
 * runs the enter calls. OnStateUpdate fires the once-only transition calls and, on every frame of
 * a transition, the during calls; OnStateExit runs the exit calls. Names with no matching public
 * method are skipped.
 */
using System.Reflection;
using UnityEngine;

public class EnterExitCall : StateMachineBehaviour
{

	/// <summary>
	/// Selects which of the three handler fields is looked up and invoked; CheckInstance fills only
	/// the field matching it, and the default case invokes nothing.
	/// </summary>
	public AnimationEventHandlerType type;

	public string[] OnEnterCalls;
	/// <summary>
	/// Fired once per visit while the layer is in transition and the state's normalized time is
	/// below 0.5; its length sizes OnTransitionCallsInDone.
	/// </summary>
	public string[] OnTransitionInCalls;
	/// <summary>
	/// Fired once per visit while the layer is in transition and the state's normalized time is
	/// past 0.5; its length sizes OnTransitionCallsDone.
	/// </summary>
	public string[] OnTransitionCalls;
	public string[] OnExitCalls;

	/// <summary>
	/// Fired on every update frame in which the layer is in transition, with no once-only flag.
	/// </summary>
	public string[] DuringTransitionCalls;

	AnimationEventCatcher animEC;
	AnimationEventsHandler animEH;
	AnimationEventsHandlerLight animEHL;

	/// <summary>
	/// Index-aligned with OnTransitionCalls: an entry becomes true once that call has fired during
	/// the current visit. The array is allocated in CheckInstance and cleared in OnStateEnter.
	/// </summary>
	bool[] OnTransitionCallsDone;
	bool[] OnTransitionCallsInDone;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		CheckInstance(animator);
		// The implicit bool of a Unity object is false when it is unassigned or destroyed, so
		// nothing runs until a handler has been found.
		if ((animEH || animEC || animEHL))
		{
			// Clearing the flags here re-arms the once-only transition calls for this new visit;
			// without it they would fire only on the first visit.
			if (OnTransitionCallsDone != null)
			{
				for (int i = 0; i < OnTransitionCallsDone.Length; i++)
				{
					OnTransitionCallsDone[i] = false;
				}
			}
			if (OnTransitionCallsInDone != null)
			{
				for (int i = 0; i < OnTransitionCallsInDone.Length; i++)
				{
					OnTransitionCallsInDone[i] = false;
				}
			}
			MethodInfo info;
			foreach (var item in OnEnterCalls)
			{
				switch (type)
				{
					case AnimationEventHandlerType.AnimationEventsHandler:
						// GetMethod finds a public method by name, and Invoke with null arguments
						// suits only parameterless methods.
						info = animEH.GetType().GetMethod(item);
						if (info != null)
						{
							info.Invoke(animEH, null);
						}
						break;
					case AnimationEventHandlerType.AnimationEventsCatcher:
						info = animEC.GetType().GetMethod(item);
						if (info != null)
						{
							info.Invoke(animEC, null);
						}
						break;
					case AnimationEventHandlerType.LightController:
						info = animEHL.GetType().GetMethod(item);
						if (info != null)
						{
							info.Invoke(animEHL, null);
						}
						break;
					default:
						break;
				}
			}
		}
	}

	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		CheckInstance(animator);
		if ((animEH || animEC || animEHL))
		{
			MethodInfo info;
			if (OnTransitionCallsDone != null)
			{
				for (int i = 0; i < OnTransitionCallsDone.Length; i++)
				{
					if (!OnTransitionCallsDone[i])
					{
						// Example: in transition at normalizedTime 0.8, call i fires and its flag
						// blocks repeats until the next OnStateEnter; at 0.3 it waits.
						if (animator.IsInTransition(layerIndex) && stateInfo.normalizedTime > 0.5f)
						{
							OnTransitionCallsDone[i] = true;
							switch (type)
							{
								case AnimationEventHandlerType.AnimationEventsHandler:
									info = animEH.GetType().GetMethod(OnTransitionCalls[i]);
									if (info != null)
									{
										info.Invoke(animEH, null);
									}
									break;
								case AnimationEventHandlerType.AnimationEventsCatcher:
									info = animEC.GetType().GetMethod(OnTransitionCalls[i]);
									if (info != null)
									{
										info.Invoke(animEC, null);
									}
									break;
								case AnimationEventHandlerType.LightController:
									info = animEHL.GetType().GetMethod(OnTransitionCalls[i]);
									if (info != null)
									{
										info.Invoke(animEHL, null);
									}
									break;
								default:
									break;
							}
						}
					}
				}
			}
			if (OnTransitionInCalls != null)
			{
				for (int i = 0; i < OnTransitionInCalls.Length; i++)
				{
					if (!OnTransitionCallsInDone[i])
					{
						// Example: in transition at normalizedTime 0.2, call i fires once; at 0.7
						// it is not fired.
						if (animator.IsInTransition(layerIndex) && stateInfo.normalizedTime < 0.5f)
						{
							OnTransitionCallsInDone[i] = true;
							switch (type)
							{
								case AnimationEventHandlerType.AnimationEventsHandler:
									info = animEH.GetType().GetMethod(OnTransitionInCalls[i]);
									if (info != null)
									{
										info.Invoke(animEH, null);
									}
									break;
								case AnimationEventHandlerType.AnimationEventsCatcher:
									info = animEC.GetType().GetMethod(OnTransitionInCalls[i]);
									if (info != null)
									{
										info.Invoke(animEC, null);
									}
									break;
								case AnimationEventHandlerType.LightController:
									info = animEHL.GetType().GetMethod(OnTransitionInCalls[i]);
									if (info != null)
									{
										info.Invoke(animEHL, null);
									}
									break;
								default:
									break;
							}
						}
					}
				}
			}
			// Runs the whole list on each frame of the transition, so a method listed here is
			// invoked repeatedly rather than once.
			if (DuringTransitionCalls.Length > 0)
			{
				if (animator.IsInTransition(layerIndex))
				{
					for (int j = 0; j < DuringTransitionCalls.Length; j++)
					{
						switch (type)
						{
							case AnimationEventHandlerType.AnimationEventsHandler:
								info = animEH.GetType().GetMethod(DuringTransitionCalls[j]);
								if (info != null)
								{
									info.Invoke(animEH, null);
								}
								break;
							case AnimationEventHandlerType.AnimationEventsCatcher:
								info = animEC.GetType().GetMethod(DuringTransitionCalls[j]);
								if (info != null)
								{
									info.Invoke(animEC, null);
								}
								break;
							case AnimationEventHandlerType.LightController:
								info = animEHL.GetType().GetMethod(DuringTransitionCalls[j]);
								if (info != null)
								{
									info.Invoke(animEHL, null);
								}
								break;
							default:
								break;
						}
					}
				}
			}
		}
	}

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		CheckInstance(animator);
		if ((animEH || animEC || animEHL))
		{
			MethodInfo info;
			foreach (var item in OnExitCalls)
			{
				switch (type)
				{
					case AnimationEventHandlerType.AnimationEventsHandler:
						info = animEH.GetType().GetMethod(item);
						if (info != null)
						{
							info.Invoke(animEH, null);
						}
						break;
					case AnimationEventHandlerType.AnimationEventsCatcher:
						info = animEC.GetType().GetMethod(item);
						if (info != null)
						{
							info.Invoke(animEC, null);
						}
						break;
					case AnimationEventHandlerType.LightController:
						info = animEHL.GetType().GetMethod(item);
						if (info != null)
						{
							info.Invoke(animEHL, null);
						}
						break;
					default:
						break;
				}
			}
		}
	}


	/// <summary>
	/// Looks up a handler only while all three fields are empty, so a missing component is searched
	/// for again on every callback until it is found. The done arrays are created once, sized from
	/// the list lengths at first use.
	/// </summary>
	void CheckInstance(Animator animator)
	{
		if (animEH == null && animEC == null && animEHL == null)
		{
			switch (type)
			{
				case AnimationEventHandlerType.AnimationEventsHandler:
					animEH = animator.GetComponent<AnimationEventsHandler>();
					break;
				case AnimationEventHandlerType.AnimationEventsCatcher:
					animEC = animator.GetComponent<AnimationEventCatcher>();
					break;
				case AnimationEventHandlerType.LightController:
					animEHL = animator.GetComponent<AnimationEventsHandlerLight>();
					break;
				default:
					break;
			}
		}
		if (OnTransitionCalls != null)
		{
			if (OnTransitionCallsDone == null)
			{
				OnTransitionCallsDone = new bool[OnTransitionCalls.Length];
			}
		}
		if (OnTransitionInCalls != null)
		{
			if (OnTransitionCallsInDone == null)
			{
				OnTransitionCallsInDone = new bool[OnTransitionInCalls.Length];
			}
		}
	}
}
