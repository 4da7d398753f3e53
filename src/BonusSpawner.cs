/*
 * Spawns weighted random bonuses at random spawn points, one at a time per spawner. Online,
 * entries whose prefab is named BonusSmallOthers are removed first, and only the master client or
 * an offline game runs the spawn loop, and only when the mode's bonus appearance ratio is not 0.
 * The loop waits for the first players and then 10 s. It then repeatedly waits until the current
 * bonus is gone or inactive, waits a random delay between the scaled respawn times, instantiates a
 * bonus and registers it with BonusManager.
 */
using Magic.Helpers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//BL_EnemyRespawnManager
[System.Serializable]
public class WeightedBonus
{
    public BundleReference bonus;
    public int weight;
}

public class BonusSpawner : MonoBehaviour, IGpeReferences
{
    public List<string> gpeReferences
    {
        get { return null; }
        set { }
    }

    #region GPE_Method

    /// <summary>
    /// Keeps totalWeight in step with bonusList while editing; Start recomputes it after filtering.
    /// </summary>
    private void OnValidate()
    {
        totalWeight = 0;
        foreach (var weightedBonus in bonusList)
        {
            totalWeight += weightedBonus.weight;
        }
    }

    #endregion

    public int bonusRespawnTimeMin;
    public int bonusRespawnTimeMax;
    [Header("References")]
    public GameObject spawnEffect;
    public Transform[] spawnPositions;
    public WeightedBonus[] bonusList;
    GameObject spawnedBonus;

    int totalWeight;

    float finalBonusRespawnTimeMin;
    float finalBonusRespawnTimeMax;

    void Start()
    {
        if (PlayerNetSpawner.isOnline)
        {
            for (int i = 0; i < bonusList.Length; i++)
            {
                if (bonusList[i].bonus != null && bonusList[i].bonus.Prefab && bonusList[i].bonus.Prefab.name == "BonusSmallOthers")
                {
                    MagicUtility.RemoveAt(ref bonusList, i);
                    i--;
                }
            }
        }
        totalWeight = 0;
        foreach(var weightedBonus in bonusList)
        {
            totalWeight += weightedBonus.weight;
        }

        if (!PlayerNetSpawner.isOnline || PhotonNetwork.isMasterClient)
        {
            if (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentModeData().BonusAppearanceRatio != 0)
            {
                StartCoroutine(SpawnBonusCoroutine());
            }
        }

        // This runs after StartCoroutine, but the coroutine yields on its first waits before it
        // reads the final times, so they are set in time.
        ComputeFinalBonusRespawnTime();
    }

    /// <summary>
    /// Compute final value of respawn time
    /// </summary>
    void ComputeFinalBonusRespawnTime()
    {
        // Ratio 1 scales both times by lowBonusRateRatio, 2 keeps them and 3 scales them by
        // highBonusRateRatio; any other value leaves them at 0. With times of 5 to 10 and a factor
        // of 2, delays fall between 10 and 20 s.
        switch (SingletonMagic<GlobalGameplayManager>.singleton.GetCurrentModeData().BonusAppearanceRatio)
        {
            //low
            case 1:
                finalBonusRespawnTimeMax = GlobalGameParam.singleton.lowBonusRateRatio * bonusRespawnTimeMax;
                finalBonusRespawnTimeMin = GlobalGameParam.singleton.lowBonusRateRatio * bonusRespawnTimeMin;
                break;
                //default
            case 2:
                finalBonusRespawnTimeMax = bonusRespawnTimeMax;
                finalBonusRespawnTimeMin = bonusRespawnTimeMin;
                break;
                //high
            case 3:
                finalBonusRespawnTimeMax = GlobalGameParam.singleton.highBonusRateRatio * bonusRespawnTimeMax;
                finalBonusRespawnTimeMin = GlobalGameParam.singleton.highBonusRateRatio * bonusRespawnTimeMin;
                break;
        }
    }

    IEnumerator SpawnBonusCoroutine()
    {
        //Wait that first network player spawned
        while (!PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned)
        {
            yield return null;
        }

        //Wait little time to be sure that player are initialized and bonus manager too
        yield return new WaitForSeconds(10);

        while (true)
        {
            // No new bonus is spawned while the last one is still active.
            while (spawnedBonus != null && spawnedBonus.activeSelf)
            {
                yield return null;
            }

            if (spawnEffect)
            {
                spawnEffect.SetActive(false);
            }
            yield return new WaitForSeconds(Random.Range(finalBonusRespawnTimeMin, finalBonusRespawnTimeMax));
           
            spawnedBonus = PrefabPool.Instantiate(GetRandomBonus(), spawnPositions[Random.Range(0, spawnPositions.Length)].position, Quaternion.identity);
            if (spawnedBonus)
            {
                SingletonNoEdit<BonusManager>.singleton.AddBonus(spawnedBonus);
             
                if (spawnEffect)
                {
                    spawnEffect.transform.position = spawnedBonus.transform.position;
                    spawnEffect.SetActive(true);
                }
            }
        }
    }

    GameObject GetRandomBonus()
    {
        // The roll is 0 to totalWeight-1, and weights are subtracted in order until it goes
        // negative: with weights 3 and 1, rolls 0 to 2 pick the first entry and 3 picks the
        // second. An entry of weight 0 is never picked, and if no entry is picked an error is
        // logged and null is returned.
        int randomWeight = Random.Range(0, totalWeight);
        foreach (var weightedBonus in bonusList)
        {
            randomWeight -= weightedBonus.weight;
            if (randomWeight < 0)
            {
                return weightedBonus.bonus.Prefab;
            }
        }
        MagicDebug.DebugLogError("Something is wrong with the bonuses weight values: value remaining" + randomWeight);
        return null;
    }
}
//BL_EndTemplate
