using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Players
{
    // Job 20: collecting enough of a bonus type's collectibles unlocks its permanent adventure bonus
    // when the game loads its unlockable list (GlobalParam.LoadAll -> UnlockableList.RefreshUnlocked
    // -> PermanentAdventureBonuses.UnlockBonus).
    public class PermanentBonusTests
    {
        [Fact]
        public void LoadingTheUnlockablesUnlocksTheLifeBonusOnceFourLifeCollectiblesAreCollected()
        {
            TestWorld.Reset();
            GlobalParam.LoadAll();
            Services.ServicesWorld.StartSaveManager();
            // The life bonus that the shipped list's life entry names, and a map's four life collectibles.
            PermanentAdventureBonuses bonuses = GlobalParam.PermanentAdventureBonuses;
            bonuses.allLifeBonuses = new PermanentAdventureBonuses.AdventureBonus[]
            {
                new PermanentAdventureBonuses.AdventureBonus { Name = "Life", totalBonusRatio = 0.25f }
            };
            List<CollectibleData> lifeCollectibles = new List<CollectibleData>();
            for (int i = 0; i < 4; i++)
                lifeCollectibles.Add(new CollectibleData { associatedMap = "Map1", collectibleIndex = i, type = CollectibleData.CollectibleType.Scroll });
            GlobalParam.CollectibleList.AllCollectibleData.subDirectories = new List<CollectibleGroup>
            {
                new CollectibleGroup { Name = bonuses.lifeCollectibleDirectoryName, type = CollectibleData.CollectibleType.Scroll, collectibleMapGroup = new List<CollectibleMapGroup>
                {
                    new CollectibleMapGroup { Name = "Map1", collectibleGroup = lifeCollectibles }
                } }
            };
            CollectibleSaveData save = SaveManager.GetSavedData().CollectibleSaveData;

            for (int i = 0; i < 3; i++)
                save.SetCollected("Map1", i, CollectibleData.CollectibleType.Scroll);
            LoadUnlockables();
            Assert.Equal(3, bonuses.GetUnlockedCollectibleOfTypeCount(PermanentAdventureBonuses.PermanentAdventureBonusType.Life));
            Assert.Equal(0f, PermanentAdventureBonuses.GetMaxUnlockedBonusRatio(PermanentAdventureBonuses.PermanentAdventureBonusType.Life));

            save.SetCollected("Map1", 3, CollectibleData.CollectibleType.Scroll);
            LoadUnlockables();
            Assert.Equal(4, bonuses.GetUnlockedCollectibleOfTypeCount(PermanentAdventureBonuses.PermanentAdventureBonusType.Life));
            Assert.Equal(1, bonuses.GetUnlockedBonusOfTypeCount(PermanentAdventureBonuses.PermanentAdventureBonusType.Life));
            Assert.Equal(0.25f, PermanentAdventureBonuses.GetMaxUnlockedBonusRatio(PermanentAdventureBonuses.PermanentAdventureBonusType.Life));
            Assert.Equal(0f, PermanentAdventureBonuses.GetMaxUnlockedBonusRatio(PermanentAdventureBonuses.PermanentAdventureBonusType.Attack));
        }

        // The shipped unlockable list loads again as on the game's start, over the save as it stands.
        static void LoadUnlockables()
        {
            Object.DestroyImmediate(GlobalParam.UnlockableList);
            GlobalParam.LoadAll();
        }
    }
}
