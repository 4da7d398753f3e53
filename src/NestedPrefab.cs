/*
 * In Awake, creates an instance of the prefab as a child of this object and places it at the local
 * origin.
 */
using UnityEngine;

public class NestedPrefab : MonoBehaviour
{
    public GameObject prefab;

    public void Awake()
    {
        GameObject go = Instantiate(prefab, this.transform);
        go.transform.localPosition = Vector3.zero;
    }
}
