using UnityEngine;

/// <summary>
/// Reset only normal save
/// </summary>
[AddComponentMenu("Activable/ResetSaveActivable")]
public class ResetSaveActivable : Activable
{
	public void Start()
	{

	}

	public override void Activate()
	{
		SaveManager.ResetNormalSaves();
	}

	public override void Deactivate()
	{
		// Nothing
	}

	public override void Stop()
	{
		// nothing
	}
}
