/*
 * Keeps a static list of bonus objects in the scene, created in Start and emptied whenever all
 * scenes finish loading. Destroyed entries are pruned every frame, and GetClosestBonus also drops
 * missing or inactive ones before picking the nearest.
 */
using Magic.Helpers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//BL_EnemyRespawnManager
public class BonusManager : SingletonNoEdit<BonusManager>
{
    public static List<GameObject> allBonuses;

    void Start()
    {
        allBonuses = new List<GameObject>();
        EventManager.AddListener(CustomMessage.AllScenesLoaded, Clear);
    }


    public void Clear(object obj = null)
    {
        allBonuses.Clear();
    }

    void Update()
    {
        for (int i = 0; i < allBonuses.Count; i++)
        {
            if (!allBonuses[i])
            {
                // Stepping the index back rechecks the element that shifted into the removed slot.
                allBonuses.RemoveAt(i);
                i--;
            }
        }
    }

    public void AddBonus(GameObject bonus)
    {
        if (bonus)
        {
            MagicGameObject.AddUniqueList(allBonuses, bonus);
        }
    }

    public void RemoveBonus(GameObject bonus)
    {
        if (bonus)
        {
            allBonuses.Remove(bonus);
        }
    }

    public GameObject GetClosestBonus(Vector3 position, bool evenPeach = true)
    {
        GameObject nearest = null;

        for (int i = 0; i < allBonuses.Count; i++)
        {
            if (!allBonuses[i] || !allBonuses[i].transform || !allBonuses[i].activeInHierarchy)
            {
                allBonuses.RemoveAt(i);
                i--;
            }
        }

        if (allBonuses.Count > 0)
        {
            // The string passed to the lookup is empty when evenPeach is true and "BabyPeach"
            // otherwise; a negative index makes the result null.
            int nearestIndex = MagicGeometry.GetIndexOfClosestPoint(position, allBonuses, evenPeach ? string.Empty : "BabyPeach");

            if (nearestIndex >= 0)
            {
                nearest = allBonuses[nearestIndex];
            }
        }

        return nearest;
    }
}
//BL_EndTemplate
