/*
 * These tests check which pages the scroll viewer builds from the collectible catalogue and the
 * save. Each test installs a scroll CollectibleDataDirectory in GlobalParam, builds the menu, and
 * wires the viewer's references and a page prefab by hand. It then steps through startup, marks
 * one scroll collected in the save, and opens the viewer. The first test opens it from the game
 * mode menu. The second opens it in unlock mode, setting the source in the callback of
 * EnableAdditionalMenu. Pages are read back from scrollRoot, inactive ones included, and the state
 * of their artwork and lock images tells collected from uncollected.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Menus
{
    // Job 21: the scroll viewer shows one page per scroll, the collected ones unveiled, and the
    // stick turns the pages.
    public class ScrollViewerTests
    {
        /// <summary>
        /// Creates a bare object parented under another, for objects that need no component of
        /// their own.
        /// </summary>
        static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go;
        }

        /// <summary>
        /// A scroll at index 0 of the given map. The SetCollected calls use the same map name,
        /// index 0 and type, so they refer to this entry.
        /// </summary>
        static CollectibleData Scroll(string map)
        {
            return new CollectibleData { associatedMap = map, collectibleIndex = 0, type = CollectibleData.CollectibleType.Scroll };
        }

        [Fact]
        public void ViewerUnveilsTheCollectedScrollsAndTheStickTurnsThePages()
        {
            LoadingWorld.Reset();
            // Two maps with one scroll each. Only Map2's scroll is collected later, so the two
            // pages must come out different.
            var maps = new List<CollectibleMapGroup>
            {
                new CollectibleMapGroup { Name = "Map1", collectibleGroup = new List<CollectibleData> { Scroll("Map1") } },
                new CollectibleMapGroup { Name = "Map2", collectibleGroup = new List<CollectibleData> { Scroll("Map2") } },
            };
            GlobalParam.CollectibleList.AllCollectibleData = new CollectibleDataDirectory
            {
                subDirectories = new List<CollectibleGroup> { new CollectibleGroup { type = CollectibleData.CollectibleType.Scroll, collectibleMapGroup = maps } }
            };
            GameModeMenu menu = null;
            EngineHost.RegisterScene(LoadingWorld.Menu, () =>
            {
                GameObject canvas = new GameObject("MenuCanvas");
                menu = LoadingWorld.Child<GameModeMenu>(canvas, "GameModeMenu");
                menu.gameModeMenuObject = MenuWorld.AddMenu(canvas.transform, "GameModeButtons", "Adventure");
                menu.extraMenu = MenuWorld.AddMenu(canvas.transform, "ExtraButtons", "Scrolls");
                menu.extraMenu.AddComponent<CanvasGroup>();
                menu.userInfoUI = Child(canvas, "UserInfo");
                menu.cameraTarget = LoadingWorld.Child<CameraTargetEditor>(canvas, "CameraTarget");
            });
            LoadingWorld.Build(LoadingWorld.Menu);
            ScrollViewerUI viewer = LoadingWorld.AddAdditionalMenu<ScrollViewerUI>(AdditionalMenuData.AdditionalMenuType.ScrollViewer);
            GameObject root = viewer.gameObject;
            viewer.UICanvas = root.AddComponent<Canvas>();
            viewer.scrollRoot = LoadingWorld.Child<RectTransform>(root, "Pages");
            viewer.zoomLayer = LoadingWorld.Child<RectTransform>(root, "Zoom");
            // The children are created by name and then looked up with transform.Find, so each
            // name has to match one of the Find calls below.
            foreach (string name in new[] { "Help", "Continue", "FirstUnlock", "Background", "Left", "Right" })
            {
                Child(root, name);
            }
            viewer.playerHelpRef = root.transform.Find("Help").gameObject;
            viewer.continuePanelRef = root.transform.Find("Continue").gameObject;
            viewer.firstUnlockMessageRef = root.transform.Find("FirstUnlock").gameObject;
            viewer.backgroundRef = root.transform.Find("Background").gameObject;
            viewer.leftArrowRef = root.transform.Find("Left").gameObject;
            viewer.rightArrowRef = root.transform.Find("Right").gameObject;
            viewer.currentLevelName = LoadingWorld.Child<Localize>(root, "LevelName");
            viewer.currentLevelName.gameObject.AddComponent<CanvasGroup>();
            GameObject page = EngineHost.CreatePrefab("ScrollPage");
            ScrollArtworkPageUI pageUI = page.AddComponent<ScrollArtworkPageUI>();
            pageUI.rectTransform = page.AddComponent<RectTransform>();
            pageUI.background = page.AddComponent<Image>();
            pageUI.artworkImage = Child(page, "Artwork").AddComponent<Image>();
            // The artwork starts hidden in the prefab. An active artwork on a page therefore means
            // the viewer unveiled it.
            pageUI.artworkImage.gameObject.SetActive(false);
            pageUI.unlockImage = Child(page, "Lock").AddComponent<Image>();
            viewer.artworkPagePrefab = page;
            // One world holding Map1 then Map2. The page order and the asserts on pages[0] and
            // pages[1] follow that order.
            viewer.worldList = new[]
            {
                new ScrollViewerUI.WorldInfo
                {
                    scrollList = new[]
                    {
                        new ScrollViewerUI.ScrollInfo { associatedScrollmap = "Map1", levelName = "Levels/Map1" },
                        new ScrollViewerUI.ScrollInfo { associatedScrollmap = "Map2", levelName = "Levels/Map2" },
                    }
                }
            };
            EngineHost.StepSeconds(6f);
            // The scroll is marked collected after startup and before the viewer opens, so the
            // viewer sees it when it builds its pages.
            SaveManager.GetSavedData().collectibleSaveData.SetCollected("Map2", 0, CollectibleData.CollectibleType.Scroll);

            menu.LoadScrollViewer();
            EngineHost.StepSeconds(1.5f);
            ScrollViewerUI open = (ScrollViewerUI)LoadingWorld.UI.GetCurrentAdditionalMenu;
            // The true argument includes inactive pages, so pages the viewer keeps hidden are
            // still counted.
            ScrollArtworkPageUI[] pages = open.scrollRoot.GetComponentsInChildren<ScrollArtworkPageUI>(true);
            Assert.Equal(2, pages.Length);
            // Map1 is not collected, so its artwork stays hidden under the lock image. Map2 shows
            // the reverse.
            Assert.False(pages[0].artworkImage.gameObject.activeSelf);
            Assert.True(pages[0].unlockImage.gameObject.activeSelf);
            Assert.True(pages[1].artworkImage.gameObject.activeSelf);
            Assert.False(pages[1].unlockImage.gameObject.activeSelf);
            // On the first page only the right arrow shows.
            Assert.True(open.rightArrowRef.activeSelf);
            Assert.False(open.leftArrowRef.activeSelf);

            // The stick is held right for a single frame and then released, which makes one page
            // turn. The 0.5 seconds let the move finish.
            Rewired.ReInput.HostSetAxis(0, "Move Horizontal", 1f);
            EngineHost.Step();
            Rewired.ReInput.HostSetAxis(0, "Move Horizontal", 0f);
            EngineHost.StepSeconds(0.5f);
            // The last page: only the left arrow is left, and the collected scroll's level is named.
            Assert.False(open.rightArrowRef.activeSelf);
            Assert.True(open.leftArrowRef.activeSelf);
            Assert.Equal("Levels/Map2", open.currentLevelName.Term);
            // The page row has slid left by more than 600 units to bring the second page into
            // view.
            Assert.True(open.scrollRoot.localPosition.x < -600f);
        }

        // A scroll picked up in a level opens the viewer in unlock mode on that scroll's page alone,
        // the collected scroll unveiled and its level named.
        [Fact]
        public void UnlockModeShowsTheCollectedScrollAndNamesItsLevel()
        {
            LoadingWorld.Reset();
            var maps = new List<CollectibleMapGroup> { new CollectibleMapGroup { Name = "Map1", collectibleGroup = new List<CollectibleData> { Scroll("Map1") } } };
            GlobalParam.CollectibleList.AllCollectibleData = new CollectibleDataDirectory
            {
                subDirectories = new List<CollectibleGroup> { new CollectibleGroup { type = CollectibleData.CollectibleType.Scroll, collectibleMapGroup = maps } }
            };
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            LoadingWorld.Build(LoadingWorld.Menu);
            ScrollViewerUI viewer = LoadingWorld.AddAdditionalMenu<ScrollViewerUI>(AdditionalMenuData.AdditionalMenuType.ScrollViewer);
            GameObject root = viewer.gameObject;
            viewer.UICanvas = root.AddComponent<Canvas>();
            viewer.scrollRoot = LoadingWorld.Child<RectTransform>(root, "Pages");
            viewer.playerHelpRef = Child(root, "Help");
            viewer.continuePanelRef = Child(root, "Continue");
            viewer.firstUnlockMessageRef = Child(root, "FirstUnlock");
            viewer.backgroundRef = Child(root, "Background");
            viewer.leftArrowRef = Child(root, "Left");
            viewer.rightArrowRef = Child(root, "Right");
            viewer.currentLevelName = LoadingWorld.Child<Localize>(root, "LevelName");
            viewer.currentLevelName.gameObject.AddComponent<CanvasGroup>();
            // Only this unlock-mode test gives the viewer a PlayMakerFSM.
            viewer.fsmRef = root.AddComponent<PlayMakerFSM>();
            GameObject page = EngineHost.CreatePrefab("UnlockedScrollPage");
            ScrollArtworkPageUI pageUI = page.AddComponent<ScrollArtworkPageUI>();
            pageUI.rectTransform = page.AddComponent<RectTransform>();
            pageUI.artworkImage = Child(page, "Artwork").AddComponent<Image>();
            pageUI.artworkImage.gameObject.SetActive(false);
            // Unlock mode uses artworkUnlockedPagePrefab, so artworkPagePrefab is left unset here.
            viewer.artworkUnlockedPagePrefab = page;
            viewer.worldList = new[]
            {
                new ScrollViewerUI.WorldInfo { scrollList = new[] { new ScrollViewerUI.ScrollInfo { associatedScrollmap = "Map1", levelName = "Levels/Map1" } } }
            };
            EngineHost.StepSeconds(6f);
            SaveManager.GetSavedData().collectibleSaveData.SetCollected("Map1", 0, CollectibleData.CollectibleType.Scroll);

            // The callback runs as the viewer opens. It sets the source to UnlockScroll and names
            // the scroll's map before the pages are checked after the 0.5-second step.
            LoadingWorld.UI.EnableAdditionalMenu(AdditionalMenuData.AdditionalMenuType.ScrollViewer, false, false, false, () =>
            {
                ScrollViewerUI opening = (ScrollViewerUI)LoadingWorld.UI.GetCurrentAdditionalMenu;
                opening.OpenMenuFrom = ScrollViewerUI.MenuSource.UnlockScroll;
                opening.scrollToUnlock = "Map1";
            });
            EngineHost.StepSeconds(0.5f);
            ScrollViewerUI open = (ScrollViewerUI)LoadingWorld.UI.GetCurrentAdditionalMenu;
            ScrollArtworkPageUI[] pages = open.scrollRoot.GetComponentsInChildren<ScrollArtworkPageUI>(true);
            // Only the page of the scroll named in scrollToUnlock is built.
            Assert.Single(pages);
            Assert.True(pages[0].artworkImage.gameObject.activeSelf);
            Assert.Equal("Levels/Map1", open.currentLevelName.Term);
        }
    }
}
