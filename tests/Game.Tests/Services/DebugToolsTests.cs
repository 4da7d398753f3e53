/*
 * Covers four debug aids, with a second case for the secret menu. ErrorLogger must copy engine log
 * messages to debugLog.txt beside the data folder while its object lives. SecretMenuCommand must
 * reveal a hidden button after a long hold of the trigger action, place it under a reference
 * button and relink the explicit navigation around it. buildTools must hide its info panel, and
 * MagicUtility's command-line helpers must read the process arguments.
 */
using System;
using System.IO;
using Magic.Helpers;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Services.ServicesWorld;

namespace Services
{
    // Job 37: ErrorLogger's log file, SecretMenuCommand's long press, buildTools' overlay in a release
    // build, and the command-line options read at boot.
    public class DebugToolsTests
    {
        [Fact]
        public void ErrorLoggerCopiesTheLogToItsFileUntilDestroyed()
        {
            ServicesWorld.Reset();
            // The file is deleted first so the lines read at the end come from this run alone.
            string path = Path.GetFullPath(Application.dataPath + "/../debugLog.txt");
            File.Delete(path);
            GameObject logger = new GameObject("ErrorLogger");
            logger.AddComponent<ErrorLogger>();
            // One step lets the logger start before anything is logged.
            EngineHost.Step();

            Debug.Log("level loaded");
            Debug.LogError("Missing sound bus");
            UnityEngine.Object.Destroy(logger);
            EngineHost.Step();
            // Logged after the destroy took effect with a step; the file is expected to hold only
            // the two earlier lines, so this one must not reach it.
            Debug.Log("after the logger");

            string[] lines = File.ReadAllLines(path);
            // Each line holds only the message text, for a log and an error alike, with no type or
            // stack added.
            Assert.Equal(new[] { "level loaded", "Missing sound bus" }, lines);
        }

        /// <summary>
        /// A button under the given parent, or under none when parent is null, with a Text child so
        /// a label can be read back later.
        /// </summary>
        static Button MenuButton(Transform parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent);
            Button button = go.AddComponent<Button>();
            Child<Text>(go, "Text");
            return button;
        }

        [Fact]
        public void HoldingTheSecretButtonRevealsTheHiddenMenuButtonOnce()
        {
            ServicesWorld.Reset();
            GameObject menu = new GameObject("Menu");
            Button above = MenuButton(menu.transform, "Adventure");
            Button below = MenuButton(menu.transform, "Options");
            // Built without a parent, so the assertions below show the reveal moving it under the
            // menu.
            Button hidden = MenuButton(null, "Bonus");
            // Navigation is a struct: it is copied out, changed and assigned back, or the change
            // would be lost.
            Navigation nav = above.navigation;
            nav.mode = Navigation.Mode.Explicit;
            nav.selectOnDown = below;
            above.navigation = nav;
            nav = below.navigation;
            nav.mode = Navigation.Mode.Explicit;
            nav.selectOnUp = above;
            below.navigation = nav;
            SecretMenuCommand secret = menu.AddComponent<SecretMenuCommand>();
            secret.platform = Application.platform;
            secret.triggerButton = RewiredActionTable.Select;
            secret.secretButton = true;
            secret.hiddenButton = hidden;
            secret.referenceButton = above;
            secret.goUnderReference = true;
            EngineHost.Step();
            Assert.False(hidden.gameObject.activeSelf);

            // A short press does nothing.
            ReInput.HostPress(0, RewiredActionTable.Select);
            // Half a second held, then released: shorter than the 1.2 s hold that reveals the
            // button below.
            EngineHost.StepSeconds(0.5f);
            ReInput.HostRelease(0, RewiredActionTable.Select);
            EngineHost.Step(2);
            Assert.False(hidden.gameObject.activeSelf);

            ReInput.HostPress(0, RewiredActionTable.Select);
            EngineHost.StepSeconds(1.2f);

            Assert.True(hidden.gameObject.activeSelf);
            Assert.Same(menu.transform, hidden.transform.parent);
            // Inserted right after the reference: Adventure stays at index 0, Bonus takes 1 and
            // Options moves to 2.
            Assert.Equal(above.transform.GetSiblingIndex() + 1, hidden.transform.GetSiblingIndex());
            // The four links form the chain Adventure, Bonus, Options both ways, in place of the
            // direct link the two old buttons had.
            Assert.Same(hidden, above.navigation.selectOnDown);
            Assert.Same(above, hidden.navigation.selectOnUp);
            Assert.Same(below, hidden.navigation.selectOnDown);
            Assert.Same(hidden, below.navigation.selectOnUp);
        }

