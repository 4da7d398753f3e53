using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Magic.Helpers;

/// <summary>
/// Handle Shader Preset changes on the object it's attached to
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
public class PixelShaderPresets : MonoBehaviour {
    /// <summary>
    /// Class to check if it needs to override a preset
    /// </summary>
    [Serializable]
    public class OverridePreset {
        /// <summary>
        /// Name matched against the requested preset name; only the first matching entry is used.
        /// </summary>
        public string normalPreset;
        public string overridePreset;
    }
    [Header("Overrides")]
    public OverridePreset[] overridePresets;

    /// <summary>
    /// Optional second renderer that receives every value written to the main mesh; it is never
    /// read from.
    /// </summary>
    public MeshRenderer additionnalMeshRender;
    
    /// <summary>
    /// The meshrenderer this gameobject has
    /// </summary>
    private MeshRenderer mesh;

    /// <summary>
    /// Class PresetToApply - Store informations about the preset applying
    /// </summary>
    public class PresetToApply {
        public PixelShaderPresetsData.Preset preset;
        public float priority;
        public float blend;
    }

    /// <summary>
    /// Name of the default preset
    /// </summary>
    [CustomToolTip("Need at least one preset. Names are required. \n Use ChangeSkeletonShaderPreset event in animation to change preset \n Use ChangeSpineShaderPreset in Playmaker to change preset", 20)]
    public string defaultPresetName = "Normal";

    /// <summary>
    /// Stores the initial preset (if changing, change it on the mesh)
    /// When no more presets are applying, this will be used to reset all shader params to its initial states
    /// </summary>
    private PixelShaderPresetsData.Preset initialPreset;

    /// <summary>
    /// Tell us if nothing needs to be done 
    /// </summary>
    private bool nothingToDo = false;

    /// <summary>
    /// The list of all presets applying to the mesh
    /// </summary>
    private List<PresetToApply> allPresetsToApply = new List<PresetToApply>();

    /// <summary>
    /// Reusable entries for the presets applying to the mesh
    /// </summary>
    private PresetToApply[] buffer = new PresetToApply[3];

    /// <summary>
    /// The current preset (different from parameters of the mesh) - It's just the combination of buffers from allPresetsToApply
    /// </summary>
    private PixelShaderPresetsData.Preset currentPreset;

    /// <summary>
    /// Represents the current position in the buffer
    /// </summary>
    private int currentPresetBufferIndex = 0;

    /// <summary>
    /// Enum with special preset names
    /// </summary>
    public enum SpecialPreset {
        Hit,
        Invisible
    }

    /// <summary>
    /// Params that should not beeen changed from the shader (for example : a param used for bow to striclty follow the player - add more if needed).
    /// </summary>
    public string[] noChanges = new string[] { "_IdColor" };

    /// <summary>
    /// On Start, get the initial preset name (and not values contained on the shader)
    /// </summary>
    private void Start() {
        mesh = GetComponent<MeshRenderer>();
        // Runs on the global manager so the wait continues even if this object's own coroutines
        // are stopped; Update skips all work until initialPreset is set.
        SingletonMagic<GlobalGameplayManager>.singleton.StartCoroutine(GetInitialMat());
		// Entries are created once and recycled by ApplyChange, so usually no allocation happens
		// per applied preset.
		for (int i = 0 ; i < buffer.Length ; i++)
		{
			buffer[i] = new PresetToApply();
		}
    }

    /// <summary>
    /// Get the initial mat parameters
    /// </summary>
    /// <returns></returns>
    IEnumerator GetInitialMat() {
        // Reading values needs a material; without this wait GetChange could read from a renderer
        // with none assigned.
        yield return new WaitUntil(() => mesh.sharedMaterial != null);
        // Snapshots the mesh's current values for the default preset's parameter names, so a reset
        // returns to the starting look, not to the asset values.
        initialPreset = GetChange(GetPresetWithName(defaultPresetName));
        // A separate copy, because blending writes into currentPreset every frame and must not
        // alter the snapshot.
        currentPreset = new PixelShaderPresetsData.Preset(initialPreset);
    }

