/*
 * Runs the versus panel shown before a PvP fight. Init loads an optional sound bank from an asset
 * bundle, then goes through the activated hardware controllers in order. For each one it spawns a
 * preview character in the next slot and fills in the matching name and score panel. It hides the
 * unused panels and raises the character groups when there are two or three players. The game
 * starts through whichever of the chooser, end menu and level references are set, either when
 * EffectiveStartGame is called or MAX_TIME_BEFORE_LOAD seconds of unscaled time after enable, and
 * only once per enable. EndOfLoading triggers the close animation, and AutoDestroy removes the
 * panel and unloads its bundles.
 */
using I2.Loc;
using Magic.Helpers;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PvP_BeginFightUI : MonoBehaviour
{
    public Animator animator;
    public string animatorCloseTrigger = "Close";
    /// <summary>
    /// Animator hashes are computed in Awake from the string fields, so those strings must be set
    /// before Awake.
    /// </summary>
    int closeTrigger;

    [Header("Sound Bundle")]
    public string soundBankPrefabName;
    public BundleReference soundBankBundle;

    public GameObject playerInfoPanel;
    public PlayerInfo[] playersInfo;

    [Header("Character")]
    public int uiLayer = 5;
    public int layerOrder = 51;
    public Transform characterLeftGroup;
    public Transform characterRightGroup;
    /// <summary>
    /// Indexed by hard.playerprefabIndex rather than by slot, so it needs one entry per character
    /// prefab; characterScaleFactor is indexed the same way.
    /// </summary>
    public Vector3[] characterOffset;
    public float[] characterScaleFactor;
    /// <summary>
    /// One entry per slot, 0 to 3; slots 0 and 1 count as the foreground.
    /// </summary>
    public Transform[] characterPosition;
    public string animatorPlayerState = "BeginPvpLoop";
    int playerState;

    public float oneCharacterSideOffset = 10.0f;
    public float foregroundScaleFactor = 1.0f;

    [I2Term]
    public string playerTerm;

    /// <summary>
    /// Four entries indexed by hard.index, not by slot, so controller indices must stay between 0
    /// and 3.
    /// </summary>
    GameObject[] spawnedPrevisualisationObject;


    public PvP_PlayerChooser PlayerChooserRef { get; set; }
    public PvP_LevelChoose LevelChooseRef { get; set; }
    public Pvp_EndMenu EndMenuRef { get; set; }
    public AssetBundle panelBundle { get; set; }

    const float MAX_TIME_BEFORE_LOAD = 2.0f;
    bool alreadyStartedLoad = false;
    float timeSinceEnable;

    void Awake()
    {
        closeTrigger = Animator.StringToHash(animatorCloseTrigger);
        playerState = Animator.StringToHash(animatorPlayerState);
        spawnedPrevisualisationObject = new GameObject[4];

        // Stays hidden until EffectiveInit has loaded the sound bank.
        animator.gameObject.SetActive(false);
    }
    void Update()
    {
        // Starts the game as a fallback even if nobody calls EffectiveStartGame. Example: enabled
        // at unscaled time 10.0, it fires on the first Update after 12.0; alreadyStartedLoad stops
        // it from firing again.
        if (!alreadyStartedLoad && Time.unscaledTime > timeSinceEnable + MAX_TIME_BEFORE_LOAD)
        {
            EffectiveStartGame();
        }
    }

    void OnEnable()
    {
        MagicDebug.DebugLogError("PvP_BeginFightUI OnEnable");
        alreadyStartedLoad = false;
        timeSinceEnable = Time.unscaledTime;
        EventManager.AddListener(CustomMessage.EndOfLoading, ClosePanel);
    }
    void OnDisable()
    {
        EventManager.RemoveListener(CustomMessage.EndOfLoading, ClosePanel);
    }

    public void Init()
    {
        StartCoroutine(EffectiveInit());
    }
    IEnumerator EffectiveInit()
    {
        yield return InstantiateSoundBank();
        animator.gameObject.SetActive(true);

        // The slot counter advances only on activated controllers, so slots are packed. Example:
        // with controllers 0 and 2 active, they take slots 0 and 1, and panels 2 and 3 are hidden.
        int characterPosition = 0;
        foreach (HardwareControllerAndInfo hard in PlayerNetSpawner.hardwareController)
        {
            if (hard.activated)
            {
                SpawnPrevisualisationObject(hard, characterPosition);
                UpdatePlayerInfo(hard, characterPosition);
                characterPosition++;
            }
        }

        for (int i = characterPosition; i < 4; i++)
        {
            HidePlayerInfo(i);
        }

        // Example: with 2 players, both groups move up by oneCharacterSideOffset; with 3, only the
        // right group does. The offset is added to the current position, so every Init call moves
        // the groups again.
        switch (PlayerNetSpawner.ActiveHardwareCount)
        {
            case 2:
                characterLeftGroup.localPosition += new Vector3(0, oneCharacterSideOffset, 0);
                characterRightGroup.localPosition += new Vector3(0, oneCharacterSideOffset, 0);
                break;
            case 3:
                characterRightGroup.localPosition += new Vector3(0, oneCharacterSideOffset, 0);
                break;
            default:
                break;
        }
    }

    IEnumerator InstantiateSoundBank()
    {
        // A missing reference or an empty bundle name means there is no sound bank, and Init goes
        // on without one.
        if (soundBankBundle == null || soundBankBundle.BundleName == string.Empty)
        {
            yield break;
        }
        string path = AssetBundleCustomManager.GetDirectoryDependingOnPlatform() + "/" + soundBankBundle.BundleName;

        // Reuses a bundle that is already loaded, matched by its bundle name, because loading the
        // same bundle twice fails.
        soundBankAssetBundle = AssetBundle.GetAllLoadedAssetBundles().FirstOrDefault(b => b.name == soundBankBundle.BundleName);

        AssetBundleCreateRequest abcr = null;
        if(soundBankAssetBundle == null)
        {
            abcr = AssetBundle.LoadFromFileAsync(path);
            if(abcr != null)
            {
                // Reading assetBundle right away waits for the load to finish, so this step does
                // not yield across frames.
                soundBankAssetBundle = abcr.assetBundle;
            }
        }

        if (soundBankAssetBundle == null)
        {
            yield break;
        }

        GameObject go = soundBankAssetBundle.LoadAsset<GameObject>(soundBankPrefabName);
        // Created as a child of the panel, so it is destroyed along with the panel.
        Instantiate(go, transform);
    }

    AssetBundle soundBankAssetBundle;

    /// <summary>
    /// Waits 2 s of real time, then unloads with true, which also removes assets loaded from the
    /// bundle.
    /// </summary>
    IEnumerator UnloadSoundBundle()
    {
        yield return new WaitForSecondsRealtime(2.0f);
        if (soundBankAssetBundle != null)
        {
            soundBankAssetBundle.Unload(true);
        }
    }

    public void ClosePanel(object obj)
    {
        animator.SetTrigger(closeTrigger);
    }

    /// <summary>
    /// Finds the NetPlayer with this controllerID, then the Photon player whose UserId matches that
    /// NetPlayer's userName. It returns null if either lookup fails.
    /// </summary>
    PhotonPlayer GetPhotonPlayer(int hardwareIndex)
    {
        foreach (CustomNetworkManager.NetPlayer netplayer in CustomNetworkManager.singleton.netPlayers)
        {
            if (netplayer.controllerID == hardwareIndex)
            {
                foreach (PhotonPlayer ph in PhotonNetwork.playerList)
                {
                    if (ph.UserId == netplayer.userName)
                    {
                        return ph;
                    }
                }
            }
        }
        return null;
    }

    void UpdatePlayerInfo(HardwareControllerAndInfo hard, int position)
    {
        playersInfo[position].playerObject.SetActive(true);

        if (PlayerNetSpawner.isOnline)
        {
            Color color = GlobalGameplayManager.singleton.pvpBehavior.GetTeamColourOfPlayer(hard.index);

            playersInfo[position].playerName.text = hard.controllerNickname;
            playersInfo[position].playerNameOutline.effectColor = color;

            PhotonPlayer ph = GetPhotonPlayer(hard.index);
            if (ph != null)
            {
                // When no Photon player is found, the score text is left as it was.
                playersInfo[position].onlineScore.text = ((int)ph.CustomProperties[GlobalNetworkParam.instance.score]).ToString();
            }
            playersInfo[position].onlineScoreOutline.effectColor = color;
        }
        else
        {
            Color color = GlobalGameplayManager.singleton.pvpBehavior.GetTeamColourOfPlayer(hard.index);
            string playerName = string.Empty;
            if (!hard.isAI)
            {
                LocalizationManager.TryGetTermTranslation(playerTerm, out playerName);
            }
            // Example: a human with index 0 shows the translated player term followed by 1, and an
            // AI with index 2 shows "CPU 3".
            playersInfo[position].playerName.text = hard.isAI ? "CPU " + (hard.index + 1) : playerName + " " + (hard.index + 1);
            playersInfo[position].playerNameOutline.effectColor = color;

            playersInfo[position].onlineScore.gameObject.SetActive(false);
        }
    }

    void HidePlayerInfo(int position)
    {
        playersInfo[position].playerObject.SetActive(false);
    }

    public void SpawnPrevisualisationObject(HardwareControllerAndInfo hard, int position, bool delayRendering = true)
    {
        GameObject characterCloneGameObject = PvP_PlayerPrevisualisation.SpawnPrevisualisationObject(this, hard, characterPosition[position], true, true, true);

        int layerId = SortingLayer.NameToID("UI");
        if (characterCloneGameObject)
        {
            characterCloneGameObject.transform.localPosition = Vector3.zero;

            characterCloneGameObject.transform.localPosition = characterOffset[hard.playerprefabIndex];
            // Example: with a prefab factor of 0.8 and a foregroundScaleFactor of 1.25, slot 0
            // ends up at 1.0 times its scale and slot 2 at 0.8 times.
            characterCloneGameObject.transform.localScale = characterCloneGameObject.transform.localScale * characterScaleFactor[hard.playerprefabIndex] * (position < 2 ? foregroundScaleFactor : 1.0f);

            MeshRenderer rendererFace = characterCloneGameObject.GetComponent<MeshRenderer>();

            rendererFace.sortingLayerID = layerId;
            // Foreground slots 0 and 1 draw one sorting order above the back slots.
            rendererFace.sortingOrder = position < 2 ? layerOrder + 1 : layerOrder;

            Animator characterAnimator = characterCloneGameObject.GetComponent<Animator>();

            // The loop state is started on the next frame and again after 0.11 s.
            MagicUtility.RunAfterOneFrame(this, () =>
              {
                  characterAnimator.Play(playerState);
              });
            MagicUtility.RunAfter(this, () =>
            {
                characterAnimator.Play(playerState);
            }, 0.11f);
            
        }
        // Only a successful spawn has canvases to move to the UI sorting layer.
        if (characterCloneGameObject)
        {
            foreach (Canvas tmp in characterCloneGameObject.GetComponentsInChildren<Canvas>())
            {
                tmp.sortingLayerID = layerId;
            }
        }
        // Stored even when the spawn failed, in which case the entry is null.
        spawnedPrevisualisationObject[hard.index] = characterCloneGameObject;
    }

    /// <summary>
    /// Runs at most once per enable, whether called from outside or by the Update fallback.
    /// </summary>
    public void EffectiveStartGame()
    {
        if (!alreadyStartedLoad)
        {
            MagicDebug.DebugLogError("EffectiveStartGame from PvP_BeginFightUI");
            alreadyStartedLoad = true;
            if (PlayerChooserRef)
            {
                PlayerChooserRef.EffectiveStartGame();
            }
            if (EndMenuRef)
            {
                EndMenuRef.EffectiveRestartGame();
            }
            if (LevelChooseRef)
            {
                LevelChooseRef.EffectiveRestartGame();
            }
        }
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the unloads below still run. The sound
    /// bundle is unloaded by a coroutine on GlobalGameplayManager, because coroutines on this
    /// object stop when it is destroyed.
    /// </summary>
    public void AutoDestroy()
    {
        Destroy(gameObject);
        if (panelBundle != null)
        {
            panelBundle.Unload(true);
        }
        if (soundBankAssetBundle)
        {
            GlobalGameplayManager.singleton.StartCoroutine(UnloadSoundBundle());
        }
    }

    /// <summary>
    /// Serializable so the inspector can fill playersInfo, with one entry per slot.
    /// </summary>
    [System.Serializable]
    public class PlayerInfo
    {
        public GameObject playerObject;
        public Text playerName;
        public Outline playerNameOutline;
        public Text onlineScore;
        public Outline onlineScoreOutline;
    }
}
