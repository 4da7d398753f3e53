/*
 * Builds an AdventureMapSelection menu in code with one world of three levels. The test registers
 * a scene and a first checkpoint for each level, unlocks the second level in the save, and opens
 * the selector from the game mode menu. It then checks which levels are unlocked and enabled,
 * which name term the selected level shows, and that confirming and validating loads that level's
 * scene and writes its scene and checkpoint into the saved game values.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Menus
{
    // Job 9: the adventure map selector shows the levels the save has unlocked and loads the chosen
    // one at its checkpoint.
    public class MapSelectionTests
    {
        /// <summary>
        /// The holder is named after the scene and carries the Animator and the Button. Its
        /// destination is checkpoint 0 with the descriptor scene + "_0", e.g. "MapLevel2_0",
        /// matching the checkpoint entries the test adds to GlobalParam.
        /// </summary>
        static AdventureMapSelection.LevelInfos Level(GameObject parent, string scene)
        {
            GameObject holder = MenuWorld.Child(parent, scene);
            holder.AddComponent<Animator>();
            var info = new AdventureMapSelection.LevelInfos
            {
                Name = scene,
                displayedName = "Levels/" + scene,
                holder = holder,
                button = holder.AddComponent<Button>(),
                graphic = MenuWorld.Child(holder, "Lock"),
                graphicFinished = MenuWorld.Child(holder, "Finished"),
                progressionGroup = MenuWorld.Child(holder, "Progression").AddComponent<CanvasGroup>(),
                destination = new Destination { scene = scene, checkpointID = 0, descriptor = scene + "_0" },
            };
            // The finished graphic gets an Image; the lock graphic stays a bare object.
            info.graphicFinished.AddComponent<Image>();
            return info;
        }

        // The selector prefab: one world of three levels, the cursor, the level panel and the map description.
        internal static void BuildSelector(AdventureMapSelection map)
        {
            GameObject root = map.gameObject;
            GameObject levels = MenuWorld.Child(root, "World1");
            map.allWorldInfos = new[]
            {
                new AdventureMapSelection.WorldInfos
                {
                    displayedName = "Worlds/World1",
                    allLevelsHolder = levels,
                    allLevelsInfos = new[] { Level(levels, "MapLevel1"), Level(levels, "MapLevel2"), Level(levels, "MapLevel3") },
                    levelsCamOffset = new float[3],
                }
            };
            GameObject progression = EngineHost.CreatePrefab("LevelProgression");
            LevelProgressionUI progressionUI = progression.AddComponent<LevelProgressionUI>();
            progressionUI.coinsCompleteInfo = MenuWorld.Child(progression, "Coins");
            progressionUI.scrollCompleteInfo = MenuWorld.Child(progression, "Scrolls");
            progressionUI.rankEmptyInfo = MenuWorld.Child(progression, "NoRank");
            progressionUI.rankCompleteInfo = MenuWorld.Child(progression, "Rank").AddComponent<Image>();
            map.levelProgressionPrefab = progression;
            // Five rank sprite slots, all left null.
            map.rankImageRef = new Sprite[5];
            map.TotalCoinsRef = MenuWorld.Child(root, "TotalCoins").AddComponent<Text>();
            map.TotalScrollRef = MenuWorld.Child(root, "TotalScrolls").AddComponent<Text>();
            map.worldNameTextInfo = MenuWorld.Child(MenuWorld.Child(root, "WorldNamePanel"), "WorldName").AddComponent<Localize>();
            map.levelNameTextInfo = MenuWorld.Child(root, "LevelName").AddComponent<Localize>();
            map.coinsCompleteInfo = MenuWorld.Child(root, "CoinsComplete");
            map.scrollCompleteInfo = MenuWorld.Child(root, "ScrollsComplete");
            map.rankCompleteInfo = MenuWorld.Child(root, "RankComplete").AddComponent<Image>();
            map.mapDescription = MenuWorld.Child(root, "MapDescription");
            // The description panel starts hidden and is checked as shown only after confirm.
            map.mapDescription.SetActive(false);
            map.mapDescriptionMapText = MenuWorld.Child(map.mapDescription, "MapName").AddComponent<Localize>();
            map.selectionCursor = MenuWorld.Child(root, "Cursor");
            GameObject vfx = EngineHost.CreatePrefab("CursorVfx");
            vfx.AddComponent<Animator>();
            map.selectionVFXPrefab = vfx;
            // The cursor VFX prefab is parented under the selection cursor.
            map.selectionVFXParent = map.selectionCursor.transform;
        }

        [Fact]
        public void SelectorOffersTheUnlockedLevelsAndLoadsTheChosenOneAtItsCheckpoint()
        {
            LoadingWorld.Reset();
            foreach (string scene in new[] { "MapLevel1", "MapLevel2", "MapLevel3" })
            {
                // Checkpoints are added after Reset, whose GlobalParam.LoadAll has already run by
                // then.
                GlobalParam.CheckPointsList.checkPoints.Add(new Destination { scene = scene, checkpointID = 0, descriptor = scene + "_0" });
                string name = scene;
                // Each scene builder creates an object named after its scene, e.g.
                // MapLevel2Content, which the end of the test looks for.
                EngineHost.RegisterScene(scene, () => new GameObject(name + "Content"));
            }
            GameModeMenu menu = MenuWorld.BootToGameModeMenu();
            // The selector is registered after the boot, because AddAdditionalMenu appends to the
            // UI that the boot's Build creates.
            BuildSelector(LoadingWorld.AddAdditionalMenu<AdventureMapSelection>(AdditionalMenuData.AdditionalMenuType.MapSelector));
            // The save has the second level open (its first checkpoint reached); the third is still locked.
            SaveManager.GetSavedData().savedCheckPointValues.UnlockCheckPoint(new Destination { scene = "MapLevel2", checkpointID = 0, descriptor = "MapLevel2_0" });

            menu.LoadMapSelector();
            EngineHost.StepSeconds(1.5f);
            AdventureMapSelection map = (AdventureMapSelection)LoadingWorld.UI.GetCurrentAdditionalMenu;
            var infos = map.allWorldInfos[0].allLevelsInfos;
            // The first level is unlocked with no save entry, the second by the unlocked
            // checkpoint, and the third stays locked with its button disabled.
            Assert.True(infos[0].Unlocked);
            Assert.True(infos[1].Unlocked);
            Assert.False(infos[2].Unlocked);
            Assert.True(infos[1].button.enabled);
            Assert.False(infos[2].button.enabled);

            // Selecting a level's holder, then two frames, sets the level name term to that
            // level's displayedName.
            EventSystem.current.SetSelectedGameObject(infos[1].holder);
            EngineHost.Step(2);
            Assert.Equal("Levels/MapLevel2", map.levelNameTextInfo.Term);
            map.OnConfirmButtonDown();
            EngineHost.StepSeconds(0.5f);
            Assert.True(map.mapDescription.activeSelf);
            MenuWorld.Press("MenuValidate");
            // Confirm shows the description and validate starts the load; ten seconds lets the
            // scene load and the menu close.
            EngineHost.StepSeconds(10f);
            Assert.NotNull(GameObject.Find("MapLevel2Content"));
            Assert.Equal("MapLevel2", SaveManager.GetSavedData().savedGameValues.scene);
            Assert.Equal(0, SaveManager.GetSavedData().savedGameValues.checkPointID);
            Assert.False(LoadingWorld.UI.IsInAdditionalMenu);
        }
    }
}
