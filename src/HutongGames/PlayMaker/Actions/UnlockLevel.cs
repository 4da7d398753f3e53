/*
 * Unlocks the checkpoint for a chosen Destination in the save data and, when saveGameAfter is set,
 * writes the normal save. It finishes on the same frame. A null destination skips both steps.
 */
using UnityEngine;
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Unlock level in save
    /// </summary>
    [ActionCategory("Magic/General")]
	[Tooltip("Unlock level so it will be available in map selector")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class UnlockLevel : FsmStateAction
    {
		public Destination toUnlock;
        public bool saveGameAfter;
		
		/// <summary>
		/// Execut on enter
		/// </summary>
		public override void OnEnter()
        {
            if (toUnlock != null)
            {
                SaveManager.GetSavedData().savedCheckPointValues.UnlockCheckPoint(toUnlock);
                if (saveGameAfter)
                {
                    SaveManager.SaveNormalSave();
                }
            }

			Finish();
        }

        public override void Reset()
        {
            // Resetting the action turns saveGameAfter on, so saving after the unlock is the
            // default.
            saveGameAfter = true;
            base.Reset();
        }
    }
}
