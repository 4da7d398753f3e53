using UnityEngine;
using System;
using System.Collections.Generic;
using Magic;
using Magic.Helpers;
using VelveTec;
using System.Linq;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class ControlStartSwitchCondition : SwitchCondition
{
    public SpawnerReference[] references;
    public bool triggerOnlyOnce = true;
    readonly HashSet<GameObject> controlledEnemies = new HashSet<GameObject>();

    public void OnEnable()
    {
        EventManager.AddListener(CustomMessage.StartOfControlNPC, OnEnemyStartControl);
    }

    public void OnDisable()
    {
        EventManager.RemoveListener(CustomMessage.StartOfControlNPC, OnEnemyStartControl);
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

        if (references.AnyCustom(reference => reference.References.Contains(enemy)) ||
            controlled != null && references.AnyCustom(reference => reference.References.Contains(controlled)))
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

    private void OnEnemyStartControl(object sender)
    {
        if (!(sender is GameObject) || sender == null || references == null)
            return;

        GameObject controlled = null;
        ControllableEnemy controllable = (sender as GameObject).GetComponent<ControllableEnemy>();
        if (controllable)
            controlled = controllable.controlledGameObject;

        if (references.AnyCustom(reference => reference != null && reference.References != null && reference.References.Contains((UnityEngine.Object)sender)) ||
            controlled != null && references.AnyCustom(reference => reference != null && reference.References != null && reference.References.Contains(controlled)))
        {
            OnConditionChanged(true, !triggerOnlyOnce);
            if (controlled)
            {
                controlledEnemies.Add(controlled);
            }
            else
            {
                controlledEnemies.Add((GameObject)sender);
            }
        }
        else if (controlledEnemies.Contains((GameObject)sender))
        {
            OnConditionChanged(true);
        }
    }
}
