/*
 * Builds a player UI hint box in code and a one-hint list, then checks hint display from two
 * sources: a trigger zone the player walks into, and a DisplayHint action in a PlayMaker state.
 * WithHints swaps the global hint list and adds a localization source whose term supplies the text
 * the asserts read, then restores both afterwards. HintBox reuses the level's PlayerUI when one
 * exists and registers the box on it, so a test that needs a level must build it before calling
 * HintBox. The last test checks how the list's lookup keeps hints that share a name.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using I2.Loc;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Level
{
    // Job 27: hints shown by a trigger zone (once) or by the level's FSM (for a time) in the player
    // UI's hint box.
    public class HintTests
    {
        /// <summary>
        /// Adds a child with a RectTransform and returns its T. When T is RectTransform itself, the
        /// one just added is returned instead of adding a second.
        /// </summary>
        static T Ui<T>(GameObject parent, string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.AddComponent<RectTransform>();
            return go.GetComponent<T>() != null ? go.GetComponent<T>() : go.AddComponent<T>();
        }

        // The player UI's hint box as the scene holds it.
        static HintTextUI HintBox()
        {
            // The first test's level already has a PlayerUI. The FSM test builds none, so one is
            // made here.
            PlayerUI ui = PlayerUI.GetPlayerUI();
            if (ui == null)
            {
                ui = new GameObject("PlayerUI").AddComponent<PlayerUI>();
            }
            GameObject box = new GameObject("HintBox");
            // Kept inactive so its components do not wake before the references below are set.
            box.SetActive(false);
            box.transform.SetParent(ui.transform, false);
            box.AddComponent<RectTransform>();
            box.AddComponent<CanvasGroup>();
            box.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
            HintTextUI hints = box.AddComponent<HintTextUI>();
            hints.hintText = Ui<Text>(box, "Text");
            hints.hintLocalize = hints.hintText.gameObject.AddComponent<Localize>();
            hints.textSeparator = Ui<RectTransform>(box, "TextSeparator");
            hints.backgroundTransform = Ui<RectTransform>(box, "Background");
            hints.layoutGroup = Ui<HorizontalLayoutGroup>(box, "Layout");
            hints.backGroundDecoLeft = Ui<RectTransform>(box, "DecoLeft").gameObject;
            hints.backGroundDecoRight = Ui<RectTransform>(box, "DecoRight").gameObject;
            hints.hintImg = Ui<ChangeImgDependingOnDevice>(box, "Input");
            hints.hintImg2 = Ui<ChangeImgDependingOnDevice>(box, "Input2");
            hints.separator = Ui<Text>(box, "Separator");
            hints.imageSeparator = Ui<RectTransform>(box, "ImageSeparator");
            hints.hintAnimatedImageObject = Ui<RectTransform>(box, "Animated").gameObject;
            hints.hintAddiotianalImage = Ui<Image>(box, "Image");
            hints.hintAddiotianalImageRight = Ui<Image>(box, "ImageRight");
            hints.prefabFolder = Ui<RectTransform>(box, "Prefabs");
            // Registers the box on the player UI, where the tests expect the hints from both the
            // zone and the FSM to land.
            ui.hintTextUI = hints;
            return hints;
        }

        /// <summary>
        /// One directory, Tutorial, with one hint, Jump. Its message is the term Hint/Jump, and it
        /// has no input glyph and no image.
        /// </summary>
        static HintList Hints()
        {
            HintList list = ScriptableObject.CreateInstance<HintList>();
            list.allHintData = new[]
            {
                new HintDataDirectory
                {
                    Name = "Tutorial",
                    hintGroup = new[]
                    {
                        new Hint { Name = "Jump", localizedMessageToShow = "Hint/Jump", displayInput = false, imageType = Hint.HintImageType.None },
                    },
                },
            };
            list.OnValidate();      // as the asset's loading builds the lookup from its data
            return list;
        }

        static void WithHints(System.Action test)
        {
            // Saved so the finally block can put back the global list even when an assert throws,
            // which keeps this list and this term out of later tests.
            HintList before = GlobalParam.HintList;
            LanguageSourceData source = new LanguageSourceData();
            source.AddLanguage("English", "en");
            // This is the text every Press jump assert expects.
            source.AddTerm("Hint/Jump").Languages = new[] { "Press jump" };
            LocalizationManager.AddSource(source);
            GlobalParam.HintList = Hints();
            try
            {
                test();
            }
            finally
            {
                GlobalParam.HintList = before;
                LocalizationManager.RemoveSource(source);
            }
        }

        [Fact]
        public void HintZoneShowsTheHintWhileThePlayerIsInsideAndOnlyOnce()
        {
            TestWorld.Reset();
            WithHints(() =>
            {
                PlayerControllerCustom player = LevelScene.LevelWithPlayer(new Vector2(0f, 0.05f));
                HintTextUI hints = HintBox();
                GameObject zone = new GameObject("JumpHintZone");
                // With size 3 by 4, the zone spans x 2.5 to 5.5 and y -1 to 3. The player at x 0
                // starts outside it, and x 4 is inside.
                zone.transform.position = new Vector3(4f, 1f, 0f);
                BoxCollider2D box = zone.AddComponent<BoxCollider2D>();
                box.isTrigger = true;
                box.size = new Vector2(3f, 4f);
                zone.AddComponent<HintTrigger>().hintID = "Jump";
                EngineHost.StepSeconds(0.3f);
                Assert.False(hints.HintInProgress);

                player.transform.position = new Vector3(4f, 0.05f, 0f);
                EngineHost.StepSeconds(0.3f);
                Assert.True(hints.HintInProgress);
                Assert.Equal("Press jump", hints.hintText.text);
                Assert.Equal(1f, hints.GetComponent<CanvasGroup>().alpha);

                player.transform.position = new Vector3(-4f, 0.05f, 0f);
                // Leaving the zone ends the hint, and half a second gives the box time to fade to
                // alpha 0.
                EngineHost.StepSeconds(0.5f);
                Assert.False(hints.HintInProgress);
                Assert.Equal(0f, hints.GetComponent<CanvasGroup>().alpha);

                // Re-entering the same zone shows nothing, because the hint fires only once.
                player.transform.position = new Vector3(4f, 0.05f, 0f);
                EngineHost.StepSeconds(0.3f);
                Assert.False(hints.HintInProgress);
            });
        }

        [Fact]
        public void FsmDisplaysTheHintForItsDurationAndIgnoresUnknownHints()
        {
            TestWorld.Reset();
            WithHints(() =>
            {
                HintTextUI hints = HintBox();
                PlayMakerFSM fsm = new GameObject("Tutorial").AddComponent<PlayMakerFSM>();
                fsm.Fsm.AddState("Idle");
                // This id is missing from the list, so sending UNKNOWN must show nothing.
                fsm.Fsm.AddState("Unknown", new DisplayHint { hintID = "NoSuchHint", duration = 1f });
                fsm.Fsm.AddState("Show", new DisplayHint { hintID = "Jump", duration = 1f });
                // Global transitions let both events fire from whatever state is active.
                fsm.Fsm.AddGlobalTransition("UNKNOWN", "Unknown");
                fsm.Fsm.AddGlobalTransition("SHOW", "Show");
                EngineHost.Step();

                fsm.SendEvent("UNKNOWN");
                EngineHost.StepSeconds(0.3f);
                Assert.False(hints.HintInProgress);

                fsm.SendEvent("SHOW");
                EngineHost.StepSeconds(0.3f);
                Assert.True(hints.HintInProgress);
                Assert.Equal("Press jump", hints.hintText.text);
                // 0.3 plus 1.2 seconds puts the check half a second past the 1 second duration,
                // which is enough for the hint to end and its box to fade out.
                EngineHost.StepSeconds(1.2f);
                Assert.False(hints.HintInProgress);
                Assert.Equal(0f, hints.GetComponent<CanvasGroup>().alpha);
            });
        }

        // Three hints of one name (an entry duplicated twice): each is kept under a name of its own.
        [Fact]
        public void ThreeHintsOfOneNameAreAllKept()
        {
            Hint first = new Hint { Name = "Jump" }, second = new Hint { Name = "Jump" }, third = new Hint { Name = "Jump" };
            HintList list = ScriptableObject.CreateInstance<HintList>();
            list.allHintData = new[] { new HintDataDirectory { Name = "Tutorial", hintGroup = new[] { first, second, third } } };
            list.OnValidate();
            // Each repeat of a name gets one more _copy suffix, in list order: the second Jump is
            // found as Jump_copy and the third as Jump_copy_copy.
            Assert.Same(first, list.GetHint("Jump"));
            Assert.Same(second, list.GetHint("Jump_copy"));
            Assert.Same(third, list.GetHint("Jump_copy_copy"));
        }
    }
}
