/*
 * Drives a column of lava blocks that moves in, turns to stone block by block and moves out, with
 * its states run by the required LavaToStoneGroupStatemachine. Initialization links the items into
 * a parent chain, lays them out on a grid of blockSize units and sizes the ground and damage
 * colliders to the column. Visibility callbacks from the base class switch the group state
 * machine, the item components, their colliders and the rigidbody on and off together. Callers
 * advance animationTime through IsAnimationEnded and then call MoveInAnimation, Stoning or
 * MoveOutAnimation, which steer the rigidbody toward a target taken from an animation curve.
 * Corner triggers are pooled objects placed where neighbouring blocks change support, tracked per
 * block in three arrays.
 */
using UnityEngine;
using System;
using RSG;
using Magic.Visual;
using Magic.Helpers;

[RequireComponent(typeof(LavaToStoneGroupStatemachine))]
public class LavaToStoneGroup : UpdateOnVisible
{	
	/// <summary>
	/// UpdateOrientation picks one of these from the z rotation. Up and Down treat the column as a
	/// vertical stack with "NoGround" tags on its blocks, while Left and Right get paired cliff
	/// triggers on both sides.
	/// </summary>
	[Serializable]
	public enum eOrientation 
	{
	    Up,
	    Left,
	    Right,
	    Down
	}

	[Header("GamePlay")]
	//how long does it take to move in
	public float moveInDuration = 2f;
	//how long does it take to move Out
	public float moveOutDuration = 2f;
	//Pause Before Exploding
	public float waitHotDuration = 2f;
	//Pause Before MovingOut
	public float stoningDuration = 0.6f;
	//how long does the stoning animation take
	public float StoneDuration = 2f;
	//Minimum ratio before being removed
	public float forceMoveInDurationRatio = 0.2f;
	public float hiddenDuration = 2f;

	/// <summary>
	/// This is added to both width and height of the damage trigger, which is centered, so it
	/// reaches 1.5 units past the ground collider on each side.
	/// </summary>
	private const float GROUNDDAMAGEMARGIN = 3f;
	/// <summary>
	/// InitializeCore writes this into the DamageTrigger on the damage collider.
	/// </summary>
	public const float damageTriggerValue = 1f;

	[Header("Animation")]
	public AnimationCurve moveInAnimation;

	public AnimationCurve moveOutAnimation;

	[Header("Sound")]
	public string freezingSound;
	
	[Header("Advanced")]
	public GameObject[] fsmReceivers;
	//one block is always one meter
	public const int blockSize = 10;
	public Transform columnGroup;
	public BoxCollider2D damageTriggerCol;

	public BoxCollider2D groundCol;
	//Contains all 2D items and allow to Flip all of them at once
	public Transform itemsRoot;

	public Rigidbody2D mainRigidbody2D;

	/// <summary>
	/// When set, the topmost Up/Down corner trigger uses the cliff-only prefab once
	/// animationTimeWhenExitMove is above 0.8.
	/// </summary>
	public bool noCornerTrigger;

	[NonSerialized]
	public LavaToStoneGroupStatemachine statemachine;

	[NonSerialized]
	public bool isMoveOut;

	/// <summary>
	/// Up/Down triggers, indexed by blockID - 1; a null slot means no trigger, and CleanUpCornerId
	/// puts null back after releasing one.
	/// </summary>
	private GameObject[] cornerTriggers;

	/// <summary>
	/// Left and Right have separate arrays so one boundary can hold a trigger on each side.
	/// </summary>
	private GameObject[] cornerTriggersLeft;

	private GameObject[] cornerTriggersRight;

	[NonSerialized]
	public bool wasStoned;

	[SerializeField]
	public eOrientation orientation;

	/// <summary>
	/// Normalized progress from 0 to 1 advanced by IsAnimationEnded; Stoning also reads it to
	/// decide how many blocks are stoned.
	/// </summary>
	[NonSerialized, HideInInspector]
	public float animationTime;

