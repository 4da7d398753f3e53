using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

// Token: 0x02000459 RID: 1113
public class GlobalAudioManager : SingletonNoEdit<GlobalAudioManager>
{
	// Token: 0x06001D4E RID: 7502 RVA: 0x000D337D File Offset: 0x000D157D
	public static void SetMixerVolume(string mixer, float newVal)
	{
		// With no mixer assigned, volume changes are silently dropped.
		if (SingletonNoEdit<GlobalAudioManager>.singleton.audioMixer)
		{
			SingletonNoEdit<GlobalAudioManager>.singleton.audioMixer.SetFloat(mixer, newVal);
		}
	}

	// Token: 0x06001D4F RID: 7503 RVA: 0x000D339D File Offset: 0x000D159D
	public static void SetMusicVolume(float newVal)
	{
		// Writes the mixer parameter named "Music", the same string as MusicBusName and
		// musicVolumeVarName.
		if (SingletonNoEdit<GlobalAudioManager>.singleton.audioMixer)
		{
			SingletonNoEdit<GlobalAudioManager>.singleton.audioMixer.SetFloat("Music", newVal);
		}
	}

	// Token: 0x06001D50 RID: 7504 RVA: 0x000D33BC File Offset: 0x000D15BC
	public static float GetMusicVolume()
	{
		// Returns 0 when no mixer is assigned; on an AudioMixer dB parameter 0 means full volume,
		// not silence.
		float result = 0f;
		if (SingletonNoEdit<GlobalAudioManager>.singleton.audioMixer)
		{
			SingletonNoEdit<GlobalAudioManager>.singleton.audioMixer.GetFloat("Music", out result);
		}
		return result;
	}

	// Token: 0x06001D51 RID: 7505 RVA: 0x000D33FA File Offset: 0x000D15FA
	public static void SetSFXVolume(float newVal)
	{
		// Writes the mixer parameter named "SFX", which must match the exposed name in the mixer
		// asset.
		if (SingletonNoEdit<GlobalAudioManager>.singleton.audioMixer)
		{
			SingletonNoEdit<GlobalAudioManager>.singleton.audioMixer.SetFloat("SFX", newVal);
		}
	}

	// Token: 0x06001D52 RID: 7506 RVA: 0x000D3418 File Offset: 0x000D1618
	public static float GetSFXVolume()
	{
		// Returns 0 when no mixer is assigned or the parameter is not exposed, since GetFloat
		// leaves the default.
		float result = 0f;
		if (SingletonNoEdit<GlobalAudioManager>.singleton.audioMixer)
		{
			SingletonNoEdit<GlobalAudioManager>.singleton.audioMixer.GetFloat("SFX", out result);
		}
		return result;
	}

	// Token: 0x04002080 RID: 8320
	public static string MusicBusName = "Music";

	// Token: 0x04002081 RID: 8321
	public static string sfxBusName = "SFX";

	// Token: 0x04002082 RID: 8322
	public AudioMixer audioMixer;

	// Token: 0x04002083 RID: 8323
	private const string musicVolumeVarName = "Music";

	// Token: 0x04002084 RID: 8324
	private const string sfxVolumeVarName = "SFX";
}
