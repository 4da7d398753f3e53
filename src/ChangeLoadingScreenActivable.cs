/*
 * After delay seconds, passes newParams to the player UI's loading screen and marks the next
 * loading as overridden.
 */
using UnityEngine;
using Magic.Helpers;

[AddComponentMenu("Activable/ChangeLoadingScreenActivable")]
public class ChangeLoadingScreenActivable : Activable 
{

	public LoadingScreen.ChangeLoadingScreenParam newParams;
	public float delay = 3f;



	public override void Activate()
	{
		MagicUtility.RunAfter(this, ()=>{Effective();}, delay);
	}

	void Effective()
	{
		PlayerUI.GetPlayerUI().ChangeLoadingScreen(newParams);
		PlayerUI.GetPlayerUI().OverrideNextLoading();
	}
}