	/// <summary>
	/// Multiplier per fixed step; a negative value runs the animation backward, ending once time
	/// drops below 0.
	/// </summary>
	[NonSerialized, HideInInspector]
	public float animationSpeed;

	[NonSerialized, HideInInspector]
	public float columnSizeY;

	/// <summary>
	/// ResetVariables sets this to 0; AddCornerTrigger compares it with 0.8.
	/// </summary>
	[NonSerialized, HideInInspector]
	public float animationTimeWhenExitMove;
	
	[NonSerialized, HideInInspector]
	public Vector2 currentTarget;

	[NonSerialized, HideInInspector]
	public Vector2 startPosition;

	[NonSerialized, HideInInspector]
	public Vector2 finalPosition;

	public LavaToStoneItem[] lavaToStoneItems;

	/// <summary>
	/// Index of the next item to receive the Stoned message; equals the item count once all are
	/// stoned.
	/// </summary>
	[NonSerialized, HideInInspector]
	public int stoningID;

	[HideInInspector]
	public float rootRotationZ;

	/// <summary>
	/// Item count captured in InitializeCore, the size of all three trigger arrays.
	/// </summary>
	private int cornerTriggerLengh;

	/// <summary>
	/// Half-block sideways offset from UpdateOrientation, added to Left/Right trigger positions.
	/// </summary>
	[HideInInspector]
	public Vector3 offsetCornerForHorizontal;

	[NonSerialized, HideInInspector]
	public bool wasInit;

	/// <summary>
	/// Together with isUse this forms a one-shot event: SetEvent arms it and
	/// IsAnimatioTimeEventTime reports it once.
	/// </summary>
	private float animationEvent;

	private bool isUse;

	/// <summary>
	/// Guarded by wasInit, so both Awake and ResetVariables can call it without repeating the setup
	/// or double-subscribing handlers.
	/// </summary>
	private void InitializeOnce()
    {
		if (wasInit) 
		{
			return;
		}

		wasInit = true;

		// Items are initialized first so their state machines exist before registration and before
		// DesactiveComponent touches item.statemachine.
		foreach (LavaToStoneItem item in this.lavaToStoneItems)
		{
			item.InitializeOnce();
		}

		InitializeCore();

		if (this.statemachine == null)
		{
			this.statemachine = MagicGameObject.GetOrAddComponent<LavaToStoneGroupStatemachine>(base.gameObject);
		}

		_OnBecameInvisible += DesactiveComponent;
		_OnBecameVisible += ActivateComponent;

		foreach (LavaToStoneItem item in this.lavaToStoneItems)
		{
			item.RegisterCallBackVisible(this);
		}

		OnEnableVisible += ResetVariables;

		// The group starts inactive and is switched on here only if a renderer is already visible,
		// so an off-screen group does not simulate.
		DesactiveComponent();

		// Fixed-step mode matches IsAnimationEnded, which advances by Time.fixedDeltaTime.
		mode = eMode.FixedUpdate;

		if (this.visibleRendererCounter > 0)
		{
			ActivateComponent();
		}
    }

    public void Awake()
    {
		InitializeOnce();
    }

