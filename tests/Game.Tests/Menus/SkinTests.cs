using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Menus
{
    // Job 21: the skin selector spends the save's coins on a skin and selects it for the hero.
    public class SkinTests
    {
        static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go;
        }

        // The skin selector prefab: one hero slot, two skin buttons, a price panel and the confirm window.
        static void BuildSelector(SkinSelectorUI ui)
        {
            GameObject root = ui.gameObject;
            ui.menuRef = Child(root, "Menu");
            ui.menuRef.AddComponent<CanvasGroup>();
            ui.menuRef.SetActive(false);
            ui.PlayerHelphSelect = Child(ui.menuRef, "Help");
            ui.PlayerHelphSelect.AddComponent<Text>();
            ui.PlayerHelphSelect.AddComponent<Localize>();
            ui.firstSkinUnlock = Child(root, "FirstUnlock");
            ui.firstSkinUnlock.AddComponent<CanvasGroup>();
            ui.coinInfoAnimator = Child(root, "Coins").AddComponent<Animator>();
            ui.coinCollectibleText = ui.coinInfoAnimator.gameObject.AddComponent<Text>();
            GameObject cursor = EngineHost.CreatePrefab("Cursor");
            GameObject cursorVisual = Child(cursor, "Visual");
            cursorVisual.AddComponent<Text>();
            Child(cursor, "Icon").AddComponent<Image>();
            ui.playerSelectionPrefab = cursor;
            ui.playerSelectionVisualPrefab = EngineHost.CreatePrefab("CursorVisual");
            GameObject window = EngineHost.CreatePrefab("ConfirmWindow");
            window.AddComponent<InGameConfirmWindow>();
            ui.confirmationWindowPrefab = window;
            GameObject slot = Child(ui.menuRef, "Hero0");
            var hero = new SkinSelectorUI.CharacterDataInfo
            {
                button = slot.AddComponent<Button>(),
                slotPosition = Child(slot, "Slot").transform,
                selectionBackground = Child(slot, "Background"),
                selectionIconPos = Child(slot, "Icon").transform,
            };
            ui.characterData = new[] { hero };
            ui.skinselectionRef = Child(ui.menuRef, "Skins");
            ui.skinButton = new SkinSelectorUI.SkinButtonInfo[2];
            for (int i = 0; i < 2; i++)
            {
                GameObject b = Child(ui.skinselectionRef, "Skin" + i);
                b.AddComponent<Animator>();
                ui.skinButton[i] = new SkinSelectorUI.SkinButtonInfo
                {
                    button = b.AddComponent<Button>(),
                    normal = Child(b, "Normal").AddComponent<Image>(),
                    selected = Child(b, "Selected").AddComponent<Image>(),
                    locked = Child(b, "Locked").AddComponent<Image>(),
                };
            }
            ui.skinPriceRef = Child(ui.skinselectionRef, "Price");
            ui.skinPriceText = ui.skinPriceRef.AddComponent<Text>();
        }

        [Fact]
        public void BuyingASkinIsRefusedWithTooFewCoinsThenSpendsThemAndSelectsIt()
        {
            LoadingWorld.Reset();
            GlobalParam.BuyableList.AllBuyableData = new[]
            {
                new BuyableDataDirectory { Name = "Skins", buyables = new[] { new BuyableData { UniqueName = BuyableList.GetBuyableSkinName(0, 1), cost = 10 } } }
            };
            GameObject heroPrefab = EngineHost.CreatePrefab("Hero0");
            heroPrefab.AddComponent<PlayerControllerCustom>().allSkinData = new[]
            {
                new SkinData { Name = "Normal", skinColor = Color.white },
                new SkinData { Name = "Second", skinColor = Color.red },
            };
            LoadingWorld.Heroes = new[] { heroPrefab };
            GameModeMenu menu = null;
            EngineHost.RegisterScene(LoadingWorld.Menu, () =>
            {
                GameObject canvas = new GameObject("MenuCanvas");
                menu = LoadingWorld.Child<GameModeMenu>(canvas, "GameModeMenu");
                menu.gameModeMenuObject = MenuWorld.AddMenu(canvas.transform, "GameModeButtons", "Adventure");
                menu.cameraTarget = LoadingWorld.Child<CameraTargetEditor>(canvas, "CameraTarget");
            });
            LoadingWorld.Build(LoadingWorld.Menu);
            BuildSelector(LoadingWorld.AddAdditionalMenu<SkinSelectorUI>(AdditionalMenuData.AdditionalMenuType.SkinSelector));
            EngineHost.StepSeconds(6f);
            var save = SaveManager.GetSavedData().savedGameValues;
            save.needToDisplaySkinTutorial = false;
            save.AddCollectedCoins(5);

            menu.LoadSkinSelector();
            EngineHost.Step(3);
            SkinSelectorUI ui = (SkinSelectorUI)LoadingWorld.UI.GetCurrentAdditionalMenu;
            Assert.Equal("5", ui.coinCollectibleText.text);
            ui.ConfirmButtonDown();           // the hero
            ui.SkinChanged(1);                // the locked skin under the cursor shows its price
            Assert.True(ui.skinPriceRef.activeSelf);
            Assert.Equal("10", ui.skinPriceText.text);

            ui.ConfirmButtonDown();           // too few coins: nothing bought, no window
            EngineHost.Step();
            Assert.Null(Object.FindObjectOfType<InGameConfirmWindow>());
            Assert.Equal(0, save.coinsSpendCount);

            save.AddCollectedCoins(20);
            ui.ConfirmButtonDown();
            EngineHost.StepSeconds(0.5f);
            Assert.NotNull(Object.FindObjectOfType<InGameConfirmWindow>());
            MenuWorld.Press("MenuValidate");
            Assert.Equal(10, save.coinsSpendCount);
            Assert.Equal(15, save.GetAvalaibleCoinsCount());
            Assert.True(SaveManager.GetSavedData().buyableSaveData.IsUnlocked(BuyableList.GetBuyableSkinName(0, 1)));
            Assert.Equal(1, save.GetSkinForCharacter(0));
            Assert.Equal("15", ui.coinCollectibleText.text);
        }
    }
}