        [Fact]
        public void TheDebugOverlayIsHiddenInAReleaseBuild()
        {
            ServicesWorld.Reset();
            GameObject panel = new GameObject("DebugPanel");
            TextMeshProUGUI info = Child<TextMeshProUGUI>(panel, "Info");
            GameObject host = new GameObject("BuildTools");
            // The host is inactive while mainInfo2 is set, so the component starts only once the
            // field is filled.
            host.SetActive(false);
            buildTools tools = host.AddComponent<buildTools>();
            tools.mainInfo2 = info;
            host.SetActive(true);
            EngineHost.Step(2);

            // HideInfos is expected true and the panel that holds mainInfo2 deactivated.
            Assert.True(tools.HideInfos);
            Assert.False(panel.activeSelf);
        }

        [Fact]
        public void CommandLineOptionsAreReadFromTheProcessArguments()
        {
            TestWorld.Reset();
            // The real arguments the host got are read so the expectations below can be built from
            // them.
            string[] args = Environment.GetCommandLineArgs();
            // The test host was started without the game's options: boot keeps its scene list and joins no lobby.
            Assert.Equal(string.Empty, MagicUtility.GetCmdArgument("-skipScene"));
            Assert.False(MagicUtility.IsCmdArgumentSet("+connect_lobby"));
            // An option that is there gives the argument after it.
            Assert.True(MagicUtility.IsCmdArgumentSet(args[0]));
            if (args.Length > 1)
            {
                Assert.Equal(args[1], MagicUtility.GetCmdArgument(args[0]));
            }
        }

        // The bonus level's button goes under the menu's last button, which has no neighbour below:
        // it still shows the level's name and a click sets the level to load.
        [Fact]
        public void TheSecretLevelButtonUnderTheLastButtonSetsItsLevel()
        {
            ServicesWorld.Reset();
            GameObject menu = new GameObject("Menu");
            Button last = MenuButton(menu.transform, "Options");
            // The reference is the menu's only button, so the hidden one has no neighbour to link
            // to below it.
            Button hidden = MenuButton(null, "Bonus");
            GameObject loader = new GameObject("LoadBonus");
            // Inactive, so the load component does not start when added; the test only checks the
            // destination it is handed.
            loader.SetActive(false);
            LoadSceneActivable load = loader.AddComponent<LoadSceneActivable>();
            SecretMenuCommand secret = menu.AddComponent<SecretMenuCommand>();
            secret.platform = Application.platform;
            secret.triggerButton = RewiredActionTable.Select;
            secret.secretButton = true;
            secret.hiddenButton = hidden;
            secret.referenceButton = last;
            secret.goUnderReference = true;
            secret.secretButtonIsLevel = true;
            secret.loadSceneComp = loader;
            Destination bonus = new Destination { scene = "Bonus", checkpointID = 0, descriptor = "Bonus" };
            // Gives the button its label and the destination a click passes to the loader.
            secret.bonusMap = new GameModeMenu.MapToLoad { ButtonText = "Bonus level", destination = bonus };
            EngineHost.Step();

            ReInput.HostPress(0, RewiredActionTable.Select);
            EngineHost.StepSeconds(1.2f);
            // The click is raised straight through onClick rather than through input.
            hidden.onClick.Invoke();

            Assert.True(hidden.gameObject.activeSelf);
            Assert.Same(hidden, last.navigation.selectOnDown);
            Assert.Equal("Bonus level", hidden.GetComponentInChildren<Text>().text);
            // The same instance is expected, not an equal copy: the loader must hold the bonus
            // Destination object itself.
            Assert.Same(bonus, load.checkPointToLoad);
        }
    }
}
