/*
 * On activation, switches the global gameplay manager to the configured game mode, passing false
 * as the second argument.
 */
using UnityEngine;
using Magic.Helpers;

[AddComponentMenu ("Activable/GameModeActivable")]
public class GameModeActivable : Activable
{
	public GlobalGameplayManager.GameMode newGameMode;

	public override void Activate ()
	{
		SingletonMagic<GlobalGameplayManager>.singleton.ChangeGameMode (newGameMode, false);
	}
}
