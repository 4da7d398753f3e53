using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Players
{
    // Job 20: collecting four of a bonus type's collectibles unlocks its permanent adventure bonus,
    // which the bonus page shows each time it opens (PermanentAdventureBonusesMenu.RefreshAllGetBonuses
    // -> UnlockableList.RefreshUnlocked -> PermanentAdventureBonuses.UnlockBonus).
    public class PermanentBonusTests
    {
        [Fact]
        public void TheBonusPageOfTheNextRunShowsWhatTheLoadedSaveHasEarned()
        {
            // First run: four life pieces and three power pieces are collected and saved.
            Services.ServicesWorld.Reset();
            string folder = EngineHost.PersistentDataPath;
            AddBonusContent();
            Services.ServicesWorld.StartSaveManager();
            CollectibleSaveData collected = SaveManager.GetSavedData().CollectibleSaveData;
            for (int i = 0; i < 4; i++)
                collected.SetCollected("Life", i, CollectibleData.CollectibleType.Scroll);
            for (int i = 0; i < 3; i++)
                collected.SetCollected("Power", i, CollectibleData.CollectibleType.Coin);
            SaveManager.SaveNormalSave();
            EngineHost.Step(2);

            // Next run: the boot's LoadAll, then the save that SaveManager loads, then the page.
            Services.ServicesWorld.Reset();
            EngineHost.PersistentDataPath = folder;
            AddBonusContent();
            Services.ServicesWorld.StartSaveManager();
            GameObject pageObject = new GameObject("PermanentAdventureBonusesMenu");
            pageObject.SetActive(false);
            PermanentAdventureBonusesMenu page = pageObject.AddComponent<PermanentAdventureBonusesMenu>();
            page.firstSelectedObjets = new GameObject[0];
            page.lifeBonus = Slots(page);
            page.powerBonus = Slots(page);
            page.attackBonus = Slots(page);
            pageObject.SetActive(true);

            Assert.Equal(page.lifeBonus.unlockedColor, page.lifeBonus.allEffectiveBonuses[0].GetComponent<Image>().color);
            Assert.Equal(page.lockedBonusColor, page.powerBonus.allEffectiveBonuses[0].GetComponent<Image>().color);
            Assert.True(page.powerBonus.allQuarters[2].activeSelf);
            Assert.False(page.lifeBonus.allQuarters[0].activeSelf);

            // The fourth power piece, picked up in this run, shows the next time the page opens.
            SaveManager.GetSavedData().CollectibleSaveData.SetCollected("Power", 3, CollectibleData.CollectibleType.Coin);
            pageObject.SetActive(false);
            pageObject.SetActive(true);
            Assert.Equal(page.powerBonus.unlockedColor, page.powerBonus.allEffectiveBonuses[0].GetComponent<Image>().color);
            Assert.Equal(page.lockedBonusColor, page.attackBonus.allEffectiveBonuses[0].GetComponent<Image>().color);
        }

        // The bonuses that the shipped list's entries name, and a map of four pieces in each type's folder.
        static void AddBonusContent()
        {
            PermanentAdventureBonuses bonuses = GlobalParam.PermanentAdventureBonuses;
            bonuses.allLifeBonuses = new[] { new PermanentAdventureBonuses.AdventureBonus { Name = "Life", totalBonusRatio = 0.25f } };
            bonuses.allPowerUpBonuses = new[] { new PermanentAdventureBonuses.AdventureBonus { Name = "PowerUp", totalBonusRatio = 0.25f } };
            bonuses.allAttackBonuses = new[] { new PermanentAdventureBonuses.AdventureBonus { Name = "Attack", totalBonusRatio = 0.25f } };
            GlobalParam.CollectibleList.AllCollectibleData.subDirectories = new List<CollectibleGroup>
            {
                Folder(bonuses.lifeCollectibleDirectoryName, "Life", CollectibleData.CollectibleType.Scroll),
                Folder(bonuses.powerCollectibleDirectoryName, "Power", CollectibleData.CollectibleType.Coin),
                Folder(bonuses.attackCollectibleDirectoryName, "Attack", CollectibleData.CollectibleType.Coin)
            };
        }

        // A collectible is looked up in the first folder of its type, so the two folders with pieces differ in type.
        static CollectibleGroup Folder(string name, string map, CollectibleData.CollectibleType type)
        {
            List<CollectibleData> pieces = new List<CollectibleData>();
            for (int i = 0; i < 4; i++)
                pieces.Add(new CollectibleData { associatedMap = map, collectibleIndex = i, type = type });
            return new CollectibleGroup { Name = name, type = type, collectibleMapGroup = new List<CollectibleMapGroup>
            {
                new CollectibleMapGroup { Name = map, collectibleGroup = pieces }
            } };
        }

        // One bonus slot and its three quarters, as the page's prefab holds them.
        static PermanentAdventureBonusesMenu.PerBonusData Slots(PermanentAdventureBonusesMenu page)
        {
            PermanentAdventureBonusesMenu.PerBonusData data = new PermanentAdventureBonusesMenu.PerBonusData();
            data.allEffectiveBonuses = new[] { Services.ServicesWorld.Child<Image>(page.gameObject, "Bonus").gameObject };
            data.allQuarters = new GameObject[3];
            for (int i = 0; i < 3; i++)
                data.allQuarters[i] = new GameObject("Quarter");
            return data;
        }
    }
}
