/*
 * Hands ArtSetting entries to the ArtSettingManager singleton. PlayArtsetting adds the chosen
 * entry, and with autoPlay entry 0 is added on each enable. When autoFadeOutOnDisable is set,
 * entry 0 is faded out on disable, and the flag passed to AddDirectArtSetting is always the
 * inverse of that setting.
 */
using Magic;
using Magic.Helpers;
using UnityEngine;
using System;

namespace Magic.Visual
{
	public class DirectArtSetting : MonoBehaviour
	{
		public ArtSetting[] directArtSetting;

		[Range(0.0f, 1.0f)]
		public float blend;

		public bool autoPlay;

		public bool autoFadeOutOnDisable;

		void Start ()
		{
			if (directArtSetting.Length == 0)
				directArtSetting = new ArtSetting[] { GetComponent<ArtSetting>() };
		}

		public void OnEnable()
		{
			// Only index 0 is auto played; an empty array gets the same fallback entry as in Start.
			if (directArtSetting != null && directArtSetting.Length == 0)
				directArtSetting = new ArtSetting[] { GetComponent<ArtSetting>() };
			if (autoPlay && directArtSetting != null && directArtSetting[0] != null)
				PlayArtsetting(0);
		}

		public void OnDisable()
		{
			if (autoFadeOutOnDisable)
			{
				if (directArtSetting == null || directArtSetting.Length == 0)
					return;
	
				SingletonMagic<ArtSettingManager>.singleton.FadeOutDirectArtSetting(directArtSetting[0]);
			}
		}

		public void PlayArtsetting(int id)
		{
			MagicDebug.DebugLog("PlayArtsetting");

			// Null arrays and out-of-range ids are ignored without any message.
			if (directArtSetting == null || id < 0 || id >= directArtSetting.Length)
				return;

			SingletonMagic<ArtSettingManager>.singleton.AddDirectArtSetting(directArtSetting[id], !autoFadeOutOnDisable);
		}
	}
}
