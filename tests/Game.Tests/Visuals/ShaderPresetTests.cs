/*
 * Each test puts its own preset list into the global GlobalParam.ShaderPresetList and restores the
 * previous list in finally. It builds a Spine material with starting values _Flash 0.2 and _Tint
 * green, then reads the renderer's material after each frame to see the blended result. The first
 * test applies and removes presets through PlayMaker states and calls UpdateBlend directly. The
 * second runs the intermittent-colour coroutine. Both presets and their parameter changes are made
 * without constructors and filled field by field.
 */
using System.Runtime.CompilerServices;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

namespace Visuals
{
    // Job 34: PixelShaderPresets snapshots its material's values for the default preset, blends the
    // presets applied to it (here by the ChangeSpineShaderPreset PlayMaker action, through the
    // skeleton's animation-event handler) over them each frame by priority, an override standing in
    // for a preset, and puts the snapshot back when the last one is removed.
    public class ShaderPresetTests
    {
        [Fact]
        public void AppliedPresetsBlendOverTheStartingValuesAndAreUndone()
        {
            TestWorld.Reset();
            // The list is global, so it is saved here and put back in finally for the other tests.
            PixelShaderPresetsData previous = GlobalParam.ShaderPresetList;
            try
            {
                var list = ScriptableObject.CreateInstance<PixelShaderPresetsData>();
                list.presets = new[]
                {
                    Preset("Normal", 0f, Color.white),
                    Preset("Hit", 1f, Color.red),
                    Preset("BossHit", 0.5f, Color.blue),
                };
                GlobalParam.ShaderPresetList = list;
                Level.LevelScene.Managers();
                var enemy = new GameObject("enemy");
                var go = new GameObject("skeleton");
                go.transform.SetParent(enemy.transform, false);
                // The object stays inactive while its material and override list are set, so that
                // PixelShaderPresets, which is enabled only by SetActive(true), snapshots _Flash
                // 0.2 and a green tint as its default values.
                go.SetActive(false);
                var rend = go.AddComponent<MeshRenderer>();
                var material = new Material(Shader.Find("Spine/Skeleton"));
                material.SetFloat("_Flash", 0.2f);
                material.SetColor("_Tint", Color.green);
                rend.sharedMaterial = material;
                var presets = go.AddComponent<PixelShaderPresets>();
                // A request for "Boss" applies "BossHit" in its place; the list itself has no
                // "Boss" preset.
                presets.overridePresets = new[] { new PixelShaderPresets.OverridePreset { normalPreset = "Boss", overridePreset = "BossHit" } };
                // ChangeSpineShaderPreset reaches PixelShaderPresets through this handler, and the
                // FSM sits on the parent enemy object.
                go.AddComponent<AnimationEventsHandler>().graphics = go.transform;
                go.SetActive(true);
                var fsm = enemy.AddComponent<PlayMakerFSM>();
                fsm.Fsm.AddState("Idle");
                // Hit uses priority 1 and Boss uses priority 2, so Boss blends on top; the Plain
                // state removes both.
                fsm.Fsm.AddState("Hit", Change(enemy, "Hit", 1f, false));
                fsm.Fsm.AddState("Boss", Change(enemy, "Boss", 2f, false));
                fsm.Fsm.AddState("Plain", Change(enemy, "Boss", 1f, true), Change(enemy, "Hit", 1f, true));
                fsm.Fsm.AddGlobalTransition("HIT", "Hit");
                fsm.Fsm.AddGlobalTransition("BOSS", "Boss");
                fsm.Fsm.AddGlobalTransition("PLAIN", "Plain");
                // Two frames let the components start before any event is sent.
                EngineHost.Step(2);

                fsm.SendEvent("HIT");
                EngineHost.Step();
                Assert.Equal(1f, rend.material.GetFloat("_Flash"), 3);
                Assert.Equal(Color.red, rend.material.GetColor("_Tint"));
                // Halving Hit's weight blends from the snapshot: _Flash 0.2 + (1 - 0.2) × 0.5 =
                // 0.6, and the tint moves halfway from green to red.
                presets.UpdateBlend(PixelShaderPresets.SpecialPreset.Hit, 0.5f);
                EngineHost.Step();
                Assert.Equal(0.6f, rend.material.GetFloat("_Flash"), 3);
                Assert.Equal(Color.Lerp(Color.green, Color.red, 0.5f), rend.material.GetColor("_Tint"));

                // Hit keeps its 0.5 weight, and BossHit at full weight is applied over it.
                fsm.SendEvent("BOSS");
                EngineHost.Step();
                // Ordered by priority: half-way to "Hit", then all the way to the override.
                Assert.Equal(0.5f, rend.material.GetFloat("_Flash"), 3);
                // At full weight the override's blue replaces the half-blended tint completely.
                Assert.Equal(Color.blue, rend.material.GetColor("_Tint"));

                fsm.SendEvent("PLAIN");
                EngineHost.Step();
                // With both presets removed, the material returns to the snapshot values of 0.2
                // and green.
                Assert.Equal(0.2f, rend.material.GetFloat("_Flash"), 3);
                Assert.Equal(Color.green, rend.material.GetColor("_Tint"));
            }
            finally
            {
                GlobalParam.ShaderPresetList = previous;
            }
        }

