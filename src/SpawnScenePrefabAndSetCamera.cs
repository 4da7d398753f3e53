/*
 * While enabled, keeps an instance of toSpawn at (-3000, -3000) and locks the player camera to its
 * child CameraTargetEditor's position; disabling releases the camera and destroys that instance.
 */
using UnityEngine;

public class SpawnScenePrefabAndSetCamera : MonoBehaviour
{
	public GameObject toSpawn;
	private GameObject spawned;

	private void OnEnable()
	{
		if(toSpawn)
		{
			spawned = Instantiate(toSpawn, new Vector3(-3000, -3000), Quaternion.identity);
			PlayerCamera.singleton.BlockCameraPositionTo(spawned.GetComponentInChildren<CameraTargetEditor>().transform.position);
		}
	}

	private void OnDisable()
	{
		if(PlayerCamera.singleton)
		{
			PlayerCamera.singleton.StopBlockPosition();
		}

		if(spawned)
		{
			Magic.Helpers.MagicGameObject.Destroy(spawned);
		}
	}
}
