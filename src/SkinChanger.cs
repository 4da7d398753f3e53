/*
 * Applies a character skin material chosen by index or by name. AutoAssignSkinAndColor reads the
 * saved skin for playerprefabIndex, finds the matching active controller's index and calls
 * ChangeSkin. ChangeSkin gives MagicUtility.RunWhenTrue a callback that sets the material from
 * LoadedSkins, with customAnimator.initDone as its condition. Auto-assignment runs from OnEnable
 * and, when enabled, from Update at the moment a pause ends. RemoveColorId clears the material's
 * _IdMask texture and keeps the old one in lastColorIdTexture.
 */
using UnityEngine;
using Magic;
using System.Linq;
using System;
using Magic.Helpers;

public class SkinChanger : MonoBehaviour
{
    public SkinData[] allSkinData = new SkinData[]
    {
        new SkinData()
        {
            Name = "Normal",
            skinColor = Color.white,
        },

        new SkinData()
        {
            Name = "Second",
            skinColor = Color.red,
        },

        new SkinData()
        {
            Name = "Third",
            skinColor = Color.blue
        },

        new SkinData()
        {
            Name = "Fourth",
            skinColor = Color.green
        }
    };

    public int playerprefabIndex = 0;
    public MeshRenderer meshRend;
    public CustomAnimator customAnimator;
    public bool autoAssignColorWhenEnable = false;
    public bool forceToDefault = false;
    public bool autoUpdateOnPauseLeave;
    int lastSkin;
    Texture lastColorIdTexture;
    bool inPause;

    void Start()
    {
        // On the first enable, OnEnable runs before Start. An auto-assignment then sees
        // customAnimator only if it was set in the Inspector; otherwise ChangeSkin does nothing.
        if (meshRend == null)
            meshRend = GetComponent<MeshRenderer>();

        if (customAnimator == null)
            customAnimator = GetComponent<CustomAnimator>();
    }

    public void OnEnable()
    {
        if (autoAssignColorWhenEnable)
        {
            AutoAssignSkinAndColor();
        }
    }

    public void Update()
    {
        if (!autoUpdateOnPauseLeave) return;
        // inPause records the last pause state seen, so assignment runs once per change from
        // paused to unpaused, not on every unpaused frame.
        if (!inPause && PauseManager.IsPaused)
        {
            inPause = true;
        }
        else if (inPause && !PauseManager.IsPaused)
        {
            inPause = false;
            AutoAssignSkinAndColor();
        }
        
    }
    public void AutoAssignSkinAndColor()
    {
        int skinData = SaveManager.GetSavedData()
        .savedGameValues.GetSkinForCharacter(playerprefabIndex);

        // Stays -1 when no active controller uses this prefab index; when several do, the first
        // match wins.
        int id = -1;

        foreach(HardwareControllerAndInfo controller in PlayerNetSpawner.ActiveHardwareController)
        {
            if(playerprefabIndex == controller.playerprefabIndex)
            {
                id = controller.index;
                break;
            }
        }

        ChangeSkin(skinData, id);
    }

    public void ChangeSkin(string newSkin, int playerId= -1)
    {
        try
        {
            // The first entry with that name is located and its position passed on. playerId is
            // not forwarded, so the overload's default of -1 applies.
            ChangeSkin(Array.IndexOf(allSkinData, allSkinData.Where(skinData => skinData.Name == newSkin).FirstOrDefault()));
        }
        catch (Exception ex)
        {
            MagicDebug.DebugLogError(ex.Message);
            return;
        }
    }

    public void ChangeSkin(int id, int playerId = -1)
    {
        // Out-of-range ids, including -1, are ignored and nothing changes.
        if (customAnimator && id >= 0 && id < allSkinData.Length)
        {
            MagicUtility.RunWhenTrue(GlobalGameplayManager.singleton, () =>
            {
                var skin = LoadedSkins.GetSkin(allSkinData[id]);
                // When LoadedSkins returns no skin, the current material stays in place.
                if (skin)
                {
                    customAnimator.MeshRenderer.material = skin;
                }

                ApplyIDColor(playerId);

            }, () =>
            {
                return customAnimator.initDone;
            });



        }
    }

    public void ApplyIDColor(int playerId)
    {
        // this == null uses Unity's overloaded equality, which is true once the component is
        // destroyed. That matters because this method is called from the deferred callback.
        if (this == null || gameObject == null || !gameObject.activeInHierarchy)
        {
            return;
        }
    }

    //This remove the color id from current material
    public void RemoveColorId()
    {
        if(customAnimator && customAnimator.MeshRenderer && customAnimator.MeshRenderer.material)
        {
            try
            {

                if (customAnimator.MeshRenderer.material.HasProperty("_IdMask"))
                {
                    var lastColorTexture = customAnimator.MeshRenderer.material.GetTexture("_IdMask");
                    // Saving only a non-null texture means a second call cannot overwrite the kept
                    // mask with null.
                    if (lastColorTexture != null)
                    {
                        lastColorIdTexture = lastColorTexture;
                        customAnimator.MeshRenderer.material.SetTexture("_IdMask", null);
                    }
                }

                
            }
            catch (Exception ex)
            {
                MagicDebug.DebugLog("Bad material : " + ex.Message);
            }
        }
    }

 
}
