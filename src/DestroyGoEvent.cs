/*
 * Returns toDestroy to the prefab pool when DestroyGo is invoked.
 */
using UnityEngine;

public class DestroyGoEvent : MonoBehaviour {

	public GameObject toDestroy;

	public void DestroyGo(){
		PrefabPool.Release(toDestroy, false);
	}
}