    public void InitializeCore()
    {
		if (this.itemsRoot == null)
		{
			MagicDebug.DebugLog("Need ItemsRoot Reference");
			return;
		}

		this.cornerTriggerLengh = this.lavaToStoneItems.Length;
		this.cornerTriggers = new GameObject[this.cornerTriggerLengh];
		this.cornerTriggersLeft = new GameObject[this.cornerTriggerLengh];
		this.cornerTriggersRight = new GameObject[this.cornerTriggerLengh];

		if (this.lavaToStoneItems == null || this.lavaToStoneItems.Length == 0)
		{
			MagicDebug.DebugLog("Can't Initialize Items");
			return;
		}

		// Item 0 is the root and each later item's parent is the one before it, so
		// IsParentNotlinked follows the chain back toward index 0.
		this.lavaToStoneItems[0].isRoot = true;
		for (int i = 1; i < this.lavaToStoneItems.Length; i++)
		{
			this.lavaToStoneItems[i].parentItem = this.lavaToStoneItems[i - 1];
		}
		for (int j = 0; j < this.lavaToStoneItems.Length; j++)
		{
			this.lavaToStoneItems[j].myLavaToStoneGroup = this;
		}

		// This centers the column on the group origin. With 4 blocks, columnSizeY = 40 and firstBlockY =
		// -15, so the blocks sit at -15, -5, 5 and 15.
		this.columnSizeY = LavaToStoneGroup.blockSize * this.lavaToStoneItems.Length;
		float firstBlockY = (this.columnSizeY * 0.5f - (float)LavaToStoneGroup.blockSize * 0.5f) * -1f;
		for (int k = 0; k < this.lavaToStoneItems.Length; k++)
		{
			this.lavaToStoneItems[k].transform.localPosition = new Vector3(0f, firstBlockY + (float)LavaToStoneGroup.blockSize * k, 0f);
		}
		// With 4 blocks the ground collider is 10 by 40 and the damage trigger 13 by 43.
		this.groundCol.size = new Vector2((float)LavaToStoneGroup.blockSize, this.columnSizeY);
		this.damageTriggerCol.size = new Vector2((float)LavaToStoneGroup.blockSize + GROUNDDAMAGEMARGIN, this.columnSizeY + GROUNDDAMAGEMARGIN);
		this.damageTriggerCol.gameObject.GetComponent<DamageTrigger>().damage = LavaToStoneGroup.damageTriggerValue;
		// All offsets go to zero so the colliders stay centered on the group, matching the
		// centered block layout.
		this.itemsRoot.localPosition = (this.groundCol.transform.localPosition = (this.damageTriggerCol.transform.localPosition = Vector3.zero));
		this.damageTriggerCol.offset = (this.groundCol.offset = Vector2.zero);

		// With 4 blocks the culling radius is 40 and its center sits 20 units up in local Y.
		int columnSizeExplosion = this.lavaToStoneItems.Length * LavaToStoneGroup.blockSize;
		this.cullingRadius = columnSizeExplosion;
		this.cullingPosition = new Vector3(0, columnSizeExplosion * 0.5f, 0);
    }

    /// <summary>
    /// Item callbacks are unregistered before the base cleanup, and the group's own handlers are
    /// removed afterward.
    /// </summary>
    public void OnDestroy()
    {
		foreach (LavaToStoneItem item in this.lavaToStoneItems)
		{
			item.UnregisterCallBackVisible(this);
		}
		base.OnDestroy();

		_OnBecameInvisible -= DesactiveComponent;
		_OnBecameVisible -= ActivateComponent;
		OnEnableVisible -= ResetVariables;
    }

	/// <summary>
	/// Colliders are touched only for items whose isColliderActive flag is set, and the flag is
	/// left unchanged, so ActivateComponent restores the same set.
	/// </summary>
	private void DesactiveComponent()
	{
	    if (statemachine)
	    {
			statemachine.enabled = false;
		}

		foreach (LavaToStoneItem item in this.lavaToStoneItems)
		{
			if (item.isColliderActive)
			{
				item.EnableColliders(false);
			}
			item.enabled = false;
			item.statemachine.enabled = false;
		}
		this.mainRigidbody2D.simulated = false;
	}

    private void ActivateComponent()
	{
	    if (statemachine)
	    {
			statemachine.enabled = true;
		}

		foreach (LavaToStoneItem item in this.lavaToStoneItems)
		{
			if (item.isColliderActive)
			{
				item.EnableColliders(true);
			}
			item.enabled = true;
			item.statemachine.enabled = true;
		}

		this.mainRigidbody2D.simulated = true;
    }

