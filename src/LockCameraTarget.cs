/*
 * Serializable data for a camera lock: a target, how long to stay on it, and a speed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class LockCameraTarget
{
	public Transform target;
	public float timeToStayIn;
	public float speed = 50f;
}
