/*
 * Opens an in-game menu over the player camera and closes it again, restoring the camera. Init
 * snapshots the camera state, zeroes the handler offsets, can lock the camera onto a target, fades
 * the menu in and loads a sound bank prefab from an asset bundle; Exit undoes each step. The fades
 * drive a CanvasGroup alpha with unscaled time, so they run even when the time scale is zero.
 * After Exit, the bundle is unloaded one real second later by a coroutine hosted on the global
 * gameplay manager instead of this component.
 */
using System.Collections;
using UnityEngine;
using System.Linq;
using Magic.Helpers;

public class AdditionalMenuUI : MonoBehaviour {
	public GameObject menuGameObject;
	public CameraTargetEditor camTarget;
	public bool lockCamera = true;
	[Header("Sound Bundle")]
	public string soundBankPrefabName;
	/// <summary>
	/// A null bundle reference or an empty BundleName skips sound bank loading entirely.
	/// </summary>
	public BundleReference soundBankBundle;
	protected bool fadeOnExit = true;
	/// <summary>
	/// True from SaveOldCamValue until ReinitOldCamValue, so the camera is restored only once per
	/// snapshot.
	/// </summary>
	private bool oldCamInit;
	private Vector3 oldCamPosition;
	private float oldCamFOV;
	private float oldCamCompEffectiveFieldOfView;
	private Vector3 oldCamCompPos;
	private Quaternion oldCamCompRot;
	private bool oldCamSwitchState;
	private bool oldCamRandomMove;
	private bool oldCamEnabledMovementBehavior;
	/// <summary>
	/// Set only when Init actually blocked the camera position, so Exit calls StopBlockPosition
	/// only in that case.
	/// </summary>
	private bool needtoUnlockCamera;
	private Vector3 oldCineLocalPos;
	private Quaternion oldCineLocalRot;
	private Vector3 oldMultiLocalPos;
	private Quaternion oldMultiLocalRot;
	private AssetBundle soundBankAssetBundle;

	public bool FadeOnExit { set => fadeOnExit = value; }

	public virtual void Init()
	{
		// The snapshot must be taken before the handler offsets are zeroed below; otherwise Exit
		// would restore the zeros instead of the real offsets.
		SaveOldCamValue();
		SingletonNoEdit<PlayerCamera>.singleton.toolAndCineOffsetHandler.localPosition = Vector3.zero;
		SingletonNoEdit<PlayerCamera>.singleton.toolAndCineOffsetHandler.localRotation = Quaternion.identity;
		SingletonNoEdit<PlayerCamera>.singleton.multiPlayerEffectsHandler.localPosition = Vector3.zero;
		SingletonNoEdit<PlayerCamera>.singleton.multiPlayerEffectsHandler.localRotation = Quaternion.identity;
		if (camTarget == null)
		{
			camTarget = this.GetComponentInChildren<CameraTargetEditor>();
		}
		// With no assigned or child CameraTargetEditor, the camera is left free and
		// needtoUnlockCamera stays false.
		if (lockCamera && camTarget)
		{
			SingletonNoEdit<PlayerCamera>.singleton.SetPosition(camTarget.transform.position);
			SingletonNoEdit<PlayerCamera>.singleton.SetCameraCompPosition(camTarget.transform.position);
			SingletonNoEdit<PlayerCamera>.singleton.SetCameraCompLocalPosition(Vector3.zero);
			// Random camera motion is switched off while locked; its earlier enabled state is
			// already saved and is put back on Exit.
			if (SingletonNoEdit<PlayerCamera>.singleton.cameraRandomMove)
			{
				SingletonNoEdit<PlayerCamera>.singleton.cameraRandomMove.enabled = false;
			}
			FightZoom.StopZoomInstant();
			SingletonNoEdit<PlayerCamera>.singleton.BlockCameraPositionTo(camTarget.transform.position, 1f);
			needtoUnlockCamera = true;
		}
		if (menuGameObject)
		{
			// Alpha is forced to 0 first, so the fade always starts from invisible. Without a
			// CanvasGroup the setter does nothing.
			menuAlpha = 0;
			menuFadeInCoroutine = StartCoroutine(FadeInMenu());
		}
		StartCoroutine(InstantiateSoundBank());
	}
	
