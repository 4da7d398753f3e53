using UnityEngine;
using System;
using System.Collections.Generic;
using Magic;
using Magic.Helpers;
using VelveTec;
using System.Collections;
using Object = UnityEngine.Object;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class CollisionSwitchCondition : SwitchCondition
{
    [DisableOnCondition("onlyActivateFirstTime")]
    [Tooltip("If set to false, the cooldown is per entering object, if set to true it's a global cooldown")]
    public bool globalCooldown;

    //Center of Players
    public bool getCenterOfPlayers;
    [ShowOnCondition("getCenterOfPlayers", true)]

    public CollisionOptions options;

    private bool locked;
    private readonly HashSet<GameObject> gos = new HashSet<GameObject>();
    public bool onlyActivateFirstTime = true;
    [DisableOnCondition("onlyActivateFirstTime")]
    public float cooldown = 0.5f;
    

    public void Start()
    {
        options.InitColliders(this);
    }

    public void OnEnable()
    {
        locked = false;
        gos.Clear();
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (getCenterOfPlayers || locked || !options.isTrigger || gos.Contains(other.transform.gameObject) || !options.CheckOptions(other))
            return;

        OnConditionChanged(true, !onlyActivateFirstTime, null);
        if (!globalCooldown)
            StartCoroutine(StartCooldown(cooldown, other.transform.gameObject));
        else
            StartCoroutine(StartGlobalCoolDown(cooldown));
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (getCenterOfPlayers || locked || options.isTrigger || gos.Contains(other.transform.gameObject) || !options.CheckOptions(other))
            return;

        OnConditionChanged(true, !onlyActivateFirstTime, null);
        if (!globalCooldown)
            StartCoroutine(StartCooldown(cooldown, other.transform.gameObject));
        else
            StartCoroutine(StartGlobalCoolDown(cooldown));

    }
    
    private IEnumerator StartCooldown(float timer, GameObject go)
    {
        gos.Add(go);
        while (timer > 0f && go != null)
        {
            timer -= Time.deltaTime;
            yield return null;
        }
        gos.Remove(go);
    }

    private IEnumerator StartGlobalCoolDown(float timer)
    {
        locked = true;
        while (timer > 0f)
        {
            timer -= Time.deltaTime;
            yield return null;
        }
        locked = false;
    }

    public void Update()
    {
        if (getCenterOfPlayers && !locked)
        {
            Vector2 center = TordeLinGeometry.GetCenterOfPlayers(false, false);
            if (options.colliders.AnyCustom(col => col.OverlapPoint(center)))
            {
                OnConditionChanged(true, !onlyActivateFirstTime, null);
                if(globalCooldown)
                    StartCoroutine(StartGlobalCoolDown(cooldown));
            }
        }
    }
}
