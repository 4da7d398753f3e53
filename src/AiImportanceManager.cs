/*
 * Keeps an importance weight per GameObject and clears all weights whenever all scenes finish
 * loading. Setting a value again overwrites the old one, null objects are ignored, and an object
 * that was never set reads as 1.
 */
using Magic.Helpers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//BL_EnemyRespawnManager
public class AiImportanceManager : SingletonNoEdit<AiImportanceManager>
{
    private Dictionary<GameObject, float> importances = new Dictionary<GameObject, float>();


    void Start()
    {
        EventManager.AddListener(CustomMessage.AllScenesLoaded, Clear);
    }

    public void Clear(object obj = null)
    {
        importances.Clear();
    }

    public void AddImportance(GameObject objectToAdd, float importance)
    {
        if (objectToAdd)
        {
            if (importances.ContainsKey(objectToAdd))
            {
                importances[objectToAdd] = importance;
            }
            else
            {
                importances.Add(objectToAdd, importance);
            }
        }
    }

    public float GetImportance(GameObject objectToGet)
    {
        if (importances.ContainsKey(objectToGet))
        {
            return importances[objectToGet];
        }

        // Objects without an entry get the neutral weight 1.
        return 1f;
    }

}
//BL_EndTemplate