    /// <summary>
    /// Runs on OnEnableVisible; it also performs the one-time initialization if Awake has not done
    /// it yet.
    /// </summary>
    void ResetVariables()
    {
        if (this.statemachine == null)
		{
			this.statemachine = MagicGameObject.GetOrAddComponent<LavaToStoneGroupStatemachine>(base.gameObject);
		}
		
		if (!wasInit)
		{
			InitializeOnce();
		}

			
		// Visible's blocks can't reactivate if I don't do this.
		foreach (LavaToStoneItem item in this.lavaToStoneItems)
		{
			item.gameObject.SetActive(true);
		}

		this.animationTimeWhenExitMove = 0;

		// Vertical orientations tag every block "NoGround"; AddCornerTrigger later clears the tag
		// on the block beside a trigger and CleanUpCornerId sets it back.
		if (this.orientation == eOrientation.Down || this.orientation == eOrientation.Up)
		{
			foreach (LavaToStoneItem item in this.lavaToStoneItems) 
			{
				item.gameObject.tag = "NoGround";
			}
		}
		else
		{
			foreach (LavaToStoneItem item in this.lavaToStoneItems) 
			{
				item.gameObject.tag = "Untagged";
			}
		}
    }

    /// <summary>
    /// Same transition as ResetState and StartVisible: the state machine goes back to "Initialize".
    /// </summary>
    public void ReStart()
    {
		if (this.statemachine)
		{
			this.statemachine.TransitionTo("Initialize", null, false);
		}	
	}

	/// <summary>
	/// Sorts the z angle into quadrants, for example 10 or 350 gives Up, 90 gives Left, 180 gives
	/// Down and 270 gives Right.
	/// </summary>
	private void UpdateOrientation()
	{
		this.rootRotationZ = base.transform.eulerAngles.z;

		if ((this.rootRotationZ < 45f) || (this.rootRotationZ > 315f))
		{
			this.orientation = eOrientation.Up;
		}
		else if ((this.rootRotationZ < 315f) && (this.rootRotationZ > 225f))
		{
			this.orientation = eOrientation.Right;
		}
		else if ((this.rootRotationZ > 45f) && (this.rootRotationZ < 135f))
		{
			this.orientation = eOrientation.Left;
		}
		else
		{
			this.orientation = eOrientation.Down;
		}

		// Rotates a half-block vector 90 degrees past the group's up, negated for Left, so
		// horizontal triggers sit on the block's side edge.
		this.offsetCornerForHorizontal = Quaternion.Euler(0, 0, base.transform.rotation.eulerAngles.z + 90f) * new Vector3(0f, (float)LavaToStoneGroup.blockSize * ((this.orientation == eOrientation.Left) ? -0.5f : 0.5f), 0f);   
	}

	/// <summary>
	/// blockID is a 1-based boundary index; the local offset -columnSizeY / 2 + blockSize * blockID
	/// is the top edge of block blockID - 1, e.g. 4 blocks with blockID 2 gives 0, between blocks 1
	/// and 2.
	/// </summary>
	private void AddCornerTrigger(int blockID)
	{
		// There's no Horizontal BECAUSE there are 2 possible orientation.
		GameObject triggerPrefab = null;
		// The cliff-only prefab is chosen only at the top boundary, where blockID equals the item
		// count.
		if(noCornerTrigger && this.animationTimeWhenExitMove > 0.8f && blockID == this.cornerTriggerLengh)	{
			triggerPrefab = FriezeSettingGet.FriezeSettingParam.cliffTriggeBlockrOnlyPrefab;
		}
		else		{
			triggerPrefab = FriezeSettingGet.FriezeSettingParam.cornerTriggerBlockPrefab;
		}

		GameObject trigger = null;
		switch (this.orientation)
		{
		case eOrientation.Up:
			// An occupied slot makes this return early, so repeated updates never spawn a second
			// trigger for the same boundary.
			if (this.cornerTriggers[blockID - 1] != null)
			{
				return;
			}
			// Up clears the tag on the block below the boundary (blockID - 1), while Down clears
			// it on block blockID.
			this.lavaToStoneItems[blockID - 1].gameObject.tag = "Untagged";
			
			trigger = PrefabPool.Instantiate(triggerPrefab, 
			this.columnGroup.position + base.transform.rotation * new Vector3(0f, -0.5f * this.columnSizeY + (float)LavaToStoneGroup.blockSize * (float)blockID, 0f),
			base.transform.rotation);
			trigger.transform.SetParent(this.columnGroup, true);
			this.cornerTriggers[blockID - 1] = trigger;
			break;
		case eOrientation.Down:
			if (this.cornerTriggers[blockID - 1] != null)
			{
				return;
			}
			this.lavaToStoneItems[blockID].gameObject.tag = "Untagged";
			
			trigger = PrefabPool.Instantiate(triggerPrefab, 
			this.columnGroup.position + base.transform.rotation * new Vector3(0f, -0.5f * this.columnSizeY + (float)LavaToStoneGroup.blockSize * (float)blockID, 0f),
			base.transform.rotation);
			trigger.transform.SetParent(this.columnGroup, true);
			// Down triggers are turned 180 degrees to face the flipped column.
			trigger.transform.Rotate(0f, 0f, 180f);
			this.cornerTriggers[blockID - 1] = trigger;
			break;
		}
	}

