using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Players
{
    // Job 20: collecting enough of a bonus type's collectibles unlocks its permanent adventure bonus
    // (UnlockableList.RefreshUnlocked -> PermanentAdventureBonuses.UnlockBonus).
    public class PermanentBonusTests
    {
        [Fact]
        public void CollectingTheLifeCollectiblesUnlocksTheLifeBonus()
        {
            TestWorld.Reset();
            GlobalParam.LoadAll();
            Services.ServicesWorld.StartSaveManager();
            PermanentAdventureBonuses bonuses = GlobalParam.PermanentAdventureBonuses;
            PermanentAdventureBonuses.AdventureBonus[] shippedLifeBonuses = bonuses.allLifeBonuses;
            List<CollectibleGroup> shippedDirectories = GlobalParam.CollectibleList.AllCollectibleData.subDirectories;
            try
            {
                Unlock(bonuses);
            }
            finally
            {
                bonuses.allLifeBonuses = shippedLifeBonuses;
                GlobalParam.CollectibleList.AllCollectibleData.subDirectories = shippedDirectories;
            }
        }

        static void Unlock(PermanentAdventureBonuses bonuses)
        {
            bonuses.allLifeBonuses = new PermanentAdventureBonuses.AdventureBonus[]
            {
                new PermanentAdventureBonuses.AdventureBonus { Name = "Life1", totalBonusRatio = 0.25f }
            };
            List<CollectibleData> lifeCollectibles = new List<CollectibleData>
            {
                new CollectibleData { associatedMap = "Map1", collectibleIndex = 0, type = CollectibleData.CollectibleType.Scroll },
                new CollectibleData { associatedMap = "Map1", collectibleIndex = 1, type = CollectibleData.CollectibleType.Scroll },
            };
            GlobalParam.CollectibleList.AllCollectibleData.subDirectories = new List<CollectibleGroup>
            {
                new CollectibleGroup { Name = bonuses.lifeCollectibleDirectoryName, type = CollectibleData.CollectibleType.Scroll, collectibleMapGroup = new List<CollectibleMapGroup>
                {
                    new CollectibleMapGroup { Name = "Map1", collectibleGroup = lifeCollectibles }
                } }
            };
            // The life bonus comes with two life collectibles.
            UnlockableList unlockables = ScriptableObject.CreateInstance<UnlockableList>();
            unlockables.AllUnlockableData = new UnlockableDataDirectory[]
            {
                new UnlockableDataDirectory { Name = "Bonuses", unlockables = new UnlockableData[]
                {
                    new UnlockableData { UniqueName = "LifeUp", type = UnlockableData.UnlockableType.Life,
                        howToUnlock = UnlockableData.UnlockType.AtLeastCountOfCollectibleType,
                        UnlockedByData = new string[] { bonuses.lifeCollectibleDirectoryName, "2" }, whatIsUnlocked = new string[] { "Life1" } }
                } }
            };
            unlockables.OnValidate();
            CollectibleSaveData save = SaveManager.GetSavedData().CollectibleSaveData;

            save.SetCollected("Map1", 0, CollectibleData.CollectibleType.Scroll);
            unlockables.RefreshUnlocked();
            Assert.Equal(1, bonuses.GetUnlockedCollectibleOfTypeCount(PermanentAdventureBonuses.PermanentAdventureBonusType.Life));
            Assert.Equal(0f, PermanentAdventureBonuses.GetMaxUnlockedBonusRatio(PermanentAdventureBonuses.PermanentAdventureBonusType.Life));

            save.SetCollected("Map1", 1, CollectibleData.CollectibleType.Scroll);
            unlockables.RefreshUnlocked();
            Assert.Equal(2, bonuses.GetUnlockedCollectibleOfTypeCount(PermanentAdventureBonuses.PermanentAdventureBonusType.Life));
            Assert.Equal(1, bonuses.GetUnlockedBonusOfTypeCount(PermanentAdventureBonuses.PermanentAdventureBonusType.Life));
            Assert.Equal(0.25f, PermanentAdventureBonuses.GetMaxUnlockedBonusRatio(PermanentAdventureBonuses.PermanentAdventureBonusType.Life));
            Assert.Equal(0f, PermanentAdventureBonuses.GetMaxUnlockedBonusRatio(PermanentAdventureBonuses.PermanentAdventureBonusType.Attack));
        }
    }
}