	private IEnumerator InstantiateSoundBank()
	{
		if (soundBankBundle == null || soundBankBundle.BundleName == string.Empty)
			yield break;
		
		// The platform directory plus the bundle name is the file path; loaded bundles are matched
		// by the bundle name, so an open bundle is reused rather than loaded a second time.
		var path = AssetBundleCustomManager.GetDirectoryDependingOnPlatform() + "/" + soundBankBundle.BundleName;
		
		// Search in a currently loaded bundle
		soundBankAssetBundle = AssetBundle.GetAllLoadedAssetBundles().FirstOrDefault(b => b.name == soundBankBundle.BundleName);

		// Only when no loaded bundle has a matching name does the coroutine wait one frame and
		// then load the file synchronously from the path.
		if (soundBankAssetBundle == null)
		{
			// Skip a frame
			yield return null;
			
			// Load the bundle
			soundBankAssetBundle = AssetBundle.LoadFromFile(path);
		}

		if (soundBankAssetBundle == null)
			yield break;
		
		// The prefab becomes a child of this transform, so it is destroyed along with the menu
		// object.
		var prefab = soundBankAssetBundle.LoadAsset<GameObject>(soundBankPrefabName);
		Instantiate(prefab, transform);
	}

	public virtual void Exit()
	{
		// The null check keeps a second Exit call from starting another fade-out while one is
		// still running.
		if (menuGameObject && menuFadeOutCoroutine == null)
		{
			menuFadeOutCoroutine = StartCoroutine(FadeOutMenu());
		}
		if (needtoUnlockCamera)
		{
			SingletonNoEdit<PlayerCamera>.singleton.StopBlockPosition();
		}
		ReinitOldCamValue();
		
		// Unload soundbank
		if (soundBankAssetBundle)
		{
			SingletonMagic<GlobalGameplayManager>.singleton.StartCoroutine(UnloadSoundBundle());
		}

		// The menu is disabled one frame later, passing the fadeOnExit flag that the FadeOnExit
		// setter can change.
		MagicUtility.RunAfterOneFrame(this, () => { PlayerUI.GetPlayerUI().DisableAdditionalMenu(fadeOnExit); });
	}
	
	private IEnumerator UnloadSoundBundle()
	{
		// Real-time wait, so a zero time scale does not stall it; Unload(true) also unloads every
		// asset loaded from the bundle.
		yield return new WaitForSecondsRealtime(1);
		if (soundBankAssetBundle != null)
		{
			soundBankAssetBundle.Unload(true);
		}
	}

	private void SaveOldCamValue()
	{
		oldCamPosition = SingletonNoEdit<PlayerCamera>.singleton.GetPosition(true);
		oldCamFOV = SingletonNoEdit<PlayerCamera>.singleton.DesiredFieldOfView;
		oldCamCompEffectiveFieldOfView = SingletonNoEdit<PlayerCamera>.singleton.GetCameraCompEffectiveFieldOfView();
		oldCamCompPos = SingletonNoEdit<PlayerCamera>.singleton.cameraComp.transform.localPosition;
		oldCamCompRot = SingletonNoEdit<PlayerCamera>.singleton.cameraComp.transform.localRotation;
		oldCamSwitchState = CinematicManager.CameraSwitching.enabled;
		oldCamEnabledMovementBehavior = SingletonNoEdit<PlayerCamera>.singleton.EnabledMovementBehavior;
		if (SingletonNoEdit<PlayerCamera>.singleton.cameraRandomMove)
		{
			oldCamRandomMove = SingletonNoEdit<PlayerCamera>.singleton.cameraRandomMove.enabled;
		}
		oldCineLocalPos = SingletonNoEdit<PlayerCamera>.singleton.GetCineLocalPosition();
		oldCineLocalRot = SingletonNoEdit<PlayerCamera>.singleton.GetCineLocalRotation();
		oldMultiLocalPos = SingletonNoEdit<PlayerCamera>.singleton.multiPlayerEffectsHandler.localPosition;
		oldMultiLocalRot = SingletonNoEdit<PlayerCamera>.singleton.multiPlayerEffectsHandler.localRotation;
		oldCamInit = true;
	}

