/*
 * Handles a coin or scroll that can be picked up. Awake subscribes InitCollectible to
 * AllScenesLoaded, which restarts WaitAndInit on the gameplay manager; until that finishes, isInit
 * stays false and triggers are ignored. WaitAndInit reads the save state and applies the collected
 * or normal material. A pickup on a matching layer records the collectible in save data only the
 * first time; coins add value and may raise tutorials and achievements, and scrolls open the
 * viewer or an unlock notice. The pickup then spawns its effect and returns the object to the
 * pool.
 */
using Magic.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(CircleCollider2D))]
public class CoinCollectible : MonoBehaviour, IFxReferences
{
	public enum CollectibleType
	{
		Coin,
		Scroll,
	}

	public enum CollectibleValue
	{
		Small,
		Medium,
		Large,
	}

	public CollectibleType type;
	public CollectibleValue value;

	/// <summary>
	/// Coin amount credited on pickup; it is 1 until Start replaces it with GetRealValue.
	/// </summary>
	int realValue = 1;

	/// <summary>
	/// Together with the level name and type, this finds the CollectibleData and save entry, so two
	/// collectibles of the same type and index in a level resolve to the same entry.
	/// </summary>
	public int index;

	public int Index
	{
		get
		{
			return index;
		}

		set
		{
			index = value;
		}
	}

	/// <summary>
	/// ToString("00") pads to two digits, so index 7 of type Coin ends in _07_Coin; without a level
	/// descriptor the name starts with an underscore.
	/// </summary>
	public string CollectibleName
	{
		get
		{
			string mapName = SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor == null ? string.Empty : SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor.levelName;

			return mapName + "_" + index.ToString("00") + "_" + type.ToString();
		}
	}

	/// <summary>
	/// alreadyPicked blocks a second pickup of this instance; alreadyUnlocked mirrors the save data
	/// and decides whether a pickup writes to it.
	/// </summary>
	bool alreadyPicked = false;
	bool alreadyUnlocked = false;

	[Header("Pick up")]
	public LayerMask layerMask;

	[Header("Visual")]
	public Material normalVisual;
	public Material alreadyUnlockedVisual;
	public MeshRenderer meshRenderer;
	public CustomAnimator animator;

	[FxName]
	public string fxToSpawnOnPickUp;

	[Header("Sound")]
	public string pickScrollSound;

	/// <summary>
	/// Reports the pickup effect name; the setter ignores assignments.
	/// </summary>
	public List<string> FxReferences
	{
		get
		{
			return new List<string>
			{
				fxToSpawnOnPickUp
			};
		}
		set
		{
		}
	}

	bool isInit = false;

	[Header("Debug")]
	public bool debug = false;
	public string debugCollectibleName;

	public void Start()
	{
		if (Application.isPlaying)
		{
			realValue = GetRealValue();
		}
	}

	/// <summary>
	/// Removes the AllScenesLoaded listener added in Awake.
	/// </summary>
	private void OnDestroy()
	{
		if (Application.isPlaying)
		{
			EventManager.RemoveListener(CustomMessage.AllScenesLoaded, InitCollectible);
		}

		if (waitInit != null)
		{
			StopCoroutine(waitInit);
			waitInit = null;
		}
	}

	private void Awake()
	{
		if (Application.isPlaying)
		{
			if (animator == null)
			{
				animator = GetComponentInChildren<CustomAnimator>();
			}

			EventManager.AddListener(CustomMessage.AllScenesLoaded, InitCollectible);
		}
	}

	Coroutine waitInit;
	/// <summary>
	/// Clears the picked and init flags, so triggers are ignored until WaitAndInit finishes. The
	/// coroutine runs on the gameplay manager rather than on this object, so deactivating this
	/// object does not stop it. Does nothing without a gameplay manager.
	/// </summary>
	public void InitCollectible(object obj)
	{
		if (!Application.isPlaying)
			return;

		if (SingletonMagic<GlobalGameplayManager>.singleton == null)
		{
			return;
		}

		isInit = false;
		alreadyPicked = false;

		if (waitInit != null)
		{
			StopCoroutine(waitInit);
		}

		if (waitInit == null)
		{
			waitInit = SingletonMagic<GlobalGameplayManager>.singleton.StartCoroutine(WaitAndInit());
		}
	}

