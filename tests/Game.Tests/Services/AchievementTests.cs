/*
 * Tests achievements built from a coin-count condition. AddCoinAchievement registers an entry
 * under SC1Complete in the global list. The first test clears the platform and manager init flags
 * by name so Init runs fresh, then checks the condition and unlock paths without Steam. The second
 * test checks which entry wins when a name repeats.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Services
{
    // Job 23: AchievementManager.Init builds the manager with AchievementCheckerPc; conditions are
    // checked against the save, and with no Steam nothing is recorded as done or sent.
    public class AchievementTests
    {
        /// <summary>
        /// Each call adds a new group holding one SC1Complete entry named "Coins", so two calls
        /// give duplicate names.
        /// </summary>
        static AchievementData AddCoinAchievement(int coins)
        {
            CoinPickUpAchievement condition = ScriptableObject.CreateInstance<CoinPickUpAchievement>();
            condition.NumberOfCoinCollected = coins;
            AchievementData data = new AchievementData
            {
                achievementName = AchievementName.SC1Complete,
                uniqueName = "Coins",
                idPerPlatform = new PerPlatformID { steamID = "ACH_COINS" },
                achievement = condition
            };
            GlobalParam.AchievementList.AllAchievementData.subDirectories.Add(
                new AchievementGroup { Name = "Test", achievementGroup = new List<AchievementData> { data } });
            // Called after the add so the list's name lookup includes the new entry.
            GlobalParam.AchievementList.OnValidate();
            return data;
        }

        [Fact]
        public void WithoutSteamAMetConditionIsNeitherRecordedNorSent()
        {
            ServicesWorld.Reset();
            ServicesWorld.SetStatic(typeof(PlatformManager), "initDone", false);
            ServicesWorld.SetStatic(typeof(AchievementManager), "initDone", false);
            ServicesWorld.SetStatic(typeof(AchievementManager), "achievementCheckOk", false);
            ServicesWorld.StartSaveManager();
            AchievementData coins = AddCoinAchievement(300);

            AchievementManager.Init();
            EngineHost.Step(5);
            Assert.NotNull(GameObject.Find("AchievementManager").GetComponent<AchievementCheckerPc>());

            // The condition reads the save: 150 coins held is half way, 300 meets it.
            SaveManager.GetSavedData().savedGameValues.coinsCount = 150;
            Assert.False(coins.achievement.CheckIsCompleted());
            // Progression is 150 of 300 coins, which is 50.
            Assert.Equal(50, coins.achievement.GetProgression());
            SaveManager.GetSavedData().savedGameValues.coinsCount = 300;
            Assert.True(coins.achievement.CheckIsCompleted());

            AchievementManager.singleton.CheckAllAchievementsStatus();
            AchievementManager.singleton.CheckAchievementsStatusByName(AchievementName.SC1Complete);
            AchievementManager.Unlock(coins);
            bool? sent = null;
            // The callback records whether the platform send worked; without Steam it is expected
            // to get false.
            AchievementManager.Current.Unlock(coins, ok => sent = ok);
            EngineHost.Step(5);

            AchievementSaveData saved = SaveManager.GetSavedData().AchievementSaveData;
            // Neither the static Unlock nor the platform Unlock leaves a done or sent mark in the
            // save.
            Assert.False(saved.IsDone(coins));
            Assert.False(saved.IsSent(coins));
            Assert.False(sent);
        }

        [Fact]
        public void TwoEntriesOfOneNameBuildTheLookupWithTheFirst()
        {
            ServicesWorld.Reset();
            AchievementData first = AddCoinAchievement(300);
            AchievementData second = AddCoinAchievement(500);

            // With two entries of one name, the lookup returns the first added (the 300-coin one).
            // The second entry still exists unchanged.
            Assert.Same(first, GlobalParam.AchievementList.GetAchievement(AchievementName.SC1Complete));
            Assert.Equal("Coins", second.uniqueName);
        }
    }
}
