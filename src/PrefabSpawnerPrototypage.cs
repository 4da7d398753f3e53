/*
 * While active, spawns prefab at this object's position with no rotation, once immediately and
 * then every delay seconds. Deactivating the object stops the loop; each enable starts a new one.
 */
using System.Collections;
using UnityEngine;

public class PrefabSpawnerPrototypage : MonoBehaviour
{

    public GameObject prefab;

    public float delay = 1;

    private Transform trans;

    private void OnEnable()
    {
        trans = GetComponent<Transform>();
        StartCoroutine(Spawn());
    }

    IEnumerator Spawn()
    {
        while (true)
        {
            Instantiate(prefab, trans.position, Quaternion.identity);
            yield return new WaitForSeconds(delay);
        }


    }

}
