/*
 * Builds a player UI whose story box has a TextMeshPro text, a typer, a localizer, a portrait and
 * a continue indicator. It also builds a DialogList with one group, "Intro", of two lines tied to
 * localization terms. WithDialogs installs that list and an English source for the two terms, and
 * returns an action that puts the previous list back and removes the source; each test calls it in
 * finally. One test advances lines with A presses. The other runs a timed dialog through an online
 * pause.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using I2.Loc;
using RedBlueGames.Tools.TextTyper;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Level
{
    // Job 26: DialogManager.StartDialog shows the lines in the player UI's story box, typed letter by
    // letter; a validation press finishes the line, the next press goes on, the last line closes it.
    public class DialogTests
    {
        static StoryTextUI StoryBox()
        {
            GameObject ui = new GameObject("PlayerUI");
            // The UI stays inactive until every reference is set, so its components' Awake and
            // OnEnable run with the box fully built.
            ui.SetActive(false);
            PlayerUI playerUI = ui.AddComponent<PlayerUI>();

            GameObject box = new GameObject("StoryText");
            box.transform.SetParent(ui.transform, false);
            box.AddComponent<CanvasGroup>();
            StoryTextUI story = box.AddComponent<StoryTextUI>();
            GameObject scroll = new GameObject("Scroll");
            scroll.transform.SetParent(box.transform, false);
            story.textScrollRect = scroll.AddComponent<ScrollRect>();
            GameObject text = new GameObject("Text");
            text.transform.SetParent(scroll.transform, false);
            story.textMeshProRef = text.AddComponent<TextMeshProUGUI>();
            story.testTextTyper = text.AddComponent<TextTyper>();
            story.textLocalize = text.AddComponent<Localize>();
            story.portraitRef = new GameObject("Portrait");
            story.portraitRef.transform.SetParent(box.transform, false);
            story.portraitRef.AddComponent<Image>();
            GameObject arrow = new GameObject("Continue");
            arrow.transform.SetParent(box.transform, false);
            arrow.AddComponent<CanvasGroup>();
            story.continueIndicatorRef = arrow.AddComponent<Animator>();
            // An empty controller gives the continue indicator's Animator a controller to run.
            story.continueIndicatorRef.runtimeAnimatorController = new RuntimeAnimatorController();
            playerUI.storyTextUI = story;
            ui.SetActive(true);
            return story;
        }

        static DialogList Dialogs()
        {
            DialogList list = ScriptableObject.CreateInstance<DialogList>();
            // No language suffixes are listed.
            list.allSuffix = new LanguageSuffix[0];
            list.AllDialogData = new[]
            {
                new DialogDataDirectory
                {
                    Name = "Intro",
                    dialogGroup = new[]
                    {
                        new DialogData { Name = "Hello", localizeId = "Dialog/Hello", audioEvent = "Dial_Hello", portraitBundleName = "" },
                        new DialogData { Name = "Bye", localizeId = "Dialog/Bye", audioEvent = "", portraitBundleName = "" },
                    },
                },
            };
            list.OnValidate();      // as the asset's loading builds the lookup from its data
            return list;
        }

        // The dialog asset and the English text of its lines, as the boot loads them; what it
        // returns puts both back.
        static System.Action WithDialogs()
        {
            TestWorld.Reset();
            // Global params load only while GlobalGameParam is still null.
            if (GlobalParam.GlobalGameParam == null)
            {
                GlobalParam.LoadAll();
            }
            DialogList before = GlobalParam.DialogList;
            LanguageSourceData source = new LanguageSourceData();
            source.AddLanguage("English", "en");
            // The Hello term's one English text is 11 characters long, which bounds the typing
            // checks below.
            source.AddTerm("Dialog/Hello").Languages = new[] { "Hello there" };
            source.AddTerm("Dialog/Bye").Languages = new[] { "Bye" };
            LocalizationManager.AddSource(source);
            GlobalParam.DialogList = Dialogs();
            return () =>
            {
                GlobalParam.DialogList = before;
                LocalizationManager.RemoveSource(source);
            };
        }

        [Fact]
        public void DialogTypesEachLineAndGoesOnWhenAPlayerValidates()
        {
            System.Action restore = WithDialogs();
            try
            {
                MasterAudio.HostClearLog();
                StoryTextUI story = StoryBox();
                DialogManager manager = new GameObject("DialogManager").AddComponent<DialogManager>();
                EngineHost.Step();

                // The second argument is true here and false in the timed test, where lines
                // advance without a press.
                manager.StartDialog(new[] { "Hello", "Bye" }, true, 1f);
                TMP_Text text = story.textMeshProRef;
                EngineHost.Step(3);
                Assert.True(manager.DialogOnAir());
                Assert.Contains("Hello there", text.text);
                // Three frames in, the full string is in the text, but at most 10 of its 11
                // characters are visible.
                Assert.InRange(text.maxVisibleCharacters, 1, 10);    // still typing
                Assert.Contains(MasterAudio.HostFiredEvents, e => e.customEventName == "Dial_Hello");

                EngineHost.StepSeconds(0.5f);                         // typed out: waits for a press
                Assert.True(text.maxVisibleCharacters >= "Hello there".Length);
                Assert.Contains("Hello there", text.text);

                // Pressing A for one frame and then releasing it makes a single validation.
                ReInput.HostPress(0, (int)Buttons.A);
                EngineHost.Step();
                ReInput.HostRelease(0, (int)Buttons.A);
                EngineHost.StepSeconds(0.3f);
                Assert.Contains("Bye", text.text);
                Assert.True(manager.DialogOnAir());

                ReInput.HostPress(0, (int)Buttons.A);
                EngineHost.Step();
                ReInput.HostRelease(0, (int)Buttons.A);
                EngineHost.StepSeconds(1f);                            // closes and fades out
                Assert.False(manager.DialogOnAir());
                // The story box's CanvasGroup must be fully faded out, to alpha 0.
                Assert.Equal(0f, story.GetComponent<CanvasGroup>().alpha);
            }
            finally
            {
                restore();
            }
        }

        // Online the pause menu leaves time running: a timed dialog holds its line while paused
        // and goes on once the game resumes.
        [Fact]
        public void TimedDialogHoldsItsLineWhileTheGameIsPausedOnline()
        {
            System.Action restore = WithDialogs();
            try
            {
                StoryTextUI story = StoryBox();
                DialogManager manager = new GameObject("DialogManager").AddComponent<DialogManager>();
                EngineHost.Step();
                manager.StartDialog(new[] { "Hello", "Bye" }, false, 1f);
                EngineHost.StepSeconds(0.8f);                         // typed out, the line's time runs

                // isOnline is static and is reset in finally.
                PlayerNetSpawner.isOnline = true;
                PlayerUI.GetPlayerUI().EffectivePausePlayerUI(false);
                // Two seconds pass while paused online, and the first line must still be shown.
                EngineHost.StepSeconds(2f);
                Assert.Contains("Hello there", story.textMeshProRef.text);

                PlayerUI.GetPlayerUI().EffectiveUnPausePlayerUI();
                // Half a second after resuming, the dialog has moved to the second line.
                EngineHost.StepSeconds(0.5f);
                Assert.Contains("Bye", story.textMeshProRef.text);
            }
            finally
            {
                // Resets the static online flag before restoring the dialogs, even when an
                // assertion fails.
                PlayerNetSpawner.isOnline = false;
                restore();
            }
        }
    }
}
