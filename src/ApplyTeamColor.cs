/*
 * Tints an Image with the team colour of the controller passed to SetNeededControlled. If no Image
 * was assigned, it uses the one on the same object.
 */
using UnityEngine;
using UnityEngine.UI;


/// <summary> Applies team colours to something. Currently just images. </summary>
public class ApplyTeamColor : MonoBehaviour, INeedController
{
	public Image img;
	Custom2DController controller;
	
	public void SetNeededControlled(CustomBehavior c)
	{
		if (c == null) return;
		controller = c.Custom2DController;

		// This may run before Start, so the Image is resolved here as well.
		CheckComp();
		if (controller)
		{
			img.color = GlobalGameplayManager.singleton.pvpBehavior.GetTeamColourOfPlayer(controller);
		}
	}

	void Start()
	{
		CheckComp();
	}

	void CheckComp()
	{
		if(img == null) img = GetComponent<Image>();
	}
}
