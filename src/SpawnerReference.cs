/*
 * Tracks objects spawned by the sibling spawner, exposes them as references and announces each new
 * one through the add event. For an enemy spawner, it also listens for the start of NPC control
 * and replaces a tracked NPC with the GameObject that NPC controls. Destroyed entries are pruned
 * on each read.
 */
using Magic.Helpers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ObjectSpawnerActivable))]
public class SpawnerReference : Reference
{
    private readonly List<UnityEngine.Object> spawned = new List<UnityEngine.Object>();

    public override IEnumerable<UnityEngine.Object> References
    {
        get
        {
            // Destroyed Unity objects compare equal to null, so this removes them before the list
            // is returned.
            spawned.RemoveAll((instance) => instance == null);
            return spawned;
        }
    }

    public void OnEnable()
    {
        ObjectSpawnerActivable activable = GetComponent<ObjectSpawnerActivable>();
        activable.SpawnEvent += OnSpawn;
        if (activable is EnemySpawnerActivable)
        { //Special case for Enemy Spawner when it spawns a ControllableEnemy
            EventManager.AddListener(CustomMessage.StartOfControlNPC, OnControlNPCStart);
        }
    }

    private void OnDisable()
    { //Special case for Enemy Spawner when it spawns a ControllableEnemy
        EventManager.RemoveListener(CustomMessage.StartOfControlNPC, OnControlNPCStart);
        GetComponent<ObjectSpawnerActivable>().SpawnEvent -= OnSpawn;
    }

    private void OnSpawn(GameObject instance)
    {
        spawned.Add(instance);
        this.OnAdd(instance);
    }

    private void OnControlNPCStart(object obj)
    {
        if (obj == null) return;
        if (obj is GameObject)
        {
            GameObject npc = (GameObject)obj;
            if (npc && spawned.Contains(npc))
            {
                ControllableEnemy enemy = npc.GetComponent<ControllableEnemy>();
                if (enemy)
                    spawned[spawned.IndexOf(npc)] = enemy.controlledGameObject;
            }
        }
    }
}
