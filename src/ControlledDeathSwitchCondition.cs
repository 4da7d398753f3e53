using UnityEngine;
using System;
using System.Collections.Generic;
using Magic;
using Magic.Helpers;
using VelveTec;
using System.Collections;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class ControlledDeathSwitchCondition : SwitchCondition
{
    public SpawnerReference[] references;
    private readonly HashSet<GameObject> enemies = new HashSet<GameObject>();

    public void OnEnable()
    {
        foreach (SpawnerReference reference in references)
        {
            if (reference != null)
                reference.AddEvent += OnSpawn;
        }

        EventManager.AddListener(CustomMessage.EnemyUnspawned, OnEnemyDeath);
    }

    public void OnDisable()
    {
        foreach (SpawnerReference reference in references)
        {
            if (reference != null)
                reference.AddEvent -= OnSpawn;
        }

        EventManager.RemoveListener(CustomMessage.EnemyUnspawned, OnEnemyDeath);
    }

    private void OnSpawn(UnityEngine.Object spawned)
    {
        StartCoroutine(WaitOneFrameAndRegister(spawned));
    }

    private IEnumerator WaitOneFrameAndRegister(UnityEngine.Object spawned)
    {
        yield return null;
        GameObject refer = spawned as GameObject;
        if (refer == null)
            yield break;

        ControllableEnemy controllableComponent = refer.GetComponent<ControllableEnemy>();
        if (controllableComponent == null)
            yield break;

        enemies.Add(controllableComponent.controlledGameObject);
    }

    private void OnEnemyDeath(object obj)
    {
        var go = obj as GameObject;
        if (go == null)
            return;

        enemies.RemoveWhere(spawned => spawned == null);
        if (enemies.Contains(go))
        {
            enemies.Remove(go);
            OnConditionChanged(true, true);
        }
    }
}
