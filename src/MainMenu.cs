/*
 * Each frame until the first press, scans every Rewired player for any of the listed menu or
 * gameplay buttons. The first press sets firstInputDone, so the scan never runs again. The
 * Activable list is activated only if the current platform reports IsStartOK. The flag is set even
 * when that check fails, so a refused start is not retried.
 */
using UnityEngine;
using Rewired;

public class MainMenu : MonoBehaviour
{
	#region random stuffs

	public Activable[] toActivateOnFirstInput;
	bool firstInputDone;
	#endregion

	void Update()
	{
		FirstInput();
	}

	void FirstInput()
	{
		if (!firstInputDone)
		{
			if (ReInput.players != null && ReInput.players.AllPlayers != null)
			{
				for (int i = 0; i < ReInput.players.AllPlayers.Count; i++)
				{
					Player p = ReInput.players.AllPlayers[i];
					if (p.GetButtonDown("MenuValidate") || p.GetButtonDown("MenuCancel") || p.GetButtonDown("Jump") || p.GetButtonDown("Attack") || p.GetButtonDown("Grab")
						|| p.GetButtonDown("Special Attack") || p.GetButtonDown("Heavy Attack") || p.GetButtonDown("Start")
						|| p.GetButtonDown("PowerUp") || p.GetButtonDown("Select") || p.GetButtonDown("Change Player") || p.GetButtonDown("Change Player Left"))
					{
						firstInputDone = true;
						if (PlatformManager.Current != null && PlatformManager.Current.IsStartOK())
						{
							foreach (Activable a in toActivateOnFirstInput)
							{
								a.Activate();
							}
						}
						// Stopping at the first pressing player means the activables run once even
						// if several players press on the same frame.
						break;
					}
				}
			}
		}
	}
}
