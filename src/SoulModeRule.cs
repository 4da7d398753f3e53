/*
 * Loads soul and projectile prefabs from asset bundles named in the rule's parameters, stores them
 * on UnderworldSoulParam, and changes the damage setup of every spawned PlayerControllerCustom.
 * OnApplyRule starts one coroutine per bundle on the SpecialRules singleton. Each coroutine fills
 * its UnderworldSoulParam field once the bundle and its first asset have loaded, so the prefabs
 * arrive some frames after the rule is applied. OnDisableRule clears those fields and restores the
 * players' damage receivers. Because OnApplyRule only loads while SoulPrefab is null, that
 * clearing lets a later enable load again.
 */
using System;
using Magic.Helpers;
using UnityEngine;

[Serializable]
public class SoulModeRule :  SpecialRules.SpecialRule
{
    public SoulModeRule()
    {

    }

    public override void OnApplyRule(SpecialRules.SpecialRuleParameters parameters)
    {
        // Slot 0 holds the soul bundle's file name, and "None" marks it unused. The null check
        // stops a prefab that is already set from being loaded a second time.
        if (UnderworldSoulParam.singleton.SoulPrefab == null && parameters.stringValues.Length > 0 &&
            parameters.stringValues[0] != "None")
        {
            try
            {
                // The path joins the platform's bundle directory and the file name, so a value of
                // "soul" becomes that directory followed by "/soul".
                AssetBundleCreateRequest asyncOperation =
                    AssetBundle.LoadFromFileAsync(
                        AssetBundleCustomManager.GetDirectoryDependingOnPlatform() + "/" + parameters.stringValues[0]);

                // The rule is not a MonoBehaviour, so the coroutine runs on the SpecialRules
                // component. The try only catches exceptions thrown while the load is being
                // started, not failures inside the coroutine.
                SingletonNoEdit<SpecialRules>.singleton.StartCoroutine(WaitAndLoadPrefab(asyncOperation));
            }
            catch (Exception e)
            {
                MagicDebug.DebugLog(e.Message + e.StackTrace);
            }
        }

        // Slots 1 to 4 map to playerType i - 1. For example, slot 3 gives 2, which
        // WaitAndLoadProjectilePrefab stores as SoulProjectileKihong. The soul coroutine above
        // sets SoulPrefab only after it resumes, so it does not block these loads.
        for (int i = 1; i < 5; i++)
        {
            if (UnderworldSoulParam.singleton.SoulPrefab == null && parameters.stringValues.Length > i &&
                parameters.stringValues[i] != "None")
            {
                try
                {
                    AssetBundleCreateRequest asyncOperation =
                        AssetBundle.LoadFromFileAsync(
                            AssetBundleCustomManager.GetDirectoryDependingOnPlatform() + "/" + parameters.stringValues[i]);

                    SingletonNoEdit<SpecialRules>.singleton.StartCoroutine(WaitAndLoadProjectilePrefab(asyncOperation, i - 1));
                }
                catch (Exception e)
                {
                    MagicDebug.DebugLog(e.Message + e.StackTrace);
                }
            }
        }

        // Players that already exist rerun their special-rule setup so they pick up the rule that
        // is now active.
        for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
        {
            if (PlayerNetSpawner.SpawnedPlayers[i].PlayerController)
            {
                OnSpawnPlayer onSpawnPlayer = PlayerNetSpawner.SpawnedPlayers[i].PlayerController.GetComponent<OnSpawnPlayer>();
                if (onSpawnPlayer)
                {
                    onSpawnPlayer.RunSpecialRules();
                }
            }
        }

        for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
        {
            // The receiver is deactivated and fight damage enabled before changes are blocked.
            // OnDisableRule reverses this by unblocking first and then reactivating.
            if (PlayerNetSpawner.SpawnedPlayers[i] && PlayerNetSpawner.SpawnedPlayers[i] is PlayerControllerCustom)
            {
                (PlayerNetSpawner.SpawnedPlayers[i] as PlayerControllerCustom).ReplaceArrowIcon();
                PlayerNetSpawner.SpawnedPlayers[i].DesactivateDamageReceiver(true);
                PlayerNetSpawner.SpawnedPlayers[i].Fight.SetCanReceiveDamages(true);
                PlayerNetSpawner.SpawnedPlayers[i].BlockDamageReceiverChanges();
            }
        }
    }

    /// <summary>
    /// Waits for the bundle, then loads its first listed asset as a GameObject into SoulPrefab. If
    /// the bundle fails to load, nothing changes. After one more frame, Unload(false) frees the
    /// bundle but keeps the loaded prefab.
    /// </summary>
    private System.Collections.IEnumerator WaitAndLoadPrefab(AssetBundleCreateRequest request)
    {
        yield return request;
        if (request.assetBundle)
        {
            AssetBundleRequest objectRequest = request.assetBundle.LoadAssetAsync(request.assetBundle.GetAllAssetNames()[0],
                typeof(GameObject));
            yield return objectRequest;
            if (objectRequest.asset)
            {
                UnderworldSoulParam.singleton.SoulPrefab = (GameObject) objectRequest.asset;
            }
            
            yield return null;
            
            request.assetBundle.Unload(false);
        }
    }
    
    private System.Collections.IEnumerator WaitAndLoadProjectilePrefab(AssetBundleCreateRequest request, int playerType)
    {
        yield return request;
        if (request.assetBundle)
        {
            AssetBundleRequest objectRequest = request.assetBundle.LoadAssetAsync(request.assetBundle.GetAllAssetNames()[0],
                typeof(GameObject));
            yield return objectRequest;
            if (objectRequest.asset)
            {
                // A playerType outside 0 to 3 stores nothing, but the bundle is still unloaded.
                switch (playerType)
                {
                    case 0:
                        UnderworldSoulParam.singleton.SoulProjectile = (GameObject) objectRequest.asset;
                        break;
                    case 1:
                        UnderworldSoulParam.singleton.SoulProjectileShifu = (GameObject) objectRequest.asset;
                        break;
                    case 2:
                        UnderworldSoulParam.singleton.SoulProjectileKihong = (GameObject) objectRequest.asset;
                        break;
                    case 3:
                        UnderworldSoulParam.singleton.SoulProjectileSandMonk = (GameObject) objectRequest.asset;
                        break;
                }
            }
            yield return null;
            request.assetBundle.Unload(false);
        }
    }

    public override void OnDisableRule(SpecialRules.SpecialRuleParameters parameters)
    {

        // The parameters are not read, so the null that ClearRules passes is accepted.
        UnderworldSoulParam.singleton.SoulPrefab = null;
        UnderworldSoulParam.singleton.SoulProjectile = null;
        UnderworldSoulParam.singleton.SoulProjectileShifu = null;
        UnderworldSoulParam.singleton.SoulProjectileKihong = null;
        UnderworldSoulParam.singleton.SoulProjectileSandMonk = null;
        
        for (int i = 0; i < PlayerNetSpawner.SpawnedPlayers.Count; i++)
        {
            if (PlayerNetSpawner.SpawnedPlayers[i] && PlayerNetSpawner.SpawnedPlayers[i] is PlayerControllerCustom)
            {
                (PlayerNetSpawner.SpawnedPlayers[i] as PlayerControllerCustom).ReplaceArrowIcon();
                PlayerNetSpawner.SpawnedPlayers[i].UnBlockDamageReceiverChanges();
                PlayerNetSpawner.SpawnedPlayers[i].ActivateDamageReceiver();
            }
        }
    }

    public override void OnUpdate()
    {
    }
}
