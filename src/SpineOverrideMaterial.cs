/*
 * Swaps a material on a Spine skeleton at Start. In Slot mode it sets the material for one named
 * slot through CustomSlotMaterials. In Renderer mode it maps originalMaterial to material in
 * CustomMaterialOverride and also assigns it to meshRend. RemoveCustomMaterial undoes only the
 * slot form.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;
using TMPro;

public class SpineOverrideMaterial : MonoBehaviour
{
    public enum OverrideMaterialType
    {
        Slot,
        Renderer,
    }
    public OverrideMaterialType overrideMaterialType;
    public SkeletonAnimator skeletonAnimator;
    public Material material;

    [SpineSlot]
    [Space()]
    [Header("Slot Override")]
    public string slotName;
    
    [Space()]
    [Header("Renderer Override")] public Material originalMaterial;
    public MeshRenderer meshRend;

    void Start()
    {
        // Nothing happens unless both material and skeletonAnimator are assigned; slotName and
        // originalMaterial are read only by their own mode.
        if (material != null && skeletonAnimator != null)
        {
            if (overrideMaterialType == OverrideMaterialType.Slot)
            {
                Slot slot = skeletonAnimator.skeleton.FindSlot(slotName);
                skeletonAnimator.CustomSlotMaterials[slot] = material;
            }
            else if (overrideMaterialType == OverrideMaterialType.Renderer)
            {
                skeletonAnimator.CustomMaterialOverride.Add(originalMaterial, material);
                if (meshRend)
                {
                    meshRend.material = material;
                }
            }
        }
    }

    public void RemoveCustomMaterial()
    {
        Slot slot = skeletonAnimator.skeleton.FindSlot(slotName);

        skeletonAnimator.CustomSlotMaterials.Remove(slot);
    }
}