	/// <summary>
	/// Horizontal triggers ignore the group rotation; the Right one is mirrored with an X scale of
	/// -1.
	/// </summary>
	private void AddCornerTrigger(int blockID, eOrientation orientation)
	{
		switch (orientation)
		{
		case eOrientation.Left:
			if (this.cornerTriggersLeft[blockID - 1] != null)
			{
				return;
			}
			GameObject trigger = PrefabPool.Instantiate(FriezeSettingGet.FriezeSettingParam.cornerCliffTriggerPrefab, 
			this.columnGroup.position + base.transform.rotation * new Vector3(0f, -0.5f * this.columnSizeY + (float)LavaToStoneGroup.blockSize * (float)blockID, 0f) + this.offsetCornerForHorizontal,
			Quaternion.identity);
			trigger.transform.SetParent(this.columnGroup, true);
			trigger.transform.localScale = new Vector3(1f, 1f, 1f);
			this.cornerTriggersLeft[blockID - 1] = trigger;
			break;
		case eOrientation.Right:
			if (this.cornerTriggersRight[blockID - 1] != null)
			{
				return;
			}
			trigger = PrefabPool.Instantiate(FriezeSettingGet.FriezeSettingParam.cornerCliffTriggerPrefab, 
			this.columnGroup.position + base.transform.rotation * new Vector3(0f, -0.5f * this.columnSizeY + (float)LavaToStoneGroup.blockSize * (float)blockID, 0f) + this.offsetCornerForHorizontal,
			Quaternion.identity);
			trigger.transform.SetParent(this.columnGroup, true);
			trigger.transform.localScale = new Vector3(-1f, 1f, 1f);
			this.cornerTriggersRight[blockID - 1] = trigger;
			break;
		}
	}

	public void RemoveAllCornerTriggers()
    {
		for (int i = 0; i < this.lavaToStoneItems.Length; i++)
		{
			CleanUpCornerId(this.cornerTriggers, i);
			CleanUpCornerId(this.cornerTriggersLeft, i);
			CleanUpCornerId(this.cornerTriggersRight, i);
		}
	}

	/// <summary>
	/// No-op on an empty slot, so it is harmless to call on boundaries without a trigger.
	/// </summary>
	private void CleanUpCornerId(GameObject[] tab, int i)
	{
		if (tab[i] == null)
		{
			return;
		}

		if (this.orientation == eOrientation.Down || this.orientation == eOrientation.Up)
		{
			// Restores "NoGround" on the block AddCornerTrigger untagged: index i for Up, i + 1
			// for Down, matching blockID - 1 and blockID.
			this.lavaToStoneItems[(this.orientation == eOrientation.Down) ? i + 1 : i].gameObject.tag = "NoGround";
		}
		
		// The trigger is detached from columnGroup before it is returned to the pool.
		tab[i].transform.parent = null;
		PrefabPool.Release(tab[i]);
		tab[i] = null;
	}

