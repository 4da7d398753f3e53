/*
 * On OnModifyLocalization, replaces {PLAYER_COLOR} in Localize.MainTranslation with the
 * translation of the Color/Red term, and leaves a null or empty translation alone.
 */
using UnityEngine;
using I2.Loc;

namespace I2.Loc
{
	public class CallbackNotification : MonoBehaviour 
	{
		public void OnModifyLocalization()
		{
			if (string.IsNullOrEmpty(Localize.MainTranslation))
				return;

			string playerColor = LocalizationManager.GetTermTranslation("Color/Red");

			Localize.MainTranslation = Localize.MainTranslation.Replace("{PLAYER_COLOR}", playerColor);
		}
	}
}
