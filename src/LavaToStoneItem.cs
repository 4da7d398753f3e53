/*
 * Represents one block of a lava column, owned by a LavaToStoneGroup that links it into a parent
 * chain and positions it. InitializeOnce caches the collider, the BrownianMotion and the
 * renderer's material, and leaves the item's state machine disabled until group visibility events
 * switch it on. Callers set the material start and end values and the speed, then advance
 * animationTime each frame through IsAnimationEnded while AnimateMaterial blends the dissolve
 * parameter. Trigger contacts on matching layers send a hit message to the item's state machine.
 */
using System;
using Magic.Helpers;
using Magic.Visual;
using RSG;
using UnityEngine;

[Serializable]
[RequireComponent(typeof(LavaToStoneItemStatemachine))]
public class LavaToStoneItem : MonoBehaviour
{
	public const float MatTransitionDuration = 0.15f;

	public const float matParamsLava = 1f;

	/// <summary>
	/// Shader float that AnimateMaterial blends between startMatParams and endMatParams.
	/// </summary>
	public const string matParams = "_Dissolver";

	public const float matParamsStone = 2f;

	public const float matParamsHide = 2f;

	public Collider2D hitReceiver;
	
	public BoxCollider2D ground;

	public Renderer rend;

	[FxName]
	public string fxOnDestroy;

	[NonSerialized]
	public BrownianMotion brownianMotion;

	private Material mat;

	[NonSerialized]
	public float animationSpeed;

	[NonSerialized]
	public float startMatParams;

	[NonSerialized]
	public float endMatParams;

	[NonSerialized]
	public float animationTime;

	[NonSerialized]
	public LavaToStoneItem parentItem;

	[NonSerialized]
	public bool isRoot;
	
	[NonSerialized]
	public bool isLinkedToTheRoot;
	
	/// <summary>
	/// Read by the group's UpdateCornerTriggerPosition to decide where boundaries and triggers go.
	/// </summary>
	[NonSerialized]
	public bool isSupportingCornerTrigger;
	
	[NonSerialized]
	public LavaToStoneGroup myLavaToStoneGroup;

	[NonSerialized]
	public bool isFalling;

	[NonSerialized]
	public bool wasInit;

	/// <summary>
	/// Remembered collider state; the group's visibility toggling re-enables colliders only where
	/// this is true.
	/// </summary>
	[HideInInspector]
	public bool isColliderActive;

	public float fallingDuration = 1f;
	//Makes the block fall if it's hit by a player sword
	public LayerMask destroyLayer = 131072; //PlayerFight
	//Tag which will protect the groundBlock in case of collision (Ex : escape if a cloud is used on it)
	public string tagException = string.Empty;
	//some block can only be destroyed by the Crush attack
	public bool crushAttackOnly;

	/// <summary>
	/// Set on each counted hit, either from the collider toward the block or along the attacker's
	/// sprite direction.
	/// </summary>
	private Vector2 collisionDirection;

	[SerializeField]
	public LavaToStoneItemStatemachine statemachine { get; set; }

	public void InitializeOnce()
    {
		if (wasInit) 
		{
			return;
		}

		wasInit = true;

		if (this.statemachine == null)
		{
			this.statemachine = MagicGameObject.GetOrAddComponent<LavaToStoneItemStatemachine>(base.gameObject);
		}

		// The ground collider is resized to one square block of blockSize units.
		this.ground = base.GetComponent<BoxCollider2D>();

		this.brownianMotion = this.rend.gameObject.GetComponent<BrownianMotion>();
		this.brownianMotion.enabled = false;
		this.ground.size = new Vector2((float)LavaToStoneGroup.blockSize, (float)LavaToStoneGroup.blockSize);
		// Renderer.material gives this renderer its own material instance, so dissolve changes
		// affect only this block.
		this.mat = this.rend.material;
		
		// Starts with the state machine off until the group reports it visible.
		this.OnBecameInvisibleEvent();
    }

