/*
 * Only stores a minimumLoadingTime inspector value; it has no behaviour.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MinimumLoadingTime : MonoBehaviour
{
	#region vars

	public float minimumLoadingTime;

	#endregion
}
