/*
 * The first component passed in for a given T is stored in a static slot shared by all holders of
 * that T. Any later one has its GameObject destroyed 0.1 seconds afterwards.
 */
using UnityEngine;
using Magic.Helpers;

public class SingletonVar<T> where T : MonoBehaviour
{
    private static T instance;

    public SingletonVar(T instanceParam)
    {
        if (instance == null)
        {
            instance = instanceParam;
        }
        else
        {
            MagicUtility.RunAfter(instanceParam, () => DestroySelf(instanceParam), 0.1f);
        }
    }

    private void DestroySelf(T instanceParam)
    {
        MagicGameObject.Destroy(instanceParam.gameObject);
    }

    public T GetInstance()
    {
        return instance;
    }
}
