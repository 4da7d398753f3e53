/*
 * Awards the current level's scroll collectible once. It looks up collectible index 0 of type
 * Scroll for the level's name. If that collectible exists and is not yet collected, it marks it
 * collected, counts it in adventure mode, shows the unlock UI and rechecks the all-scrolls
 * achievement. It finishes on the same frame whether or not anything was awarded.
 */
using UnityEngine;
using HutongGames.PlayMaker;        //required for all playmaker con

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Unlock scroll in current level
    /// </summary>
    [ActionCategory("Magic/General")]
	[Tooltip("Unlock Scroll in current Level")]
    [HelpUrl("http://wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class UnlockScroll : FsmStateAction
    {
	
		/// <summary>
		/// Execut on enter
		/// </summary>
		public override void OnEnter()
		{
			CollectibleData collectible = GlobalParam.CollectibleList.GetCollectible(GetAssociatedMapName(), 0, CollectibleData.CollectibleType.Scroll);
            bool collected = SaveManager.GetSavedData().collectibleSaveData.IsCollected(collectible);

            // Both conditions must hold, so a level with no scroll defined, or a scroll already
            // collected, awards nothing.
            if (!collected && collectible!=null)
            { 
			    SaveManager.GetSavedData().collectibleSaveData.SetCollected(GetAssociatedMapName(), 0, CollectibleData.CollectibleType.Scroll, false);
			    SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.AddScrollCollectible();
			    PlayerUI.GetPlayerUI().DisplayScrollUnlock();
				
				SingletonNoEdit<AchievementManager>.singleton.CheckAchievementsStatusByName(AchievementName.AllScrolls);
			}
		    Finish();
        }

        string GetAssociatedMapName()
        {
            // Returns string.Empty when the adventure behavior has no current level descriptor.
            return SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor == null ? string.Empty : SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor.levelName;
        }
    }
}
