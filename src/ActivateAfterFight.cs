/*
 * Polls the fight each frame and, once it is over, activates this object's Activable a single
 * time, then disables itself.
 */
using UnityEngine;
using Magic.Helpers;

[RequireComponent(typeof(Activable))]
public class ActivateAfterFight : MonoBehaviour {



	public EnemySpawnerTrigger fight;

	public void Update()
	{
		if (fight.isOver)
		{
			var activ = GetComponent<Activable>();
			activ.Activate();
			enabled = false;
		}
	}
}
