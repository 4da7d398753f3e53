/*
 * Preloads a video prefab from Resources when enabled and plays it on demand. It plays either once
 * as an intro before the map selector opens, or as a replay that returns to the menu. Both
 * playback coroutines wait for the prefab, call Display to create or reactivate the instance, then
 * poll its PlayVideoWhenIdle until playback starts and then ends. Cancel hides the instance and
 * resets the replay guard and the back-navigation flag.
 */
using UnityEngine;
using System.Collections;

public class LoadVideoAndPlayIfNeeded : MonoBehaviour
{
	public string path;
	public GameModeMenu toLoadIfAlreadyDisplayed;
	Coroutine run = null;
	public bool canSkip = true;
	public GameObject prefab = null;
	GameObject instance = null;
	PlayVideoWhenIdle videoPlayer = null;

	void OnEnable()
	{
		LoadObject();
	}

	void LoadObject ()
	{
		StartCoroutine(LoadObjectAsync(path));
	}

	IEnumerator LoadObjectAsync (string path)
	{
		// Unity's bool conversion also treats a destroyed instance as missing. The load is skipped
		// once an instance exists or a prefab is assigned.
		if( instance == false )
		{
			GameObject prefabLoc = prefab;
			if( prefabLoc == null )
			{
				ResourceRequest request = Resources.LoadAsync<GameObject>(path);
				yield return request;
				prefab = request.asset as GameObject;
			}
		}
	}

	public void WaitForLoadedThenDisplayThenLoadMapSelector()
	{
		// The saved flag is set before playback, so the intro plays at most once per save and
		// later calls go straight to the map selector.
		if( !SaveManager.GetSavedData().savedGameValues.alreadyDisplayedIntroVideo )
		{
			SaveManager.GetSavedData().savedGameValues.alreadyDisplayedIntroVideo = true;
			StartCoroutine(DisplayWhenLoadedThenLoadMapSelector());
		}
		else if( toLoadIfAlreadyDisplayed )
			toLoadIfAlreadyDisplayed.LoadMapSelector();
	}
	
	IEnumerator DisplayWhenLoadedThenLoadMapSelector()
	{
		canSkip = true;
		while( prefab == null )
		{
			yield return null;
		}
		
		if( toLoadIfAlreadyDisplayed )
			toLoadIfAlreadyDisplayed.PauseMenuMusic();
		
		Display(false);
		
		// Waiting for playback to start first keeps the next loop from ending before the video has
		// begun.
		while( !videoPlayer.isVideoPlaying )
		{
			yield return null;
		}
		
		while( videoPlayer.isVideoPlaying )
		{
			yield return null;
		}
		
		if( toLoadIfAlreadyDisplayed )
			toLoadIfAlreadyDisplayed.LoadMapSelector();
	}	
	
	public void WaitForLoadedThenDisplayThenComeBack()
	{
		// run stops a second replay from starting while one is in progress. DisplayThenComeBack
		// and Cancel clear it.
		if (run == null)
		{
			run = StartCoroutine(DisplayThenComeBack());
		}
	}

	IEnumerator DisplayThenComeBack()
	{
		canSkip = true;
		if( toLoadIfAlreadyDisplayed )
			toLoadIfAlreadyDisplayed.PauseMenuMusic();
		
		while( prefab == null )
		{
			yield return null;
		}

		Display(true, true);
		// Back navigation is blocked while the video plays and restored one frame after it ends.
		toLoadIfAlreadyDisplayed.canGoBackFromSubMenu = false;
		while( !videoPlayer.isVideoPlaying )
		{
			yield return null;
		}
		
		while( videoPlayer.isVideoPlaying )
		{
			yield return null;
		}
	
		yield return null;
		toLoadIfAlreadyDisplayed.canGoBackFromSubMenu = true;
		if( toLoadIfAlreadyDisplayed )
			toLoadIfAlreadyDisplayed.ResumeMenuMusic();
		run = null;
	}

	void Nothing()
	{
	}

	public void Display( bool showMenuAtEnd = false, bool hideMenuAtStart = true )
	{
		if( instance == false )
		{
			if( prefab )
			{
				instance = Instantiate(prefab) as GameObject;
				videoPlayer = instance.GetComponentInChildren<PlayVideoWhenIdle>();
				videoPlayer.ShowMenuAtEnd = showMenuAtEnd;
				videoPlayer.hideMenuAtStart = hideMenuAtStart;
			}
		}
		else
		{
			instance.SetActive(true);
			videoPlayer = instance.GetComponentInChildren<PlayVideoWhenIdle>();
			videoPlayer.ShowMenuAtEnd = showMenuAtEnd;
			videoPlayer.hideMenuAtStart = hideMenuAtStart;
			// Unity runs Start only once per component, so on a reused instance it is called here
			// to restart playback with the new settings.
			videoPlayer.Start();
		}
	}

	public void Cancel()
	{
		StopAllCoroutines();
		if( instance )
		{
			instance.SetActive(false);
		}
		
		if( videoPlayer )
			videoPlayer.StopAllCoroutines();

		toLoadIfAlreadyDisplayed.canGoBackFromSubMenu = true;
		run = null;
	}
}
