/*
 * At Start, instantiates each non-null prefab in toSpawn as a child with a zero local position and
 * unit scale, and registers it with the required SimpleReference.
 */
using UnityEngine;
using UnityEngine.Serialization;
using NaughtyAttributes;

[RequireComponent(typeof(SimpleReference))]
public class SpawnChildGameObject : MonoBehaviour
{
    public SimpleReference simpleReference;
    public GameObject[] toSpawn;

    public void Start()
    {
        // Falls back to this object's SimpleReference when none is assigned.
        if (simpleReference == null)
        {
            simpleReference = GetComponent<SimpleReference>();
        }
        foreach(GameObject prefab in toSpawn)
        {
            if (prefab)
            {
                SpawnGameObject(prefab);
            }
        }
    }

    private void SpawnGameObject(GameObject prefab)
    {
        GameObject instance = Instantiate(prefab, this.transform);
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localScale = Vector3.one;
        if (simpleReference)
        {
            simpleReference.AddReference(instance);
        }
    }
}
