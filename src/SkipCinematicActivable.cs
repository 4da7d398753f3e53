using CinemaDirector;
using UnityEngine;


[AddComponentMenu("Activable/SkipCinematicActivable")]
/// <summary>
/// Skip a cinematic on activation
/// </summary>
public class SkipCinematicActivable : Activable
{
	[Header("To Skip")]
	public Cutscene cinematicToSkip;


	public void Start()
	{
		if (cinematicToSkip == null)
		{
			cinematicToSkip = GetComponent<Cutscene>();
		}
	}

	public override void Activate()
	{
		if (CinematicManager.isInCinematic
			&& cinematicToSkip
			&& cinematicToSkip.IsSkippable
			&& cinematicToSkip.RunningTime > 0)
		{
			cinematicToSkip.Skip();
		}
	}
}
