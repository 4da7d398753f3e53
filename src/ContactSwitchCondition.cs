using System;
using System.Collections;
using System.Collections.Generic;
using Magic;
using VelveTec;
using UnityEngine;
using UnityEngine.Events;
using Magic.Helpers;
using Object = UnityEngine.Object;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class ContactSwitchCondition : SwitchCondition
{
    private Coroutine check;
    private readonly HashSet<Collider2D> colliders = new HashSet<Collider2D>();

    public bool getCenterOfPlayers;

    [ShowOnCondition("getCenterOfPlayers", true)]
    public CollisionOptions options;

    public void Start()
    {
        options.InitColliders(this);
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (getCenterOfPlayers || !options.CheckOptions(other))
            return;

        colliders.Add(other);
        if (colliders.Count == 1)
        {
            OnConditionChanged(true);
            if (check != null)
                StopCoroutine(check);
            check = StartCoroutine(CheckColliders());
        }
    }

    public void OnTriggerExit2D(Collider2D other)
    {
        if (getCenterOfPlayers || !options.CheckOptions(other, true))
            return;

        colliders.Remove(other);
    }
    
    private IEnumerator CheckColliders()
    {
        while (colliders.Count > 0)
        {
            colliders.RemoveWhere(col => col == null);
            yield return null;
        }

        OnConditionChanged(false);
    }

    private IEnumerator CheckCenterOfPlayer()
    {
        bool shouldExit = false;
        while (!shouldExit)
        {
            Vector2 centerOfPlayers = TordeLinGeometry.GetCenterOfPlayers(false, true);
            if (!options.colliders.AnyCustom(col => col.OverlapPoint(centerOfPlayers)))
            {
                shouldExit = true;
            }

            yield return new WaitForSeconds(checkEvery);
        }

        check = null;
        OnConditionChanged(false);
    }

    private float nextCheck;
    float checkEvery = 0.25f;
    public void Update()
    {
        if (getCenterOfPlayers && check == null)
        {
            if (nextCheck <= 0)
            {
                Vector2 centerOfPlayers = TordeLinGeometry.GetCenterOfPlayers(false, false);
                if (options.colliders.AnyCustom(col => { return col.OverlapPoint(centerOfPlayers); }))
                {
                    OnConditionChanged(true);
                    if (check != null)
                        StopCoroutine(check);
                    check = StartCoroutine(CheckCenterOfPlayer());
                }

                nextCheck = checkEvery;
            }
            else
                nextCheck -= Time.deltaTime;
        }
    }
}
