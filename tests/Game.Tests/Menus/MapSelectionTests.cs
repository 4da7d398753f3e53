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
        static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go;
        }

        static AdventureMapSelection.LevelInfos Level(GameObject parent, string scene)
        {
            GameObject holder = Child(parent, scene);
            holder.AddComponent<Animator>();
            var info = new AdventureMapSelection.LevelInfos
            {
                Name = scene,
                displayedName = "Levels/" + scene,
                holder = holder,
                button = holder.AddComponent<Button>(),
                graphic = Child(holder, "Lock"),
                graphicFinished = Child(holder, "Finished"),
                progressionGroup = Child(holder, "Progression").AddComponent<CanvasGroup>(),
                destination = new Destination { scene = scene, checkpointID = 0, descriptor = scene + "_0" },
            };
            info.graphicFinished.AddComponent<Image>();
            return info;
        }

        // The selector prefab: one world of three levels, the cursor, the level panel and the map description.
        internal static void BuildSelector(AdventureMapSelection map)
        {
            GameObject root = map.gameObject;
            GameObject levels = Child(root, "World1");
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
            progressionUI.coinsCompleteInfo = Child(progression, "Coins");
            progressionUI.scrollCompleteInfo = Child(progression, "Scrolls");
            progressionUI.rankEmptyInfo = Child(progression, "NoRank");
            progressionUI.rankCompleteInfo = Child(progression, "Rank").AddComponent<Image>();
            map.levelProgressionPrefab = progression;
            map.rankImageRef = new Sprite[5];
            map.TotalCoinsRef = Child(root, "TotalCoins").AddComponent<Text>();
            map.TotalScrollRef = Child(root, "TotalScrolls").AddComponent<Text>();
            map.worldNameTextInfo = Child(Child(root, "WorldNamePanel"), "WorldName").AddComponent<Localize>();
            map.levelNameTextInfo = Child(root, "LevelName").AddComponent<Localize>();
            map.coinsCompleteInfo = Child(root, "CoinsComplete");
            map.scrollCompleteInfo = Child(root, "ScrollsComplete");
            map.rankCompleteInfo = Child(root, "RankComplete").AddComponent<Image>();
            map.mapDescription = Child(root, "MapDescription");
            map.mapDescription.SetActive(false);
            map.mapDescriptionMapText = Child(map.mapDescription, "MapName").AddComponent<Localize>();
            map.selectionCursor = Child(root, "Cursor");
            GameObject vfx = EngineHost.CreatePrefab("CursorVfx");
            vfx.AddComponent<Animator>();
            map.selectionVFXPrefab = vfx;
            map.selectionVFXParent = map.selectionCursor.transform;
        }

        [Fact]
        public void SelectorOffersTheUnlockedLevelsAndLoadsTheChosenOneAtItsCheckpoint()
        {
            LoadingWorld.Reset();
            foreach (string scene in new[] { "MapLevel1", "MapLevel2", "MapLevel3" })
            {
                GlobalParam.CheckPointsList.checkPoints.Add(new Destination { scene = scene, checkpointID = 0, descriptor = scene + "_0" });
                string name = scene;
                EngineHost.RegisterScene(scene, () => new GameObject(name + "Content"));
            }
            GameModeMenu menu = null;
            EngineHost.RegisterScene(LoadingWorld.Menu, () =>
            {
                GameObject canvas = new GameObject("MenuCanvas");
                menu = LoadingWorld.Child<GameModeMenu>(canvas, "GameModeMenu");
                menu.gameModeMenuObject = MenuWorld.AddMenu(canvas.transform, "GameModeButtons", "Adventure");
                menu.cameraTarget = LoadingWorld.Child<CameraTargetEditor>(canvas, "CameraTarget");
            });
            LoadingWorld.Build(LoadingWorld.Menu);
            BuildSelector(LoadingWorld.AddAdditionalMenu<AdventureMapSelection>(AdditionalMenuData.AdditionalMenuType.MapSelector));
            EngineHost.StepSeconds(6f);
            // The save has the second level open (its first checkpoint reached); the third is still locked.
            SaveManager.GetSavedData().savedCheckPointValues.UnlockCheckPoint(new Destination { scene = "MapLevel2", checkpointID = 0, descriptor = "MapLevel2_0" });

            menu.LoadMapSelector();
            EngineHost.StepSeconds(1.5f);
            AdventureMapSelection map = (AdventureMapSelection)LoadingWorld.UI.GetCurrentAdditionalMenu;
            var infos = map.allWorldInfos[0].allLevelsInfos;
            Assert.True(infos[0].Unlocked);
            Assert.True(infos[1].Unlocked);
            Assert.False(infos[2].Unlocked);
            Assert.True(infos[1].button.enabled);
            Assert.False(infos[2].button.enabled);

            EventSystem.current.SetSelectedGameObject(infos[1].holder);
            EngineHost.Step(2);
            Assert.Equal("Levels/MapLevel2", map.levelNameTextInfo.Term);
            map.OnConfirmButtonDown();
            EngineHost.StepSeconds(0.5f);
            Assert.True(map.mapDescription.activeSelf);
            MenuWorld.Press("MenuValidate");
            EngineHost.StepSeconds(10f);
            Assert.NotNull(GameObject.Find("MapLevel2Content"));
            Assert.Equal("MapLevel2", SaveManager.GetSavedData().savedGameValues.scene);
            Assert.Equal(0, SaveManager.GetSavedData().savedGameValues.checkPointID);
            Assert.False(LoadingWorld.UI.IsInAdditionalMenu);
        }
    }
}