	/// <summary>
	/// Waits for save init and one fixed update before asking the save whether this collectible is
	/// collected. The material is swapped only when a CustomAnimator exists, and only after it
	/// reports initDone; the renderer's own material is destroyed first when it differs from the
	/// shared one.
	/// </summary>
	IEnumerator WaitAndInit()
	{
		alreadyUnlocked = false;
		yield return new WaitWhile(() => { return SaveManager.InitDone == false; });

		yield return new WaitForFixedUpdate();

		CollectibleData colData = GlobalParam.CollectibleList.GetCollectible(GetAssociatedMapName(), Index, ConvertType());

		alreadyUnlocked = SaveManager.GetSavedData().collectibleSaveData.IsCollected(colData);

		if (animator == null)
		{
			animator = GetComponentInChildren<CustomAnimator>();
		}

		if (animator)
		{
			while (!animator.initDone)
			{
				yield return null;
			}

			Material toAssign = alreadyUnlocked ? alreadyUnlockedVisual : normalVisual;

			if (toAssign)
			{
				if (meshRenderer.material != meshRenderer.sharedMaterial)
				{
					DestroyImmediate(meshRenderer.material);
				}
				meshRenderer.material = toAssign;
			}
		}

		isInit = true;
		waitInit = null;
	}

	/// <summary>
	/// Only layers in layerMask count: 1 &lt;&lt; layer tests that layer's bit, so layer 8 checks
	/// bit value 256.
	/// </summary>
	public void OnTriggerEnter2D(Collider2D col)
	{
		if (!isInit || alreadyPicked)
		{
			return;
		}

		if (((1 << col.gameObject.layer) & layerMask.value) != 0)
		{
			PlayerUI playerUI = PlayerUI.GetPlayerUI();
			playerUI.SetCollectibleInfoVisibility(true, false);

			Custom2DController controller = col.GetComponentInParent<Custom2DController>();

			// The adventure coin tally and statistics are updated when a controller is found and
			// this index has not been counted yet, whatever the save state.
			if (controller && type == CollectibleType.Coin)
			{
				if (!SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CoinsAlreadyCollected(index))
				{
					StatisticsManager.CoinsCollected(controller, realValue);
					SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.AddCoinCollectible(index, controller, GetCoinSizeInfo(), alreadyUnlocked);
				}
			}

			CollectibleData.CollectibleType collectibleType = ConvertType();
			string collectibleInstanceName = GetAssociatedMapName();
			CollectibleData colData = GlobalParam.CollectibleList.GetCollectible(collectibleInstanceName, Index, collectibleType);

			// Save data changes only on the first collection; an already collected item still
			// disappears and plays its effect. A missing CollectibleData only logs.
			if (!alreadyUnlocked && colData != null)
			{
				AllSavedData savedData = SaveManager.GetSavedData();

				savedData.collectibleSaveData.SetCollected(collectibleInstanceName, Index, collectibleType, false);

				switch (type)
				{
					case CollectibleType.Coin:
						// The count before adding means the skin tutorial flag is set only by the
						// pickup that crosses tutorialCoinCount: with threshold 100, going from 95
						// to 100 sets it, while a later pickup from 100 does not.
						int previousCoins = savedData.savedGameValues.coinsCount;

						savedData.savedGameValues.AddCollectedCoins(realValue);

						SingletonNoEdit<AchievementManager>.singleton.CheckAchievementsStatusByName (AchievementName.PickUp100Coins, null);
						SingletonNoEdit<AchievementManager>.singleton.CheckAchievementsStatusByName (AchievementName.ThousandCoins, null);

						// Handle skinTutorial
						if (!GlobalSettingsInfo.singleton.demoMode && previousCoins < GlobalGameParam.singleton.tutorialCoinCount && savedData.savedGameValues.coinsCount >= GlobalGameParam.singleton.tutorialCoinCount)
						{
							savedData.savedGameValues.needToDisplaySkinTutorial = true;
						}

						// The coin hint is shown once, and only when no dialog, hint, panel name
						// or boss bar is on screen; otherwise a later coin tries again.
						if (!savedData.savedGameValues.alreadyDisplayedCoinTutorial && !playerUI.DialogActive() && !playerUI.HintActive() && playerUI.panelNameInstance == null && !playerUI.bossLifeBarActivated)
						{
							playerUI.ApplyHint(GlobalParam.HintList.firstCoinTutorial, 5);
							savedData.savedGameValues.alreadyDisplayedCoinTutorial = true;
						}
						break;
					case CollectibleType.Scroll:
						SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.AddScrollCollectible();
						MasterAudio.FireCustomEvent(pickScrollSound, transform, false);

						OpenMapSelection();

						SingletonNoEdit<AchievementManager>.singleton.CheckAchievementsStatusByName (AchievementName.AllScrolls, null);
						break;
				}
			}
			else if (!alreadyUnlocked)
			{
				MagicDebug.DebugLog("Coin collectible null for : " + CollectibleName, null);
			}

			// alreadyPicked stays true, so a pooled reuse ignores triggers until InitCollectible
			// clears it.
			alreadyPicked = true;
			alreadyUnlocked = true;

			FxSpawner.SpawnFx(fxToSpawnOnPickUp, transform.position, transform.rotation, true);
			PrefabPool.Release(gameObject, false);
		}
	}

