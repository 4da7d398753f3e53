/// <summary>
/// Final destructible state: hides and deactivates the physical part, resets it when
/// autoResetOffCam is set, then flags destruction complete.
/// </summary>
public class DeadDestructibleGPEState : DestructibleGPEState
{


	/// <summary>
	/// Initialize your state.
	/// </summary>
	public DeadDestructibleGPEState ()
	{

	}

	public override void Enter ()
	{
		destructibleGPE.EnablePhysicalPart(false);
		destructibleGPE.IsPhysicActivated = false;
		if(destructibleGPE.autoResetOffCam)
		{
			destructibleGPE.ResetPhysicalPart();
		}
		destructibleGPE.isDestroyCompleted = true;
		base.Enter ();
	}
}
