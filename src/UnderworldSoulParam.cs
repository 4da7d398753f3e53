/*
 * Asset of tuning values for the soul: input action IDs, distances, masses, gravities, cooldowns,
 * animation names and gliding values, plus projectile prefabs that exist only at run time. The
 * per-player lookups map player IDs 0 to 3 to a projectile, a shoot cooldown and a hold flag, and
 * any other ID gets null, 0 and true. Other code reaches the shared instance through singleton,
 * which returns the one stored in GlobalParam.
 */
using UnityEngine;
using System;
using I2.Loc;
using Rewired;
using Magic.Helpers;



[CreateAssetMenu(fileName = "UnderWorldSoulParams", menuName = "Under World Soul Param", order = 0)]
public class UnderworldSoulParam : ScriptableObject
{
	/// <summary>
	/// Int fields marked ActionIdProperty hold Rewired action IDs picked from RewiredActions.
	/// </summary>
	[Header("Shoot")]
	[ActionIdProperty(typeof(RewiredActions))]
	public int shootButton;
	
	[Header("SringJump")]
	public bool holdButtonToJump;
	[ActionIdProperty(typeof(RewiredActions))]
	public int holdButton;
	[ActionIdProperty(typeof(RewiredActions))]
	public int cancelJump;
	public AnimationCurve jumpForceRatio;
	[FxName]
	public string fxOnJump;
	
	[Header("Others")]
	[ActionIdProperty(typeof(RewiredActions))]
	public int stopMovingButton;
	
	/// <summary>
	/// NonSerialized: these prefabs are not saved in the asset and stay null until they are
	/// assigned through the properties at run time.
	/// </summary>
	[NonSerialized]
    private GameObject soulPrefab;

    [NonSerialized]
    private GameObject soulProjectile;
    [NonSerialized]
    private GameObject soulProjectileKihong;
    [NonSerialized]
    private GameObject soulProjectileShifu;
    [NonSerialized]
    private GameObject soulProjectileSandMonk;
    

	/// <summary>
	/// Initializers are defaults for a newly created asset; values saved in an existing asset take
	/// precedence over them.
	/// </summary>
	[Header("Distances")]
	public float anchorDistance = 12;
	public float elasticJumpAnchorDistance = 24;
	public float arrowIconDist = 7;
    
	[Header("Forces")]
	public float normalSoulMass = 1;
	public float groundedSoulMass = .1f;
	public float soulOnPlatformMass = 1.5f;
	public float baseGravity = -7;
	public float groundedGravity = -100;
	public float forceFromPlayerRatioOnAir = .5f;
	public float forceFromPlayerRatioOnGround = 1;
	public float onPlatformGravity = 7;
	public float shootCD = .25f;
	/// <summary>
	/// Per-player cooldowns read through GetShootCD; shootCD is the one used for player 0.
	/// </summary>
	public float shootCD_SF = .25f;
	public float shootCD_KH = .25f;
	public float shootCD_SM = .25f;
	public float shootDist = 5;
	public float arrowFadeSpeed = 2;
	public float waitBeforeArrowFade = .5f;

	/// <summary>
	/// Animation names are plain strings, so a renamed animation is not caught at compile time.
	/// </summary>
	public string shootAnimName = "IdleToShoot";
    public string fallingShootAnimName = "FallingToShoot";
    public string suspendedShootAnimName = "SuspendedToAirShoot";
    public string shootToIdleAnimName = "ShootToIdle";
    public string shootToFallAnimName = "AirShootToFalling";
    public string shootToSuspAnimName = "AirShootToSuspended";

	public float shootDuration = .5f; //Animation's length
	public float jumpDuration = 1f; //Animation's length
	public float jumpForce = 50; //Impulse's strength
	public float jumpNoMoveDuration = .3f;
	public float changeDirectionSpeed = 1;
	public float dragDuringPreparation = 200;
	public float normalDrag = 2;
	public float ratioPullingForceFromApplySimilarForces = .4f;
	//The treshold required to play jump animation from Coyote
	public float yTresholdJump = .2f;

	[Header("Gliding")]
	//Gliding
	public float glideInSpeed = 1;
	public float glideOutSpeed = 1;
	public float maxScale = 5;
	public float maxGravity = -35;
	public bool stopMovingWhenShooting = true;
	public string soulTag = "Soul";
	public float groundMassChangeSpeed = 5;
    /// <summary>
    /// Creates nothing; it returns whatever GlobalParam.UnderWorldSoulParam holds.
    /// </summary>
    public static UnderworldSoulParam singleton
    {
        get { return GlobalParam.UnderWorldSoulParam; }
    }

    public GameObject SoulPrefab
    {
        get { return soulPrefab; }
        set { soulPrefab = value; }
    }

    public GameObject SoulProjectile
    {
        get { return soulProjectile; }
        set { soulProjectile = value; }
    }

    public GameObject SoulProjectileKihong
    {
        get { return soulProjectileKihong; }
        set { soulProjectileKihong = value; }
    }

    public GameObject SoulProjectileShifu
    {
        get { return soulProjectileShifu; }
        set { soulProjectileShifu = value; }
    }

    public GameObject SoulProjectileSandMonk
    {
        get { return soulProjectileSandMonk; }
        set { soulProjectileSandMonk = value; }
    }

    /// <summary>
    /// Player IDs: 0 gives SoulProjectile, 1 SoulProjectileShifu, 2 SoulProjectileKihong and 3
    /// SoulProjectileSandMonk; any other ID gets null.
    /// </summary>
    public GameObject GetProjectile(int playerID)
    {
        switch (playerID)
        {
            case 0:
                return SoulProjectile;
            case 1:
                return SoulProjectileShifu;
            case 2:
                return SoulProjectileKihong;
            case 3:
                return SoulProjectileSandMonk;
            default:
                return null;
        }
    }

    /// <summary>
    /// Uses the same ID order as GetProjectile: 0 shootCD, 1 shootCD_SF, 2 shootCD_KH and 3
    /// shootCD_SM; any other ID gets a cooldown of 0.
    /// </summary>
    public float GetShootCD(int playerID)
    {
        switch (playerID)
        {
            case 0:
                return shootCD;
            case 1:
                return shootCD_SF;
            case 2:
                return shootCD_KH;
            case 3:
                return shootCD_SM;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Only player ID 1 returns false; every other value, including out-of-range IDs, returns true.
    /// </summary>
    public bool GetShootHold(int playerID)
    {
        switch (playerID)
        {
            case 0:
                return true;
            case 1:
                return false;
            case 2:
                return true;
            case 3:
                return true;
            default:
                return true;
        }
    }
}