    /// <summary>
    /// Copy values to other values
    /// </summary>
    /// <param name="from">copy values from these</param>
    /// <param name="to">copy to these</param>
    void CopyValuesTo(PixelShaderPresetsData.Preset from, PixelShaderPresetsData.Preset to) {
        for (int i = 0; i < from.allChanges.Length; i++) {
            for (int j = 0; j < to.allChanges.Length; j++) {
                // Matching is by parameter name; names present in only one of the two presets are
                // left unchanged.
                if (from.allChanges[i].Name == to.allChanges [j].Name) {
                    AffectType(from.allChanges[i], to.allChanges[j]);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Copy the param value depending its type
    /// </summary>
    /// <param name="from">copy value from this</param>
    /// <param name="to">copy value to this</param>
    void AffectType(PixelShaderPresetsData.Preset.ParamChanges from, PixelShaderPresetsData.Preset.ParamChanges to) {
        switch (from.paramType) {
            case PixelShaderPresetsData.Preset.ParamChanges.ParamType.floatParam:
                to.floatParam = from.floatParam;
                break;
            case PixelShaderPresetsData.Preset.ParamChanges.ParamType.ColorParam:
                to.colorParam = from.colorParam;
                break;
            case PixelShaderPresetsData.Preset.ParamChanges.ParamType.Texture:
                to.textParam = from.textParam;
                break;
            case PixelShaderPresetsData.Preset.ParamChanges.ParamType.Vector4Param:
                to.vector4Param = from.vector4Param;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Starts a coroutine that calls in loop UpdateBlend of the preset
    /// </summary>
    /// <param name="preset">Name of the preset</param>
    /// <param name="time">Time of the transition betwenn the min and max</param>
    /// <param name="min">Minimum blender value</param>
    /// <param name="max">Maximum blender value</param>
    /// <param name="removeWhenZero">If it needs to remove the preset when done - default : true</param>
    /// <returns></returns>
    public Coroutine BlendPresetValueDuringTime(string preset, float time = 1.0f, float min = 0.0f, float max = 1.0f, bool removeWhenZero = true) {
        return StartCoroutine(BlendDuringTime(preset, time, min, max, removeWhenZero));
    }

    /// <summary>
    /// Coroutine that calls in loop UpdateBlend of the preset
    /// </summary>
    /// <param name="preset">Name of the preset</param>
    /// <param name="time">Time of the transition betwenn the min and max</param>
    /// <param name="min">Minimum blender value</param>
    /// <param name="max">Maximum blender value</param>
    /// <param name="removeWhenZero">If it needs to remove the preset when done - default : true</param>
    /// <returns></returns>
    private IEnumerator BlendDuringTime(string preset, float time = 1.0f, float min = 0.0f, float max = 1.0f, bool removeWhenZero = true) {
        float maxTime = time;
        float currentTime = 0.0f;
        // Example: time 0.5 and min 0, max 1 gives blend 0 on the first frame, about 0.5 after
        // 0.25 s, then an exact max after the loop. With time 0 the loop never runs and max is set
        // at once.
        while(currentTime < maxTime) {
            UpdateBlend(preset, Mathf.Lerp(min, max, currentTime / maxTime));
            currentTime += Time.deltaTime;
            yield return null;
        }
        // Sets the end value exactly, since the last frame inside the loop stops short of max.
        UpdateBlend(preset, max);
        // Only a fade that ends at zero removes the preset; a fade up leaves it active.
        if (removeWhenZero && max == 0.0f) {
            RemoveChanges(preset);
        }
    }

    /// <summary>
    /// Return a preset object from its name, GetChange is advised to use
    /// </summary>
    /// <param name="presetName">Name of the preset to get</param>
    /// <returns></returns>
    public PixelShaderPresetsData.Preset GetPresetWithName(string presetName) {
        // Linear search of the global list by exact name; the first match wins and an unknown name
        // gives null.
        for (int i = 0; i < GlobalParam.ShaderPresetList.presets.Length; i++) {
            if (GlobalParam.ShaderPresetList.presets[i].Name == presetName) {
                return GlobalParam.ShaderPresetList.presets[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Reset shader to default values (based on initialPreset)
    /// </summary>
    public void ResetToDefault() {
        RemoveAllChanges();
        // Writes the snapshot straight away rather than waiting for Update to notice the empty
        // list.
        ApplyChange(initialPreset);
    }

    /// <summary>
    /// Check if this preset needs to be replaced by another (First item in the array to priotize)
    /// </summary>
    /// <param name="name"></param>
    /// <returns>The same preset or another</returns>
    public string CheckOverridePreset(string name) {
        // Only one level of override is followed: an override name that is itself overridden is
        // not replaced again.
        for (int i = 0; i < overridePresets.Length; i++) {
            if (overridePresets[i].normalPreset == name) {
                name = overridePresets[i].overridePreset;
                break;
            }
        }
        return name;
    }
   
    /// <summary>
    /// Apply changes from the presetName
    /// </summary>
    /// <param name="presetName">Name of the preset</param>
    /// <param name="priority">The higher it is the more it is prioritized</param>
    /// <param name="blend">The blend value of the preset</param>
    public void ApplyChange(string presetName, float priority = 1.0f, float blend = 1.0f) {
        // The override is resolved before lookup, so the stored entry carries the override's name.
        presetName = CheckOverridePreset(presetName);
        
        PixelShaderPresetsData.Preset preset = GetPresetWithName(presetName);
        if (preset != null) {
            bool alreadyContains = false;
            for (int a = 0; a < allPresetsToApply.Count; a++)
            {
                if (allPresetsToApply[a].preset.Name == presetName)
                {
                    alreadyContains = true;
                    break;
                }
            }
            // A preset already active is not added again and keeps its existing priority and
            // blend; use UpdateBlend to change it.
            if (!alreadyContains)
            {
                // Only three entries are recycled in turn: an entry still in the list is replaced by
                // a new one so that preset's data is kept.
                if (allPresetsToApply.Contains(buffer[currentPresetBufferIndex])) {
                    buffer[currentPresetBufferIndex] = new PresetToApply();
                }
                buffer[currentPresetBufferIndex].preset = preset;
                buffer[currentPresetBufferIndex].priority = priority;
                buffer[currentPresetBufferIndex].blend = blend;
				allPresetsToApply.Add(buffer[currentPresetBufferIndex]);
				currentPresetBufferIndex = (currentPresetBufferIndex + 1) % buffer.Length;
			}
		}
	}

    /// <summary>
    /// Apply changes, but use a special preset enum instead of preset names
    /// </summary>
    /// <param name="specialPreset"></param>
    /// <param name="priority"></param>
    /// <param name="blend"></param>
    public void ApplyChange(SpecialPreset specialPreset, float priority = 1.0f, float blend = 1.0f) {
        ApplyChange(SpecialPresetToName(specialPreset), priority, blend);
    }
	

    /// <summary>
    /// Blend the preset to wanted blend value
    /// </summary>
    /// <param name="presetName">Name of the preset</param>
    /// <param name="blend">Blend value wanted of the desired preset</param>
    public void UpdateBlend(string presetName, float blend) {
        PresetToApply toChange = null;
        // Resolved the same way as in ApplyChange so the stored name is found.
        presetName = CheckOverridePreset(presetName);
        for (int i = 0; i < allPresetsToApply.Count; i++) {
            if (allPresetsToApply[i].preset.Name == presetName) {
                toChange = allPresetsToApply[i];
                break;
            }
        }
        if (toChange != null) {
            toChange.blend = blend;
        }
    }

    /// <summary>
    /// Same as blend preset but use special preset type instead
    /// </summary>
    /// <param name="specialPreset"></param>
    /// <param name="blend"></param>
    public void UpdateBlend(SpecialPreset specialPreset, float blend = 1.0f) {
        UpdateBlend(SpecialPresetToName(specialPreset), blend);
    }

    /// <summary>
    /// Remove any shader changes previously applied
    /// </summary>
    public void RemoveAllChanges() {
        allPresetsToApply.Clear();
    }

    /// <summary>
    /// Remove a specific shader change that was previously applied
    /// </summary>
    /// <param name="presetName">Name of the preset</param>
    public void RemoveChanges(string presetName) {
        if (allPresetsToApply == null || allPresetsToApply.Count == 0)
            return;

        // Resolved the same way as in ApplyChange so removal finds the name that was stored.
        presetName = CheckOverridePreset(presetName);
        for (int i = 0; i < allPresetsToApply.Count; i++) {
            if (allPresetsToApply[i].preset.Name.Equals(presetName)) {
                allPresetsToApply.RemoveAt(i);
                // Steps back after RemoveAt so the element shifted into index i is still checked.
                i--;
            }
        }
    }

    /// <summary>
    /// Same as remove preset but use special preset type instead
    /// </summary>
    /// <param name="specialPreset"></param>
    public void RemoveChanges(SpecialPreset specialPreset) {
        RemoveChanges(SpecialPresetToName(specialPreset));
    }
	
    /// <summary>
    /// Apply changes to the mesh
    /// </summary>
    /// <param name="preset">The preset to apply changes to mesh</param>
    void ApplyChange(PixelShaderPresetsData.Preset preset) {
        if (preset == null) {
            return;
        }
        for (int i = 0; i < preset.allChanges.Length; i++) {
            // Listed names are never written, so values other code drives on the material are left
            // as they are.
            if (noChanges.ContainsCustom(preset.allChanges[i].Name)) {
                continue;
            }
            switch (preset.allChanges[i].paramType) {
                case PixelShaderPresetsData.Preset.ParamChanges.ParamType.floatParam:
                    // Accessing .material gives this renderer its own material instance, so
                    // changes do not spread to other objects sharing the asset.
                    mesh.material.SetFloat(preset.allChanges[i].Name, preset.allChanges[i].floatParam);
                    if (additionnalMeshRender != null) additionnalMeshRender.material.SetFloat(preset.allChanges [i].Name, preset.allChanges [i].floatParam);
                    break;
                case PixelShaderPresetsData.Preset.ParamChanges.ParamType.ColorParam:
                    mesh.material.SetColor(preset.allChanges[i].Name, preset.allChanges[i].colorParam);
                    if (additionnalMeshRender != null) additionnalMeshRender.material.SetColor(preset.allChanges[i].Name, preset.allChanges[i].colorParam);
                    break;
                case PixelShaderPresetsData.Preset.ParamChanges.ParamType.Texture:
                    mesh.material.SetTexture(preset.allChanges[i].Name, preset.allChanges[i].textParam);
                    if (additionnalMeshRender != null) additionnalMeshRender.material.SetTexture(preset.allChanges [i].Name, preset.allChanges [i].textParam);
                    break;
                case PixelShaderPresetsData.Preset.ParamChanges.ParamType.Vector4Param:
                    mesh.material.SetVector(preset.allChanges[i].Name, preset.allChanges[i].vector4Param);
                    if (additionnalMeshRender != null) additionnalMeshRender.material.SetVector(preset.allChanges [i].Name, preset.allChanges [i].vector4Param);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Get current mesh parameters based on a preset model, and returns the model with all changes taken from the mesh
    /// So, you just need to change the model param, call applyChange, and the mesh will be updated
    /// 
	/// Please use this to take data and change it instead of directly modifying a preset.
    /// </summary>
    /// <param name="model">The model to use</param>
    /// <returns>Mesh parameter of the model</returns>
    public PixelShaderPresetsData.Preset GetChange(PixelShaderPresetsData.Preset model) {
        // Works on a copy so the preset from the shared list keeps its asset values.
        PixelShaderPresetsData.Preset returnPreset = new PixelShaderPresetsData.Preset(model);
        for (int i = 0; i < returnPreset.allChanges.Length; i++) {
            if (noChanges.ContainsCustom(returnPreset.allChanges[i].Name)) {
                continue;
            }

            switch (returnPreset.allChanges[i].paramType) {
                case PixelShaderPresetsData.Preset.ParamChanges.ParamType.floatParam:
                    // Overwrites the model's value with what the material holds now; the model
                    // only supplies names and types.
                    returnPreset.allChanges[i].floatParam = mesh.material.GetFloat(returnPreset.allChanges[i].Name);
                    break;
                case PixelShaderPresetsData.Preset.ParamChanges.ParamType.ColorParam:
                    returnPreset.allChanges[i].colorParam = mesh.material.GetColor(returnPreset.allChanges[i].Name);
                    break;
                case PixelShaderPresetsData.Preset.ParamChanges.ParamType.Texture:
                    returnPreset.allChanges[i].textParam = mesh.material.GetTexture(returnPreset.allChanges[i].Name);
                    break;
                case PixelShaderPresetsData.Preset.ParamChanges.ParamType.Vector4Param:
                    returnPreset.allChanges[i].vector4Param = mesh.material.GetVector(returnPreset.allChanges[i].Name);
                    break;
                default:
                    break;
            }
        }
        return returnPreset;
    }

    /// <summary>
    /// Destroy reference to duplicated material, so Unity doesn't have to track it
    /// </summary>
    public void OnDestroy() {
        // Only an instanced material is destroyed, so the shared asset is left alone.
        if (mesh != null && mesh.sharedMaterial != mesh.material) {
            DestroyImmediate(mesh.material);
            mesh.material = null;
        }
        if (additionnalMeshRender != null && additionnalMeshRender.material != additionnalMeshRender.sharedMaterial) {
            DestroyImmediate(additionnalMeshRender.material);
            additionnalMeshRender.material = null;
        }
    }

    /// <summary>
    /// On Values change.
    /// We can remove this update, but when some properties changes, we may need to re apply to shader some changes
    /// </summary>
    public void Update () {
        if (initialPreset == null || !mesh.enabled) {
            return;
        }
        // Rebuilt from the snapshot and written to the material every frame while any preset is
        // active.
        if (allPresetsToApply.Count > 0) {
            nothingToDo = false;
            BlendAllPresetToApply(currentPreset);
            ApplyChange(currentPreset);
        } else if (!nothingToDo) {
            ApplyChange(initialPreset);
            nothingToDo = true;
        }
    }

    /// <summary>
    /// Blend current preset to all changes made to it
    /// </summary>
    /// <param name="presetToBlendTo"></param>
    void BlendAllPresetToApply(PixelShaderPresetsData.Preset presetToBlendTo) {
        // Starts from the initial values each frame so blends do not accumulate across frames.
        CopyValuesTo(initialPreset, currentPreset);
        // Applied in ascending priority, so a higher priority is blended last and wins where
        // parameters overlap.
        allPresetsToApply.OrderByCustom(preset => preset.priority); //Order presets based on priorities
        for (int i = 0; i < allPresetsToApply.Count; i++) {
            // Blending chains: for one float at 0 with presets of value 10 at blend 0.5 and then
            // 20 at blend 0.5, the result is 5 and then 12.5.
            BlendPresetTo(presetToBlendTo, allPresetsToApply[i].preset, allPresetsToApply[i].blend);
        }
    }

    /// <summary>
    /// Blend a preset to another
    /// </summary>
    /// <param name="applyToThis">The preset to copy</param>
    /// <param name="applyThis"></param>
    /// <param name="blend"></param>
    void BlendPresetTo(PixelShaderPresetsData.Preset applyToThis, PixelShaderPresetsData.Preset applyThis, float blend) {
        for (int i = 0; i < applyToThis.allChanges.Length; i++) {
            // Only parameters already in the initial preset are blended; extra names in an applied
            // preset are ignored.
            PixelShaderPresetsData.Preset.ParamChanges toblend = FindSameChange(applyToThis.allChanges[i].Name, applyThis);
            if (toblend != null) {
                BlendChange(applyToThis.allChanges[i], toblend, blend);
            }
        }
    }

    /// <summary>
    /// Find the same change from a preset made, to combine it to our present, used for Blend Presets
    /// </summary>
    /// <param name="toFind">Change to find</param>
    /// <param name="from">Preset the change should come from</param>
    /// <returns></returns>
    PixelShaderPresetsData.Preset.ParamChanges FindSameChange(string toFind, PixelShaderPresetsData.Preset from) {
        foreach (PixelShaderPresetsData.Preset.ParamChanges presetParam in from.allChanges) {
            if (presetParam.Name == toFind) {
                return presetParam;
            }
        }
        return null;
    }

    /// <summary>
    /// Blend the changes from a preset change to another change, based on a blend value
    /// </summary>
    /// <param name="from">The initial change</param>
    /// <param name="to">The destination value</param>
    /// <param name="blend">Blend value</param>
    void BlendChange(PixelShaderPresetsData.Preset.ParamChanges from, PixelShaderPresetsData.Preset.ParamChanges to, float blend) {
        // Parameters whose type differs between the two presets are left unchanged.
        if (from.paramType == to.paramType) {
            switch (from.paramType) {
                case PixelShaderPresetsData.Preset.ParamChanges.ParamType.floatParam:
                    from.floatParam = Mathf.Lerp(from.floatParam, to.floatParam, blend);
                    break;
                case PixelShaderPresetsData.Preset.ParamChanges.ParamType.ColorParam:
                    from.colorParam = Color.Lerp(from.colorParam, to.colorParam, blend);
                    break;
                case PixelShaderPresetsData.Preset.ParamChanges.ParamType.Texture:
                    // Textures cannot be interpolated, so any blend above zero switches to the
                    // target texture.
                    from.textParam = blend > 0.0f ? to.textParam : from.textParam;
                    break;
                case PixelShaderPresetsData.Preset.ParamChanges.ParamType.Vector4Param:
                    from.vector4Param = Vector4.Lerp(from.vector4Param, to.vector4Param, blend);
                    break;
                default:
                    break;
            }
        }
    }
	
    /// <summary>
    /// Convert the special preset enum type to the preset name
    /// </summary>
    /// <param name="specialP"></param>
    /// <returns>The preset name</returns>
    public string SpecialPresetToName(SpecialPreset specialP) {
        switch (specialP)
        {
            case SpecialPreset.Hit:
                return "Hit";
            case SpecialPreset.Invisible:
                return "Invisible";
            default:
                // Unknown values give an empty name, which ApplyChange and UpdateBlend ignore
                // unless a preset has that name.
                return string.Empty;
        }
    }
}
