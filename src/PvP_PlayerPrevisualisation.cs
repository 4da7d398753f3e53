/*
 * Spawns a graphics-only preview of a player's character and applies its chosen skin.
 * SpawnPrevisualisationObject, an extension on any MonoBehaviour, finds the player prefab for the
 * hardware entry, takes the world or UI graphic prefab and skin list from its Custom2DController,
 * instantiates it, and schedules ChangeSkinMaterial for the next frame. It can also hide the mesh
 * for 0.1 s and turn off a SkinChanger.
 */
using UnityEngine;
using Magic.Helpers;

public static class PvP_PlayerPrevisualisation
{
    public static GameObject SpawnPrevisualisationObject(this MonoBehaviour me, HardwareControllerAndInfo hard, Transform parent = null, bool delayRendering = true, bool disableSkinChanger = false, bool uiPrefab = false)
    {
        GameObject onlyGraphicPrefab = null;
        GameObject spawnedPrefab = null;
        // The prefab is resolved from the hardware entry's prefab index and slot index, not from a
        // spawned player.
        GameObject playerPrefab = PlayerNetSpawner.GetPlayerTypePrefab(hard.playerprefabIndex, hard.index, ForceModeGetPlayerPrefab.Hardware);
        SkinData[] skinData = null;
        if (playerPrefab)
        {
            var c2dController = playerPrefab.GetComponent<Custom2DController>();
            if (c2dController)
            {
                onlyGraphicPrefab = (uiPrefab ? c2dController.onlyGraphicPrefabUI : c2dController.onlyGraphicPrefab);
                skinData = c2dController.allSkinData;
            }
        }
        if (onlyGraphicPrefab)
        {
            spawnedPrefab = GameObject.Instantiate(onlyGraphicPrefab, parent) as GameObject;
            if (skinData != null)
            {
                // The skin is applied one frame after spawning, through the caller's
                // MonoBehaviour.
                me.RunAfterOneFrame(() =>
                {
                    ChangeSkinMaterial(hard.pvpData.skinId, hard.index, spawnedPrefab, skinData, uiPrefab);
                });
            }
            if (delayRendering)
            {
                MeshRenderer rend = spawnedPrefab.GetComponent<MeshRenderer>();
                if (rend)
                {
                    rend.enabled = false;
                    // Rendering is hidden for 0.1 s, so the first frames, before the skin is
                    // applied, are not visible.
                    me.RunAfter(() =>
                    {
                        rend.enabled = true;
                    }, 0.1f);
                }
            }
            // Placed 0.5 units toward the camera in the parent's local space, with unit scale.
            spawnedPrefab.transform.localPosition = new Vector3(0, 0, -0.5f);
            spawnedPrefab.transform.localScale = Vector3.one;
            if (disableSkinChanger)
            {
                var skinChanger = spawnedPrefab.GetComponent<SkinChanger>();
                if (skinChanger != null)
                {
                    skinChanger.enabled = false;
                }
            }

            return spawnedPrefab;
        }
        else
        {
            // With no graphic prefab an empty GameObject is returned, so callers do not get null.
            return new GameObject();
        }
    }

    /// <summary>
    /// Only acts under the new animation system; ids outside the skin array, a missing
    /// CustomAnimator or a material not found all leave the renderer unchanged.
    /// </summary>
    public static void ChangeSkinMaterial(int id, int hardIndex, GameObject spawnedObject, SkinData[] skindata, bool useUIMat = false)
    {
        if ((GlobalGameParam.singleton.newAnimSystem) && spawnedObject != null)
        {
            var playerAnimator = spawnedObject.GetComponent<CustomAnimator>();
            if (playerAnimator && id >= 0 && id < skindata.Length)
            {
                Material mat = LoadedSkins.GetSkin(skindata[id], useUIMat);
                if (mat)
                {
                    playerAnimator.MeshRenderer.material = mat;
                }
            }
        }
    }
}
