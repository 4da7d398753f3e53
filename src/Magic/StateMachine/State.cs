/*
 * Hierarchical state tree where each State holds its children, one active child and a list of
 * tags. Activation searches the tree depth-first, marks every state on the path to the target
 * active and links each to the next, so the later Update, FixedUpdate, LateUpdate and Exit calls
 * travel down that chain. Enter and Exit set and clear a state's tags in the shared machine's
 * ActiveTags map. AddChild either appends a child or swaps the new state into the slot of a tagged
 * state already in the subtree.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;

namespace Magic.StateMachine
{
	public class State : IFxReferences
	{
		[HideInInspector]
		[SerializeField]
		public bool isActive { get; set; }

		[HideInInspector]
		[SerializeField]
		public List<string> tags { get; set; }

		[HideInInspector]
		[SerializeField]
		private StateMachine stateMachine;

		[HideInInspector]
		[SerializeField]
		private List<State> childstates;

		[HideInInspector]
		[SerializeField]
		private State parentState;

		[HideInInspector]
		[SerializeField]
		private State activeChildState;

		/// <summary>
		/// Cached result of whether ActiveChildState is non-null, kept in step by that property's
		/// setter. The forwarding methods test this flag rather than the reference, so the active
		/// child must be changed through the property.
		/// </summary>
		private bool hasActiveChild;

		public StateMachine StateMachine
		{
			get
			{
				return stateMachine;
			}
			set
			{
				stateMachine = value;
			}
		}

		public List<State> Childstates
		{
			get
			{
				return childstates;
			}
			set
			{
				childstates = value;
			}
		}

		public State ParentState
		{
			get
			{
				return parentState;
			}
			set
			{
				parentState = value;
			}
		}

		public State ActiveChildState
		{
			get
			{
				return activeChildState;
			}
			set
			{
				activeChildState = value;
				hasActiveChild = !(value == null);
			}
		}

		public bool showChilds { get; set; }

		public float timeSinceInState { get; set; }

		/// <summary>
		/// Both reference lists are rebuilt empty on every read; subclasses override them.
		/// </summary>
		public virtual List<string> FxReferences => new List<string>();

		public virtual List<BundleReference> BundleReferences => new List<BundleReference>();

		public State()
		{
			isActive = false;
			ParentState = null;
			ActiveChildState = null;
			Childstates = new List<State>();
			tags = new List<string>();
		}

		/// <summary>
		/// The search covers this whole subtree, this state included, and keeps going after a
		/// match, so every state carrying the tag is swapped for the same new state and nothing is
		/// appended. An empty tag matches nothing, so the state is appended.
		/// </summary>
		public void AddChild(State state, string tag = "")
		{
			if (state == null)
			{
				MagicDebug.DebugLog("State is null");
				return;
			}
			state.tags.AddUniqueList(tag);
			if (ReplaceStateWithTag(tag, state, state.tags))
			{
				return;
			}
			state.StateMachine = StateMachine;
			state.ParentState = this;
			Childstates.Add(state);
		}

		public void ClearChilds()
		{
			Childstates.Clear();
		}

		/// <summary>
		/// When the add replaced a state, the new state holds that state's child list object, so
		/// this clear empties that shared list.
		/// </summary>
		public void AddChildAndClear(State state, string tag = "")
		{
			AddChild(state, tag);
			state.ClearChilds();
		}

		public void AddChildAndClear(State state, List<string> tags)
		{
			AddChild(state, tags);
			state.ClearChilds();
		}

		public void AddChild(State state, List<string> tags)
		{
			// The first state in the subtree carrying any of these tags is swapped for the new one
			// in place and nothing is appended.
			if (!ReplaceStateWithTag(tags, state))
			{
				state.tags = tags;
				state.StateMachine = StateMachine;
				state.ParentState = this;
				Childstates.Add(state);
			}
		}

		/// <summary>
		/// This state's tags are checked first, then the children in list order, returning at the
		/// first match; null newTags never match.
		/// </summary>
		public bool ReplaceStateWithTag(List<string> newTags, State newState)
		{
			if (newTags != null)
			{
				for (int i = 0; i < newTags.Count; i++)
				{
					if (tags.ContainsCustom(newTags[i]))
					{
						ReplaceState(newState, newTags);
						return true;
					}
				}
			}
			for (int j = 0; j < Childstates.Count; j++)
			{
				if (Childstates[j].ReplaceStateWithTag(newTags, newState))
				{
					return true;
				}
			}
			return false;
		}

		public bool ReplaceStateWithTag(string tag, State newState, List<string> newTags)
		{
			if (tag != string.Empty && tags.ContainsCustom(tag))
			{
				ReplaceState(newState, newTags);
				return true;
			}
			bool anyReplaced = false;
			for (int i = 0; i < Childstates.Count; i++)
			{
				if (Childstates[i].ReplaceStateWithTag(tag, newState, newTags))
				{
					anyReplaced = true;
				}
			}
			if (anyReplaced)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// newState takes this state's parent, machine and child list object, and those children
		/// are reparented to it. It is appended before this state is removed, so siblings [A, B, C]
		/// with B replaced by N become [A, C, N]. A non-null ParentState is required.
		/// </summary>
		public void ReplaceState(State newState, List<string> newTags)
		{
			newState.tags = newTags;
			newState.StateMachine = ParentState.StateMachine;
			newState.ParentState = ParentState;
			newState.Childstates = Childstates;
			for (int i = 0; i < newState.Childstates.Count; i++)
			{
				newState.Childstates[i].ParentState = newState;
			}
			ParentState.Childstates.Add(newState);
			ParentState.Childstates.Remove(this);
			if (ParentState.ActiveChildState == this)
			{
				ParentState.ActiveChildState = newState;
			}
		}

		public virtual void Init()
		{
		}

		/// <summary>
		/// A failing child Enter is logged and swallowed, so this state still raises its tags and
		/// restarts its timer.
		/// </summary>
		public virtual void Enter()
		{
			if (isActive && ActiveChildState != null)
			{
				try
				{
					ActiveChildState.Enter();
				}
				catch (Exception ex)
				{
					MagicDebug.DebugLogError("Error occured during state Enter : " + ex.Message + " | " + ex.StackTrace);
				}
			}
			foreach (string tag in tags)
			{
				stateMachine.ActiveTags[tag] = true;
			}
			timeSinceInState = 0f;
		}

		public virtual void UpdateState()
		{
			if (isActive && hasActiveChild)
			{
				ActiveChildState.UpdateState();
			}
			if (isActive)
			{
				timeSinceInState += Time.deltaTime;
			}
		}

		public virtual void OnDestroy()
		{
			if (Childstates == null)
			{
				return;
			}
			foreach (State childstate in Childstates)
			{
				childstate?.OnDestroy();
			}
		}

		public virtual void FixedUpdateState()
		{
			if (isActive && hasActiveChild)
			{
				ActiveChildState.FixedUpdateState();
			}
		}

		public virtual void LateUpdateState()
		{
			if (isActive && hasActiveChild)
			{
				ActiveChildState.LateUpdateState();
			}
		}

		public virtual void FixedUpdatePlayerIAState()
		{
			if (isActive && hasActiveChild)
			{
				ActiveChildState.FixedUpdatePlayerIAState();
			}
		}

		/// <summary>
		/// Children exit before this state lowers its tags; isActive is left unchanged here.
		/// </summary>
		public virtual void Exit()
		{
			if (isActive && hasActiveChild)
			{
				ActiveChildState.Exit();
			}
			foreach (string tag in tags)
			{
				stateMachine.ActiveTags[tag] = false;
			}
			timeSinceInState = 0f;
		}

		/// <summary>
		/// Matches the exact runtime type, so subclasses don't match. TransitionOverride vetoes: at
		/// the target it sets shouldStop, on an ancestor it prunes the branch. For root, Base,
		/// Normal, Run, activating Run sets each ActiveChildState along root→Base→Normal→Run.
		/// </summary>
		public bool ActivateStateType<StateType>(ref bool shouldStop, object param = null)
		{
			bool result = false;
			if (GetType() == typeof(StateType))
			{
				if (TransitionOverride())
				{
					GetTransitionParam(param);
					result = true;
					isActive = true;
				}
				else
				{
					shouldStop = true;
				}
			}
			else
			{
				if (!TransitionOverride())
				{
					return false;
				}
				foreach (State childstate in Childstates)
				{
					if (childstate.ActivateStateType<StateType>(ref shouldStop, param))
					{
						result = true;
						isActive = true;
						ActiveChildState = childstate;
						break;
					}
				}
			}
			return result;
		}

		public bool ActivateStateType(string tag, ref bool shouldStop, object param = null)
		{
			bool result = false;
			// Uses plain Contains where the lookups use ContainsCustom, and passes the tag so
			// overrides can judge by destination.
			if (tag != string.Empty && tags.Contains(tag))
			{
				if (TransitionOverride(tag))
				{
					GetTransitionParam(param);
					result = true;
					isActive = true;
					// The target becomes the end of the active chain; the type and reference
					// overloads keep its old active child.
					ActiveChildState = null;
				}
				else
				{
					shouldStop = true;
				}
			}
			else
			{
				if (!TransitionOverride(tag))
				{
					return false;
				}
				foreach (State childstate in Childstates)
				{
					if (childstate.ActivateStateType(tag, ref shouldStop, param))
					{
						result = true;
						isActive = true;
						ActiveChildState = childstate;
						break;
					}
				}
			}
			return result;
		}

		public bool ActivateStateType(State newState, ref bool shouldStop, object param = null)
		{
			bool result = false;
			if (newState == this)
			{
				if (TransitionOverride())
				{
					GetTransitionParam(param);
					isActive = true;
					result = true;
				}
				else
				{
					shouldStop = true;
				}
			}
			else
			{
				if (!TransitionOverride())
				{
					return false;
				}
				foreach (State childstate in Childstates)
				{
					if (childstate.ActivateStateType(newState, ref shouldStop, param))
					{
						result = true;
						isActive = true;
						ActiveChildState = childstate;
						break;
					}
				}
			}
			return result;
		}

		public virtual void ReceiveMessage(Enum enumValue, ref bool value)
		{
		}

		public virtual void ReceiveMessage(Enum enumValue, ref object value)
		{
		}

		public virtual void ReceiveMessage(Enum enumValue, object value = null)
		{
		}

		/// <summary>
		/// Follows only the ActiveChildState chain; isActive is not consulted, so on the root it is
		/// true for the root's own type.
		/// </summary>
		public bool IsStateActive<StateType>()
		{
			if (GetType() == typeof(StateType))
			{
				return true;
			}
			return ActiveChildState != null && ActiveChildState.IsStateActive<StateType>();
		}

		/// <summary>
		/// Pre-order; a failing Init is logged and the children are still initialized.
		/// </summary>
		public void InitAll()
		{
			try
			{
				Init();
			}
			catch (Exception ex)
			{
				MagicDebug.DebugLogError("Error occured during state Init : " + ex.Message + " | " + ex.StackTrace);
			}
			for (int i = 0; i < Childstates.Count; i++)
			{
				Childstates[i].InitAll();
			}
		}

		public virtual bool TransitionOverride(string tag = "")
		{
			return true;
		}

		/// <summary>
		/// The root allows every exit; any ancestor can veto.
		/// </summary>
		public virtual bool CanExitState(string nextStateTag)
		{
			return ParentState == null || ParentState.CanExitState(nextStateTag);
		}

		public virtual void GetTransitionParam(object param)
		{
			if (isActive && ActiveChildState != null)
			{
				ActiveChildState.GetTransitionParam(param);
			}
		}

		public virtual void OnValidate()
		{
			foreach (State childstate in Childstates)
			{
				childstate.OnValidate();
			}
		}

		/// <summary>
		/// Pre-order, first match wins; an empty tag returns null after visiting every state.
		/// </summary>
		public State GetState(string tag)
		{
			if (tag != string.Empty && tags.ContainsCustom(tag))
			{
				return this;
			}
			State state = null;
			for (int i = 0; i < Childstates.Count; i++)
			{
				state = Childstates[i].GetState(tag);
				if (state != null)
				{
					return state;
				}
			}
			return null;
		}

		/// <summary>
		/// Uses is, so unlike IsStateActive a subclass or interface of T matches.
		/// </summary>
		public State GetState<T>()
		{
			if (this is T)
			{
				return this;
			}
			State state = null;
			foreach (State childstate in Childstates)
			{
				state = childstate.GetState<T>();
				if (state != null)
				{
					return state;
				}
			}
			return null;
		}

		public void RemoveState()
		{
			// i-- then i++ keeps i at 0; each child's RemoveState takes it out of this list until
			// the list is empty.
			for (int i = 0; i < Childstates.Count; i--, i++)
			{
				Childstates[i].RemoveState();
			}
			// Clearing goes through the property so hasActiveChild follows.
			if (parentState.activeChildState == this)
			{
				parentState.ActiveChildState = null;
			}
			parentState.childstates.Remove(this);
			parentState = null;
			Childstates.Clear();
		}
	}
}