	private void RemoveCornerTrigger(int blockID)
	{
		CleanUpCornerId(this.cornerTriggers, blockID - 1);
	}

	private void RemoveCornerTrigger(int blockID, eOrientation orientation)
	{
		switch (orientation)
		{
		case eOrientation.Left:
			CleanUpCornerId(this.cornerTriggersLeft, blockID - 1);
			break;
		case eOrientation.Right:
			CleanUpCornerId(this.cornerTriggersRight, blockID - 1);
			break;
		}
	}

	/// <summary>
	/// Compares each pair of neighbours; for Up, a trigger goes on boundary i where item i - 1
	/// supports and item i does not, plus the top end if the last item supports. Supports [T, T, F,
	/// F] give a trigger only at boundary 2.
	/// </summary>
	public void UpdateCornerTriggerPosition()
	{
		switch (this.orientation)
		{
		case eOrientation.Up:
            for (int i = 1; i < this.lavaToStoneItems.Length; i++)
            {
                if (this.lavaToStoneItems[i - 1].isSupportingCornerTrigger && !this.lavaToStoneItems[i].isSupportingCornerTrigger)
                {
                    this.AddCornerTrigger(i);
                }
                else
                {
                    this.RemoveCornerTrigger(i);
                }
            }
            if (this.lavaToStoneItems[this.lavaToStoneItems.Length - 1].isSupportingCornerTrigger)
            {
                this.AddCornerTrigger(this.lavaToStoneItems.Length);
            }
            else
            {
                this.RemoveCornerTrigger(this.lavaToStoneItems.Length);
            }
			break;
		// For horizontal orientations a T-then-F boundary gets one side and an F-then-T boundary
		// the other; Left swaps the sides used by Right.
		case eOrientation.Right:
			for (int i = 1; i < this.lavaToStoneItems.Length; i++)
			{
				if (this.lavaToStoneItems[i-1].isSupportingCornerTrigger && !this.lavaToStoneItems[i].isSupportingCornerTrigger)
				{
					this.AddCornerTrigger(i, eOrientation.Right);
				}
				else
				{
					this.RemoveCornerTrigger(i, eOrientation.Right);
				}
				if (!this.lavaToStoneItems[i-1].isSupportingCornerTrigger && this.lavaToStoneItems[i].isSupportingCornerTrigger)
				{
					this.AddCornerTrigger(i, eOrientation.Left);
				}
				else
				{
					this.RemoveCornerTrigger(i, eOrientation.Left);
				}
			}
			if (this.lavaToStoneItems[this.lavaToStoneItems.Length - 1].isSupportingCornerTrigger)
			{
				this.AddCornerTrigger(this.lavaToStoneItems.Length, eOrientation.Right);
			}
			else
			{
				this.RemoveCornerTrigger(this.lavaToStoneItems.Length, eOrientation.Right);
			}
			break;
		case eOrientation.Left:
			for (int i = 1; i < this.lavaToStoneItems.Length; i++)
			{
				if (this.lavaToStoneItems[i-1].isSupportingCornerTrigger && !this.lavaToStoneItems[i].isSupportingCornerTrigger)
				{
					this.AddCornerTrigger(i, eOrientation.Left);
				}
				else
				{
					this.RemoveCornerTrigger(i, eOrientation.Left);
				}
				if (!this.lavaToStoneItems[i-1].isSupportingCornerTrigger && this.lavaToStoneItems[i].isSupportingCornerTrigger)
				{
					this.AddCornerTrigger(i, eOrientation.Right);
				}
				else
				{
					this.RemoveCornerTrigger(i, eOrientation.Right);
				}
			}
			if (this.lavaToStoneItems[this.lavaToStoneItems.Length - 1].isSupportingCornerTrigger)
			{
				this.AddCornerTrigger(this.lavaToStoneItems.Length, eOrientation.Left);
			}
			else
			{
				this.RemoveCornerTrigger(this.lavaToStoneItems.Length, eOrientation.Left);
			}
			break;
		// Down uses the reverse edge (F then T) and has no end-of-column case.
		case eOrientation.Down:
            for (int i = 1; i < this.lavaToStoneItems.Length; i++)
            {
                if (!this.lavaToStoneItems[i - 1].isSupportingCornerTrigger && this.lavaToStoneItems[i].isSupportingCornerTrigger)
                {
                    this.AddCornerTrigger(i);
                }
                else
                {
                    this.RemoveCornerTrigger(i);
                }
            }
			break;
		}
	}

