using UnityEngine;
using System;
using System.Collections.Generic;
using Magic;
using Magic.Helpers;
using VelveTec;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class ControlEndSwitchCondition : SwitchCondition
{
    public SpawnerReference[] references;
    public bool triggerOnlyOnce = true;
    readonly HashSet<GameObject> controlledEnemies = new HashSet<GameObject>();

    public void OnEnable()
    {
        EventManager.AddListener(CustomMessage.StartOfControlNPC, OnStartOfControl);
        EventManager.AddListener(CustomMessage.EndOfControlNPC, OnEndOfControl);
    }

    public void OnDisable()
    {
        EventManager.RemoveListener(CustomMessage.StartOfControlNPC, OnStartOfControl);
        EventManager.RemoveListener(CustomMessage.EndOfControlNPC, OnEndOfControl);
    }

    private void OnStartOfControl(object sender)
    {
        var enemy = sender as GameObject;
        if (enemy == null)
            return;

        GameObject controlled = null;
        ControllableEnemy controllable = enemy.GetComponent<ControllableEnemy>();
        if (controllable)
            controlled = controllable.controlledGameObject;

        if (references.AnyCustom(reference => reference.References.ContainsCustomWithAlloc(enemy)) ||
            controlled != null && references.AnyCustom(reference => reference.References.ContainsCustomWithAlloc(controlled)))
        {
            if (controlled)
            {
                controlledEnemies.Add(controlled);
            }
            else
            {
                controlledEnemies.Add(enemy);
            }
        }
    }

    private void OnEndOfControl(object sender)
    {
        AI2DController s = sender as AI2DController;
        if (s == null)
            return;

        GameObject obj = s.gameObject;
        if (controlledEnemies.Contains(obj))
        {
            controlledEnemies.Remove(obj);
            OnConditionChanged(true, !triggerOnlyOnce);
        }
    }
}
