/*
 * Sets up a coin trigger and a matching entry in the global collectible list, then runs the hero
 * through the coin. The test checks that the save's coin count goes from 0 to 1, that the entry is
 * marked collected, and that the coin object is gone or inactive afterwards. The save manager is
 * started before the save is read.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;
using Xunit;

namespace Players
{
    // Job 20: a coin picked up by a player goes into the save.
    public class CollectibleTests
    {
        [Fact]
        public void PlayerRunningThroughACoinCollectsItIntoTheSave()
        {
            TestWorld.Reset();
            GameObject hero = PlayerBuilder.PlayerPrefab();
            PlayerBuilder.Level(hero);
            Services.ServicesWorld.StartSaveManager();
            PlayerBuilder.Ground(0f);
            // The collectible list names this map's coin 3 (the current map has no level descriptor: "").
            CollectibleData data = new CollectibleData { associatedMap = "", collectibleIndex = 3, type = CollectibleData.CollectibleType.Coin };
            // The list is replaced with one group and one map group named "", so that map "" and
            // index 3 resolve to the data object that IsCollected is later checked against.
            GlobalParam.CollectibleList.AllCollectibleData.subDirectories = new List<CollectibleGroup>
            {
                new CollectibleGroup { Name = "Coins", type = CollectibleData.CollectibleType.Coin, collectibleMapGroup = new List<CollectibleMapGroup>
                {
                    new CollectibleMapGroup { Name = "", collectibleGroup = new List<CollectibleData> { data } }
                } }
            };
            GameObject coinGo = new GameObject("Coin");
            // The coin stays inactive while it is built, so its enable-time setup only runs once
            // the collider, type, index and mask are all set.
            coinGo.SetActive(false);
            coinGo.transform.position = new Vector3(3f, 1f, 0f);
            coinGo.AddComponent<CircleCollider2D>().isTrigger = true;
            CoinCollectible coin = coinGo.AddComponent<CoinCollectible>();
            PlayerBuilder.FillSerialized(coin, 0);
            coin.type = CoinCollectible.CollectibleType.Coin;
            coin.index = 3;
            // The mask holds only the Player layer, so only a body on that layer triggers the
            // pickup.
            coin.layerMask = 1 << LayerMask.NameToLayer("Player");
            coinGo.SetActive(true);
            PlayerControllerCustom pc = PlayerBuilder.Player(hero, new Vector2(0f, 0.05f));
            EngineHost.Step(2);
            EventManager.SendMessage(null, CustomMessage.AllScenesLoaded);
            EngineHost.StepSeconds(0.5f);
            AllSavedData save = SaveManager.GetSavedData();
            // Baseline before the run: no coins counted and the entry not yet collected.
            Assert.Equal(0, save.savedGameValues.coinsCount);
            Assert.False(save.collectibleSaveData.IsCollected(data));

            Rewired.ReInput.HostSetAxis(0, "Move Horizontal", 1f);
            // One second of full right input from x=0 has to carry the hero past the coin at x=3;
            // the assertion below checks that it did.
            EngineHost.StepSeconds(1f);
            Rewired.ReInput.HostSetAxis(0, "Move Horizontal", 0f);
            Assert.True(pc.transform.position.x > 3f, "ran through the coin");
            Assert.Equal(1, save.savedGameValues.coinsCount);
            Assert.True(save.collectibleSaveData.IsCollected(data));
            // The coin passes if it was destroyed (null) or only deactivated.
            Assert.False(coinGo != null && coinGo.activeInHierarchy, "the picked coin went back to its pool");
        }
    }
}