	public void ResetState()
	{
		if (this.statemachine)
		{
            this.statemachine.TransitionTo("Initialize", null, false);
		}
	}

	public void ChangeStateToMoveOut()
	{
		if (this.statemachine)
		{
            this.statemachine.TransitionTo("MoveOut", null, false);
		}
	}

	public override void StartVisible()
	{
		if (this.statemachine)
		{
			this.statemachine.TransitionTo("Initialize", null, false);
		}
	}

	public void MoveInAnimation(float deltatime)
	{
		this.MovingRigidbody(this.moveInAnimation, deltatime);
	}

	/// <summary>
	/// With 5 items and animationTime 0.5, i is 2 and items 0 to 2 not yet messaged get Stoned;
	/// stoningID persists, so each item is messaged once.
	/// </summary>
	public void Stoning(float deltatime)
	{
		if (this.stoningID == this.lavaToStoneItems.Length)
		{
			return;
		}

		// At animationTime 1 this would give 5, so it is clamped to the last index.
		int i = (int)((float)this.lavaToStoneItems.Length * this.animationTime);
		if (i >= this.lavaToStoneItems.Length)
		{
			i = this.lavaToStoneItems.Length - 1;
		}

		while (this.stoningID <= i)
		{
			 this.lavaToStoneItems[this.stoningID++].statemachine.SendMessageToStateMachine(LavaToStoneItemMessage.Stoned, null);
		}

		// Once every block is stoned, the triggers are rebuilt from scratch for the new support
		// state.
		if (this.stoningID == this.lavaToStoneItems.Length)
		{
			this.RemoveAllCornerTriggers();
			this.UpdateCornerTriggerPosition();
		}
	}

	public void MoveOutAnimation(float deltatime)
	{
		this.MovingRigidbody(this.moveOutAnimation, deltatime);
	}

	//move groupe with physic and velocity for more respect colliders
	private void MovingRigidbody(AnimationCurve anim, float deltatime)
	{
		// The velocity is set to cover the remaining gap in one step, so 0.5 units off with
		// deltatime 0.02 gives 25 units per second; deltatime must not be zero.
		this.currentTarget = Vector2.Lerp(this.startPosition, this.finalPosition, anim.Evaluate(this.animationTime));
		Vector2 toDist = this.currentTarget - this.mainRigidbody2D.position;
		this.mainRigidbody2D.velocity = toDist / deltatime;
	}

	/// <summary>
	/// Each call advances time by one fixed step, so calling it more than once per step speeds the
	/// animation; with speed 0.5 and a 0.02 step it ends after 100 calls.
	/// </summary>
	public bool IsAnimationEnded()
	{
		this.animationTime += Time.fixedDeltaTime * this.animationSpeed;
		return this.animationTime >= 1f || this.animationTime < 0f;
	}

	private bool IsAnimatioTimeEventTime()
	{
		if(!this.isUse && this.animationTime >= this.animationEvent)
		{
			this.isUse = true;
			return true;
		}
		return false;
	}

	//Time between 0-1
	private void SetEvent(float time)
	{
		this.isUse = false;
		this.animationEvent = time;
	}


	/// <summary>
	/// Left empty; the movement is driven through the state machine calls instead.
	/// </summary>
	public override void UpdateVisible()
	{
	}
}

//this script allow to start a boss animation
public class LavaToStoneGroupReference : MonoBehaviour 
{
	/// <summary>
	/// Holds a link to a group so other objects can reach it.
	/// </summary>
	public LavaToStoneGroup lavaToStoneGroup;
}
