/*
 * Drives the feedback of a cloud: a scaled indicator, grab and exit sounds, and a lightning effect
 * that follows the cloud. SetFeedBackScale hides the indicator at zero and otherwise sizes it
 * between the minimum and maximum. SpawnLight spawns the small or big effect, resets the indicator
 * to zero, and adds a FollowPosition so the effect tracks this transform.
 */
using UnityEngine;

using Magic.Helpers;
using DarkTonic.MasterAudio;

public class CloudLightning : MonoBehaviour
{
	[Header("Links")]
	public Transform toScaleFeedBack;

	[Header("FXs")]
	[FxNameAttribute]
	public string toSpawn;
	[FxNameAttribute]
	public string toSpawnBig;

	[Header("Values")]
	public float minFeedBackScale = 0;
	public float maxFeedBackScale = 1f;
	public float timeToGoMax = 3f;

	public float ratioBig = 0.5f;

	[Header("Sounds")]
	public string onGetOnCloudSound = "GPE_Cloud_Grab";
	public string onGetOutCloudSound = "GPE_Cloud_Exit";

	/// <summary>
	/// scale is the Mathf.Lerp factor, which clamps it to 0–1; with the default 0 and 1, a scale of
	/// 0.5 gives a uniform scale of 0.5. At or below 0 the object is deactivated.
	/// </summary>
	public void SetFeedBackScale(float scale)
	{
		if (toScaleFeedBack)
		{
			toScaleFeedBack.gameObject.SetActive(scale > 0);
			toScaleFeedBack.localScale = Vector3.one * Mathf.Lerp(minFeedBackScale, maxFeedBackScale, scale);
		}
	}

	public void OnGetOnCloud()
	{
		MasterAudio.FireCustomEvent(onGetOnCloudSound, gameObject, "CloudLightning OnGetOnCloud");
	}

	public void OnGetOutCloud()
	{
		MasterAudio.FireCustomEvent(onGetOutCloudSound, gameObject, "CloudLightning OnGetOutCloud");
	}

	/// <summary>
	/// reset feedbackScale
	/// </summary>
	public void SpawnLight(bool big)
	{
		GameObject fxSpawned = null;
		if (big)
		{
			fxSpawned = FxSpawner.SpawnFx(toSpawnBig, transform.position, Quaternion.identity, true);
		}
		else
		{
			fxSpawned = FxSpawner.SpawnFx(toSpawn, transform.position, Quaternion.identity, true);
		}

		SetFeedBackScale(0f);

		if (fxSpawned != null)
		{
			FollowPosition foll = fxSpawned.AddComponent<FollowPosition>();
			foll.destroyOnDisable = true;
			foll.followThis = transform;
			foll.moveThis = fxSpawned.transform;
		}
	}
}