        // A hit flash turns its preset on in the first phase, off in the second, and on again in the
        // third.
        [Fact]
        public void IntermittentFlashAlternatesFromItsFirstPhase()
        {
            TestWorld.Reset();
            PixelShaderPresetsData previous = GlobalParam.ShaderPresetList;
            try
            {
                var list = ScriptableObject.CreateInstance<PixelShaderPresetsData>();
                list.presets = new[] { Preset("Normal", 0f, Color.white), Preset("Hit", 1f, Color.red) };
                GlobalParam.ShaderPresetList = list;
                Level.LevelScene.Managers();
                var go = new GameObject("skeleton");
                go.SetActive(false);
                var rend = go.AddComponent<MeshRenderer>();
                var material = new Material(Shader.Find("Spine/Skeleton"));
                material.SetFloat("_Flash", 0.2f);
                rend.sharedMaterial = material;
                var presets = go.AddComponent<PixelShaderPresets>();
                // An empty array, with no overrides, is set the way a saved component would hold
                // it.
                presets.overridePresets = new PixelShaderPresets.OverridePreset[0];
                go.SetActive(true);
                EngineHost.Step(2);

                // The assertions below sample the flash once in each of the first three phases: on
                // at 1, back to the snapshot value 0.2, then on again.
                presets.StartCoroutine(VelveTec.TordeLinAnimation.IntermitentColors(presets, "Hit", 0.1f, 0.1f, 1f));
                EngineHost.Step(2);
                Assert.Equal(1f, rend.material.GetFloat("_Flash"), 3);
                EngineHost.StepSeconds(0.15f);
                Assert.Equal(0.2f, rend.material.GetFloat("_Flash"), 3);
                EngineHost.StepSeconds(0.15f);
                Assert.Equal(1f, rend.material.GetFloat("_Flash"), 3);
            }
            finally
            {
                GlobalParam.ShaderPresetList = previous;
            }
        }

        // The PlayMaker action that asks the target's animation-event handler to apply or remove a preset.
        private static ChangeSpineShaderPreset Change(GameObject target, string preset, float priority, bool remove)
        {
            // The same builder applies a preset or removes it: resetToNormal true is the removal
            // used by the Plain state.
            return new ChangeSpineShaderPreset
            {
                target = new FsmGameObject { Value = target },
                newPreset = new FsmString { Value = preset },
                priority = priority,
                resetToNormal = remove,
            };
        }

        // A preset as the preset list's asset holds it (its class has only a copy constructor).
        private static PixelShaderPresetsData.Preset Preset(string name, float flash, Color tint)
        {
            // GetUninitializedObject runs no constructor at all, so every field that is not
            // assigned below stays null or zero.
            var preset = (PixelShaderPresetsData.Preset)RuntimeHelpers.GetUninitializedObject(typeof(PixelShaderPresetsData.Preset));
            preset.Name = name;
            // Each preset changes both parameters; the float change leaves its colour at default,
            // and the colour change leaves its float at 0.
            preset.allChanges = new[]
            {
                Change("_Flash", PixelShaderPresetsData.Preset.ParamChanges.ParamType.floatParam, flash, default(Color)),
                Change("_Tint", PixelShaderPresetsData.Preset.ParamChanges.ParamType.ColorParam, 0f, tint),
            };
            return preset;
        }

        private static PixelShaderPresetsData.Preset.ParamChanges Change(string name, PixelShaderPresetsData.Preset.ParamChanges.ParamType type, float f, Color c)
        {
            // The same technique as Preset builds a parameter change without running a
            // constructor.
            var change = (PixelShaderPresetsData.Preset.ParamChanges)RuntimeHelpers.GetUninitializedObject(typeof(PixelShaderPresetsData.Preset.ParamChanges));
            change.Name = name;
            change.paramType = type;
            change.floatParam = f;
            change.colorParam = c;
            return change;
        }
    }
}
