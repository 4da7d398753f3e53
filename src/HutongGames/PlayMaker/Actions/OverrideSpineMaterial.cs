/*
 * PlayMaker action that changes materials on the first SkeletonRenderer under the target. It can
 * override the material of one named slot, override every atlas material with a single
 * replacement, or remove overrides that match the configured material. For the renderer and
 * removal modes, GetOriginalMaterials first rebuilds a list that pairs each atlas material with
 * the replacement, and the removal helpers check that list against the renderer's override
 * dictionaries. After any mode the renderer is reinitialized with Initialize(true), and the action
 * finishes on the same frame.
 */
using System.Collections.Generic;
using Magic.Helpers;
using Spine.Unity;
using Spine.Unity.Modules;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Visual"), Tooltip("Override material of the spine renderer"),
     HelpUrlAttribute("http://team-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class OverrideSpineMaterial : FsmStateAction
    {
        [Tooltip("The object that have a skeletonRenderer in its childs"), RequiredField]
        public FsmGameObject target;
        [Header("General"), ObjectType(typeof(OverrideSpineMaterialType))]
        public FsmEnum overrideMaterialType;
        [RequiredField]
        public FsmMaterial material;
        [Header("Slot Override")]
        public string slotName;

        /// <summary>
        /// Holds the pairs built by the latest GetOriginalMaterials call. The whole list is
        /// replaced on each rebuild, never appended to, and it is kept between state entries.
        /// </summary>
        List<SkeletonRendererCustomMaterials.AtlasMaterialOverride> customMaterialOverrides =
            new List<SkeletonRendererCustomMaterials.AtlasMaterialOverride>();
        
        // Code that runs on entering the state.
        public override void OnEnter()
        {
            if (!MagicPlayMakerUtility.IsSafe(target) || !MagicPlayMakerUtility.IsSafe(material))
            {
                Finish();
                return;
            }

            SkeletonRenderer skeletonRenderer = target.Value.GetComponentInChildren<SkeletonRenderer>();
            if (skeletonRenderer)
            {
                switch ((OverrideSpineMaterialType) overrideMaterialType.Value)
                {
                    case OverrideSpineMaterialType.Slot:
                        // FindSlot yields null when no slot has that name, and then no override is
                        // set.
                        Spine.Slot slot = skeletonRenderer.skeleton.FindSlot(slotName);
                        if (slot != null)
                        {
                            skeletonRenderer.CustomSlotMaterials[slot] = material.Value;
                        }
                        break;
                    case OverrideSpineMaterialType.Renderer:
                        GetOriginalMaterials(skeletonRenderer); // Get original materials of each atlas used
                        // Override each original material with the new one
                        foreach (var matOvr in customMaterialOverrides)
                        {
                            // An existing override for an atlas material is replaced, and a
                            // missing one is added, so every atlas material ends up mapped to
                            // material.Value.
                            if (skeletonRenderer.CustomMaterialOverride.ContainsKey(matOvr.originalMaterial))
                            {
                                skeletonRenderer.CustomMaterialOverride[matOvr.originalMaterial] = material.Value;
                            }
                            else
                            {
                                skeletonRenderer.CustomMaterialOverride.Add(matOvr.originalMaterial, material.Value);
                            }
                        }
                        break;
                    // Removal clears both kinds of override in one call, but only entries that
                    // currently point at this action's material.
                    case OverrideSpineMaterialType.RemoveOverride:
                        // Get original materials of each atlas used
                        GetOriginalMaterials(skeletonRenderer);
                        // Reset the current materialOverrides
                        RemoveCustomSlotMaterial(skeletonRenderer);
                        RemoveCustomMaterialOverrides(skeletonRenderer);
                        break;
                }

                skeletonRenderer.Initialize(true);
            }
            Finish();
        }

        /// <summary>
        /// Walks each atlas asset and each of its materials, making one pair per material. For
        /// example, two atlases with one and two materials give three entries. The list is assigned
        /// only after it is complete, so a renderer without skeletonDataAsset leaves the previous
        /// list in place.
        /// </summary>
        void GetOriginalMaterials(SkeletonRenderer skeletonRenderer)
        {
            if (skeletonRenderer != null && skeletonRenderer.skeletonDataAsset != null)
            {
                AtlasAsset[] atlasAssets = skeletonRenderer.skeletonDataAsset.atlasAssets;
                List<SkeletonRendererCustomMaterials.AtlasMaterialOverride> currentMaterialOverrides =
                    new List<SkeletonRendererCustomMaterials.AtlasMaterialOverride>();
                foreach (AtlasAsset a in atlasAssets)
                {
                    foreach (Material m in a.materials)
                    {
                        var atlasMat = new SkeletonRendererCustomMaterials.AtlasMaterialOverride();
                        atlasMat.originalMaterial = m;
                        atlasMat.replacementMaterial = material.Value;
                        currentMaterialOverrides.Add(atlasMat);
                    }
                }
                customMaterialOverrides = currentMaterialOverrides;
            }
        }

        void RemoveCustomSlotMaterial(SkeletonRenderer skeletonRenderer)
        {
            var slot = skeletonRenderer.skeleton.FindSlot(slotName);
            Material overrideMaterial;
            // Returns when no slot is named (a renderer override) or the slot holds no override.
            if (slot == null || !skeletonRenderer.CustomSlotMaterials.TryGetValue(slot, out overrideMaterial)) return;
            // A slot overridden with a different material is left alone, so removing material A
            // never clears a slot set to material B.
            if (overrideMaterial != material.Value) return;
            // The material being tried to remove is currently using
            skeletonRenderer.CustomSlotMaterials.Remove(slot);
        }

        /// <summary>
        /// Iterates the cached list rather than the dictionary, so removing dictionary entries
        /// inside the loop does not disturb the enumeration.
        /// </summary>
        void RemoveCustomMaterialOverrides(SkeletonRenderer skeletonRenderer)
        {
            for (var i = 0; i < customMaterialOverrides.Count; i++)
            {
                var _override = customMaterialOverrides[i];
                Material overrideMaterial;
                if (!skeletonRenderer.CustomMaterialOverride.TryGetValue(_override.originalMaterial, out overrideMaterial)) continue;
                // replacementMaterial was set to material.Value during this same OnEnter, so only
                // overrides made with this action's material are removed.
                if (overrideMaterial != _override.replacementMaterial) continue;
                // The material being tried to remove is currently overriden
                skeletonRenderer.CustomMaterialOverride.Remove(_override.originalMaterial);
            }
        }
    }
}
