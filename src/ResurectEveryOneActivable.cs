using UnityEngine;

[AddComponentMenu("Activable/ResurectEveryOneActivable")]
/// <summary>
/// Ressurect players in our team that are in death state
/// </summary>
public class ResurectEveryOneActivable : Activable
{
	public override void Activate()
	{
		PlayerNetSpawner.ResurectEveryOne(transform.position);
	}
}
