using Magic.Helpers;
using UnityEngine;

/// <summary>
/// An activable that will set the respawn mode to target with a specified target index.
/// </summary>
[AddComponentMenu("Activable/SetRespawnModeActivable")]
public class SetRespawnModeActivable : Activable
{
	public RespawnMode modeOnActivate = RespawnMode.Target;
	/// <summary>
	/// Respawn target index. Begins at 0.
	/// </summary>
	[ShowOnCondition("modeOnActivate", typeof(RespawnMode), RespawnMode.Target)]
	public int targetIndex;


	public RespawnMode modeOnDesactivate;
	/// <summary>
	/// Respawn target index. Begins at 0.
	/// </summary>
	[ShowOnCondition("modeOnDesactivate", typeof(RespawnMode), RespawnMode.Target)]
	public int targetIndexDesactivate;


	private RespawnPath respawnPath;

	// Use this for initialization
	public void Start()
	{
		respawnPath = FindObjectOfType<RespawnPath>();
	}

	public override void Activate()
	{
		SetMode(modeOnActivate, true);
	}

	public override void Deactivate()
	{
		SetMode(modeOnDesactivate, false);
	}

	private void SetMode(RespawnMode mode, bool activate)
	{
		if (respawnPath)
		{
			switch (mode)
			{
				case RespawnMode.PreviousOne:
					respawnPath.ChangeRespawnModeToPreviousOne();
					break;
				case RespawnMode.Target:
					respawnPath.ChangeRespawnModeToTarget(activate ? targetIndex : targetIndexDesactivate);
					break;
				case RespawnMode.Triggers:
					respawnPath.ChangeRespawnModeToTriggers();
					break;
				default:
					break;
			}
		}
	}
}