	public void RegisterCallBackVisible(UpdateOnVisible uvis)
	{
		uvis._OnBecameVisible += this.OnBecameVisibleEvent;
		uvis._OnBecameInvisible += this.OnBecameInvisibleEvent;
	}

	public void UnregisterCallBackVisible(UpdateOnVisible uvis)
	{
		uvis._OnBecameVisible -= this.OnBecameVisibleEvent;
		uvis._OnBecameInvisible -= this.OnBecameInvisibleEvent;
	}

	private void OnBecameVisibleEvent()
    {
		if (this.statemachine)
		{
			this.statemachine.enabled = true;
		}
    }

    private void OnBecameInvisibleEvent()
    {
		if (this.statemachine)
		{
			this.statemachine.enabled = false;
		}
    }

    public void MoveInAnimation(float deltatime)
	{
	}

	private void MoveOutAnimation(State state, float deltatime)
	{
	}
	
	/// <summary>
	/// Records the flag, unlike EnableColliders, which the group calls for temporary visibility
	/// toggling.
	/// </summary>
	public void EnableCollidersFromThis(bool isEnable)
	{
		this.isColliderActive = isEnable;
		this.EnableColliders(isEnable);
	}

	public void EnableColliders(bool isEnable)
	{
		this.ground.enabled = isEnable;
		this.hitReceiver.enabled = isEnable;
	}

	//Icing and Frost call de childs first, so if the piece is the root it will always return false, so this script will not work
	public bool IsParentNotlinked()
	{
		if (this.isRoot)
		{
			return false;
		}

		// A non-root item depends on parentItem, which the group assigns during InitializeCore.
		return !this.parentItem.isLinkedToTheRoot;
	}

	public bool IsAnimationEnded()
	{
		// Uses the frame delta, unlike the group's fixed-step animation clock.
		this.animationTime += Time.deltaTime * this.animationSpeed;
		return this.animationTime >= 1f || this.animationTime < 0f;
	}

	public void AnimateMaterial(float deltatime)
	{
		// SmoothStep eases the blend, so going from 1 to 2 at time 0.5 gives 1.5.
		this.mat.SetFloat(LavaToStoneItem.matParams, Mathf.SmoothStep(this.startMatParams, this.endMatParams, this.animationTime));
	}

	private void OnTriggerEnter2D(Collider2D c)
	{
		int layer = c.gameObject.layer;

		// Only colliders whose layer bit is set in destroyLayer are considered; the tagException
		// and "LavaToStone" tags are then skipped.
		if ((this.destroyLayer & 1 << layer) != 0)
		{
			if (this.tagException == string.Empty || !c.CompareTag(this.tagException))
			{
				if (c.CompareTag("LavaToStone"))
				{
					return;
				}
				FightCollider fightCollider = c.gameObject.GetComponent<FightCollider>();
				Custom2DController custom2DController = null;
				if (fightCollider != null && fightCollider.attachedGameObject != null)
				{
					custom2DController = fightCollider.attachedGameObject.GetComponent<Custom2DController>();
				}
				// Without crushAttackOnly, a hit points from the collider to the block, or along
				// the controller's sprite direction when one is attached.
				if (custom2DController == null && !this.crushAttackOnly)
				{
					this.collisionDirection = (base.transform.position - c.transform.position).normalized;
				}
				else if (!this.crushAttackOnly)
				{
					this.collisionDirection = new Vector2(custom2DController.GetSpriteDirection(), 0f);
				}
				else if (custom2DController == null || !(custom2DController.Fight != null) || custom2DController.Fight.CurrentAnimAttackSetIndex != 6)
				{
					
					return;
				}
				else
				{
					this.collisionDirection = new Vector2(custom2DController.GetSpriteDirection(), 0f);
				}

				this.statemachine.SendMessageToStateMachine(LavaToStoneItemMessage.hit, null);
			}
		}
	}
}