	private void ReinitOldCamValue()
	{
		// Without a prior snapshot, nothing is restored, so calling Exit twice does not reapply
		// stale values.
		if (oldCamInit)
		{
			SingletonNoEdit<PlayerCamera>.singleton.multiPlayerEffectsHandler.localPosition = oldMultiLocalPos;
			SingletonNoEdit<PlayerCamera>.singleton.multiPlayerEffectsHandler.localRotation = oldMultiLocalRot;
			SingletonNoEdit<PlayerCamera>.singleton.toolAndCineOffsetHandler.localPosition = oldCineLocalPos;
			SingletonNoEdit<PlayerCamera>.singleton.toolAndCineOffsetHandler.localRotation = oldCineLocalRot;
			SingletonNoEdit<PlayerCamera>.singleton.SetPosition(oldCamPosition);
			SingletonNoEdit<PlayerCamera>.singleton.DesiredFieldOfView = oldCamFOV;
			SingletonNoEdit<PlayerCamera>.singleton.cameraComp.transform.localPosition = oldCamCompPos;
			SingletonNoEdit<PlayerCamera>.singleton.cameraComp.transform.localRotation = oldCamCompRot;
			SingletonNoEdit<PlayerCamera>.singleton.SetCameraCompEffectiveFieldOfView(oldCamCompEffectiveFieldOfView);
			SingletonNoEdit<PlayerCamera>.singleton.EnabledMovementBehavior = oldCamEnabledMovementBehavior;
			CinematicManager.CameraSwitching.enabled = oldCamSwitchState;
			if (SingletonNoEdit<PlayerCamera>.singleton.cameraRandomMove)
			{
				SingletonNoEdit<PlayerCamera>.singleton.cameraRandomMove.enabled = oldCamRandomMove;
			}
			oldCamInit = false;
		}
	}

	#region Menu Fade In / Out
	
	private const float MENU_FADEIN_DURATION = 1f;
	private const float MENU_FADEOUT_DURATION = 0.5f;
	
	/// <summary>
	/// Looks up the CanvasGroup lazily and caches it. The getter returns -1 when there is none,
	/// which both fade coroutines treat as a sentinel.
	/// </summary>
	private float menuAlpha
	{
		get
		{
			if (menuGroup == null)
				menuGroup = menuGameObject.GetComponent<CanvasGroup>();
			
			return menuGroup == null ? -1 : menuGroup.alpha;
		}
		set
		{
			if (menuGroup == null)
				menuGroup = menuGameObject.GetComponent<CanvasGroup>();
			
			if (menuGroup != null)
				menuGroup.alpha = value;
		}
	}

	protected Coroutine menuFadeInCoroutine;
	protected Coroutine menuFadeOutCoroutine;
	private CanvasGroup menuGroup;

	protected IEnumerator FadeOutMenu()
	{
		float t = 0;
		var startTime = Time.unscaledTime;
		var startValue = menuAlpha;

		// With no CanvasGroup, the fade-out just deactivates the menu object at once.
		if (startValue != -1)
		{
			while (t <= 1)
			{
				yield return null;
				// Progress is elapsed time over 0.5 s. For example, 0.25 s gives t = 0.5, so alpha
				// is halfway from its start value to 0. The loop ends once t passes 1, and alpha
				// is then set to exactly 0.
				t = (Time.unscaledTime - startTime) / MENU_FADEOUT_DURATION;

				menuAlpha = Mathf.Lerp(startValue, 0, t);
			}

			menuAlpha = 0;
			menuFadeOutCoroutine = null;
		}
		else
			menuGameObject.SetActive(false);
	}

	protected IEnumerator FadeInMenu()
	{
		float t = 0;
		var startTime = Time.unscaledTime;
		var startValue = menuAlpha;
		
		// With no CanvasGroup, the fade-in does nothing.
		if (startValue != -1)
		{
			while (t <= 1)
			{
				yield return null;
				// Over the 1 s duration, starting from 0, alpha after 0.4 s is Lerp(0, 1, 0.4) =
				// 0.4.
				t = (Time.unscaledTime - startTime) / MENU_FADEIN_DURATION;

				menuAlpha = Mathf.Lerp(startValue, 1f, t);
			}

			menuAlpha = 1f;
			menuFadeInCoroutine = null;
		}
	}

	#endregion
}