	/// <summary>
	/// Outside demo mode, only the first scroll (a count of 1 after saving) pauses the game and
	/// opens the scroll viewer; other scrolls show the unlock notice.
	/// </summary>
	private void OpenMapSelection()
	{
		if (!GlobalSettingsInfo.singleton.demoMode && SaveManager.GetSavedData().collectibleSaveData.NumberOfscrollCollected() == 1)
		{
			PauseManager.PauseGame();
			PlayerUI.GetPlayerUI().EnableAdditionalMenu(AdditionalMenuData.AdditionalMenuType.ScrollViewer, false, false, false, InitScrollViewerWhenLoaded);
		}
		else
		{
			PlayerUI.GetPlayerUI().DisplayScrollUnlock();
		}
	}

	/// <summary>
	/// Runs once the menu has loaded; it marks the viewer as opened from a first unlock and names
	/// the level whose scroll to show.
	/// </summary>
	private void InitScrollViewerWhenLoaded()
	{
		ScrollViewerUI scroll = PlayerUI.GetPlayerUI().GetCurrentAdditionalMenu as ScrollViewerUI;

		if (scroll != null)
		{
			scroll.OpenMenuFrom = ScrollViewerUI.MenuSource.FirstUnlock;
			scroll.scrollToUnlock = GetAssociatedMapName();
		}
	}

	private void OpenSkinSelector()
	{
		PauseManager.PauseGame();
		PlayerUI.GetPlayerUI().HideUI(null);
		PlayerUI.GetPlayerUI().EnableAdditionalMenu(AdditionalMenuData.AdditionalMenuType.SkinSelector, true, false, true, InitSkinSelectorWhenLoaded);
	}

	private void InitSkinSelectorWhenLoaded()
	{
		SkinSelectorUI scroll = PlayerUI.GetPlayerUI().GetCurrentAdditionalMenu as SkinSelectorUI;

		if (scroll != null)
		{
			scroll.OpenMenuFrom = SkinSelectorUI.MenuSource.FirstUnlock;
		}
	}

	/// <summary>
	/// Empty when no level descriptor is set, so lookups then use an empty map name.
	/// </summary>
	private string GetAssociatedMapName()
	{
		return SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor == null ? string.Empty : SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor.levelName;
	}

	/// <summary>
	/// Any value other than Coin maps to Scroll.
	/// </summary>
	public CollectibleData.CollectibleType ConvertType()
	{
		switch (type)
		{
			case CollectibleType.Coin:
				return CollectibleData.CollectibleType.Coin;
			case CollectibleType.Scroll:
			default:
				return CollectibleData.CollectibleType.Scroll;
		}
	}

	private static int GetNextIndex(List<int> missingIndexList, CollectibleType collectibleType, ref int highestIndex)
	{
		int newValue = -1;

		return newValue;
	}

	public static int GetHighestIndex(List<CoinCollectible> collectibleList)
	{
		int highestIndex = -1;
		
		return highestIndex;
	}

	public static List<int> GetMissingIndex(List<CoinCollectible> collectibleList, int firstIndex = 0)
	{
		List<int> result = new List<int>();


		return result;
	}

	/// <summary>
	/// Reads the amount for each size from GlobalGameParam; a value outside the three sizes gives
	/// 0.
	/// </summary>
	public int GetRealValue()
	{
		switch (value)
		{
			case CollectibleValue.Small:
				return GlobalGameParam.singleton.coinSmallValue;
			case CollectibleValue.Medium:
				return GlobalGameParam.singleton.coinMediumValue;
			case CollectibleValue.Large:
				return GlobalGameParam.singleton.coinLargeValue;
		}

		return 0;
	}

	/// <summary>
	/// Medium has no size info of its own and maps to None, like any value other than Small and
	/// Large.
	/// </summary>
	private CollectibleData.SizeInfo GetCoinSizeInfo()
	{
		switch (value)
		{
			case CollectibleValue.Small:
				return CollectibleData.SizeInfo.Small;
			case CollectibleValue.Large:
				return CollectibleData.SizeInfo.Large;
			default:
				return CollectibleData.SizeInfo.None;
		}
	}

	#region Conflict indexes
	public static Dictionary<int, List<CoinCollectible>> GetConflictIndex(List<CoinCollectible> collectibleList)
	{
		Dictionary<int, List<CoinCollectible>> toReturn = new Dictionary<int, List<CoinCollectible>>();

		return toReturn;
	}
	#endregion
}
