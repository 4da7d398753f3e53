/*
 * This test covers buying a skin with the save's coins. BuildSelector wires a SkinSelectorUI with
 * one hero slot, two skin buttons and a price panel. The test registers one buyable skin costing
 * 10 and starts the save with 5 coins. It opens the selector from the game mode menu, confirms the
 * hero and highlights skin 1. It then confirms twice: first with 5 coins, then with 25, to show
 * the refusal and afterwards the confirm window, the spending and the selection.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Menus
{
    // Job 21: the skin selector spends the save's coins on a skin and selects it for the hero.
    public class SkinTests
    {
        // The skin selector prefab: one hero slot, two skin buttons, a price panel and the confirm window.
        static void BuildSelector(SkinSelectorUI ui)
        {
            GameObject root = ui.gameObject;
            ui.menuRef = MenuWorld.Child(root, "Menu");
            ui.menuRef.AddComponent<CanvasGroup>();
            // The menu starts hidden.
            ui.menuRef.SetActive(false);
            ui.PlayerHelphSelect = MenuWorld.Child(ui.menuRef, "Help");
            ui.PlayerHelphSelect.AddComponent<Text>();
            ui.PlayerHelphSelect.AddComponent<Localize>();
            ui.firstSkinUnlock = MenuWorld.Child(root, "FirstUnlock");
            ui.firstSkinUnlock.AddComponent<CanvasGroup>();
            ui.coinInfoAnimator = MenuWorld.Child(root, "Coins").AddComponent<Animator>();
            ui.coinCollectibleText = ui.coinInfoAnimator.gameObject.AddComponent<Text>();
            // The cursor prefab has a Visual child with a Text and an Icon child with an Image.
            GameObject cursor = EngineHost.CreatePrefab("Cursor");
            GameObject cursorVisual = MenuWorld.Child(cursor, "Visual");
            cursorVisual.AddComponent<Text>();
            MenuWorld.Child(cursor, "Icon").AddComponent<Image>();
            ui.playerSelectionPrefab = cursor;
            ui.playerSelectionVisualPrefab = EngineHost.CreatePrefab("CursorVisual");
            GameObject window = EngineHost.CreatePrefab("ConfirmWindow");
            window.AddComponent<InGameConfirmWindow>();
            ui.confirmationWindowPrefab = window;
            GameObject slot = MenuWorld.Child(ui.menuRef, "Hero0");
            var hero = new SkinSelectorUI.CharacterDataInfo
            {
                button = slot.AddComponent<Button>(),
                slotPosition = MenuWorld.Child(slot, "Slot").transform,
                selectionBackground = MenuWorld.Child(slot, "Background"),
                selectionIconPos = MenuWorld.Child(slot, "Icon").transform,
            };
            ui.characterData = new[] { hero };
            ui.skinselectionRef = MenuWorld.Child(ui.menuRef, "Skins");
            // Two skin buttons, one for each SkinData on the hero prefab.
            ui.skinButton = new SkinSelectorUI.SkinButtonInfo[2];
            for (int i = 0; i < 2; i++)
            {
                GameObject b = MenuWorld.Child(ui.skinselectionRef, "Skin" + i);
                b.AddComponent<Animator>();
                ui.skinButton[i] = new SkinSelectorUI.SkinButtonInfo
                {
                    button = b.AddComponent<Button>(),
                    normal = MenuWorld.Child(b, "Normal").AddComponent<Image>(),
                    selected = MenuWorld.Child(b, "Selected").AddComponent<Image>(),
                    locked = MenuWorld.Child(b, "Locked").AddComponent<Image>(),
                };
            }
            ui.skinPriceRef = MenuWorld.Child(ui.skinselectionRef, "Price");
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
            GameModeMenu menu = MenuWorld.BootToGameModeMenu();
            BuildSelector(LoadingWorld.AddAdditionalMenu<SkinSelectorUI>(AdditionalMenuData.AdditionalMenuType.SkinSelector));
            var save = SaveManager.GetSavedData().savedGameValues;
            save.needToDisplaySkinTutorial = false;
            save.AddCollectedCoins(5);

            menu.LoadSkinSelector();
            EngineHost.Step(3);
            SkinSelectorUI ui = (SkinSelectorUI)LoadingWorld.UI.GetCurrentAdditionalMenu;
            // After three frames the coin text shows the 5 coins already in the save.
            Assert.Equal("5", ui.coinCollectibleText.text);
            ui.ConfirmButtonDown();           // the hero
            ui.SkinChanged(1);                // the locked skin under the cursor shows its price
            Assert.True(ui.skinPriceRef.activeSelf);
            Assert.Equal("10", ui.skinPriceText.text);

            // 5 coins are below the price of 10, so no confirm window appears and coinsSpendCount
            // stays 0.
            ui.ConfirmButtonDown();           // too few coins: nothing bought, no window
            EngineHost.Step();
            Assert.Null(Object.FindObjectOfType<InGameConfirmWindow>());
            Assert.Equal(0, save.coinsSpendCount);

            // The save now holds 5 + 20 = 25 coins, enough for the 10-coin skin, so this confirm
            // opens the window.
            save.AddCollectedCoins(20);
            ui.ConfirmButtonDown();
            EngineHost.StepSeconds(0.5f);
            Assert.NotNull(Object.FindObjectOfType<InGameConfirmWindow>());
            // Validating the window spends 10 of the 25 coins, leaving 15. It unlocks the skin,
            // selects skin 1 for hero 0 and refreshes the coin text.
            MenuWorld.Press("MenuValidate");
            Assert.Equal(10, save.coinsSpendCount);
            Assert.Equal(15, save.GetAvalaibleCoinsCount());
            Assert.True(SaveManager.GetSavedData().buyableSaveData.IsUnlocked(BuyableList.GetBuyableSkinName(0, 1)));
            Assert.Equal(1, save.GetSkinForCharacter(0));
            Assert.Equal("15", ui.coinCollectibleText.text);
        }
    }
}
