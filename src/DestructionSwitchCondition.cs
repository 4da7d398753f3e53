using System;
using Magic;
using Magic.Helpers;
using VelveTec;
using UnityEngine;
using Object = UnityEngine.Object;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class DestructionSwitchCondition : ReferenceSwitchCondition
{
    static readonly Type[] compatibleTypes = new Type[] { typeof(GameObject), typeof(Reference), typeof(Destructible) };
    public override Type[] CompatibleTypes { get { return compatibleTypes; } }

    public override void OnEnable()
    {
        enableCallback[typeof(Destructible)] = (obj) => { EnableDestructible(obj); };
        enableCallback[typeof(GameObject)] = (obj) => { EnableGameObject(obj); };
        disableCallback[typeof(Destructible)] = (obj) => { DisableDestructible(obj); };
        disableCallback[typeof(GameObject)] = (obj) => { DisableGameObject(obj); };
        respectsConditionCallback[typeof(Destructible)] = (obj) => DestructibleRespectsCondition(obj);
        respectsConditionCallback[typeof(GameObject)] = (obj) => GameObjectRespectsCondition(obj);

        base.OnEnable();
    }

    public override void Update()
    {
        //do nothing
    }

    private void EnableDestructible(Object obj)
    {
        var destructible = obj as Destructible;
        if (destructible != null)
        {
            destructible.DestroyedEvent += base.Update;
        }
    }

    private void EnableGameObject(Object obj)
    {
        GameObject go = obj as GameObject;
        if (go == null)
            return;
        EnableDestructible(go.GetComponent<Destructible>());
    }

    private void DisableDestructible(Object obj)
    {
        var destructible = obj as Destructible;
        if (destructible != null)
        {
            destructible.DestroyedEvent -= base.Update;
        }
    }

    private void DisableGameObject(Object obj)
    {
        GameObject go = obj as GameObject;
        if (go == null)
            return;
        DisableDestructible(go.GetComponent<Destructible>());
    }

    private bool DestructibleRespectsCondition(Object obj)
    {
        var destructible = obj as Destructible;
        return destructible == null || destructible.wasDestroyed;
    }

    private bool GameObjectRespectsCondition(Object obj)
    {
        GameObject go = obj as GameObject;
        return go == null || DestructibleRespectsCondition(go.GetComponent<Destructible>());
    }
}
