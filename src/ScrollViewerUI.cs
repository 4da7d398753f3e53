/*
 * Shows scroll artwork as a row of pages that the player browses left and right, opened in one of
 * four modes given by OpenMenuFrom, which must be set, along with scrollToUnlock, before Init.
 * Init builds the pages from worldList. It builds all of them for the menus and first unlock, or
 * only the page matching scrollToUnlock in UnlockScroll mode. All scrolls are flattened in world
 * order into a single page index, and currentArtworkIndex, unlockArtworkList and GetScrollInfo all
 * depend on that one order. Each frame, Update either waits for a validate press in UnlockScroll
 * mode, or reads browse and cancel input and eases the row and zoom layer toward their targets.
 * Leaving runs through BackToPreviousMenu, which fades out, waits, calls Exit and then hands
 * control back to the mode's source.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using Magic.Helpers;
using I2.Loc;

public class ScrollViewerUI : AdditionalMenuUI
{
    /// <summary>
    /// Worlds in display order; flattening their scrollList arrays in this order gives the page
    /// index used everywhere in this class.
    /// </summary>
    public WorldInfo[] worldList;

    [Header("Reference")]
    public Canvas UICanvas;
    /// <summary>
    /// Parent of the page instances; showing page i means moving its local x to -i * worldOffset.
    /// </summary>
    public RectTransform scrollRoot;
    /// <summary>
    /// Scaled toward zoomTarget and panned toward a clamped zoomOffset in UpdateScrollPosition.
    /// </summary>
    public RectTransform zoomLayer;
    public GameObject playerHelpRef;
    public GameObject zoomHelpRef;
    public GameObject continuePanelRef;
    public GameObject firstUnlockMessageRef;
    public GameObject backgroundRef;
    public GameObject leftArrowRef;
    public GameObject rightArrowRef;
    public Localize currentLevelName;
    public Animator engraveAnimator;
    public CanvasGroup ornementLockRef;
    public GameObject artworkPagePrefab;
    public GameObject artworkUnlockedPagePrefab;

    [Header("FSM")]
    public PlayMakerFSM fsmRef;

    [Header("Debug")]
    public bool updateScale;
    public bool unlockAll;

    // Declaration du type de source
    public enum MenuSource
    {
        MainMenu,
        PauseMenu,
        /// <summary>
        /// Shows only the page for scrollToUnlock, and accepts validate only after
        /// TriggerDisplayContinuePanel has run.
        /// </summary>
        UnlockScroll,
        /// <summary>
        /// Browsing mode that first shows a message; the message must be dismissed with validate
        /// before any other input is read.
        /// </summary>
        FirstUnlock
    };

    /// <summary>
    /// A world's scrolls in page order; in InitAllArtwork, every page built from them gets
    /// scrollBackgroundRef as its background.
    /// </summary>
    [System.Serializable]
    public class WorldInfo
    {
        public string worldSuffix;
        public ScrollInfo[] scrollList;

        [Header("Reference")]
        public Sprite scrollBackgroundRef;
    };

    /// <summary>
    /// One page; associatedScrollmap is the key compared with scrollToUnlock and used to look up
    /// the scroll's collectible.
    /// </summary>
    [System.Serializable]
    public class ScrollInfo
    {
        public string associatedScrollmap;
        public Sprite scrollImage;
        [I2Term]
        public string levelName;
        public float scale = 1;

        /// <summary>
        /// Set to the page instance when it is built; stays null for scrolls skipped in
        /// UnlockScroll mode.
        /// </summary>
        public ScrollArtworkPageUI scrollArtwork { get; set; }
    };

    /// <summary>
    /// Flat page index across all worlds; browsing keeps it within 0 to artworkCount - 1.
    /// </summary>
    private int currentArtworkIndex;
    /// <summary>
    /// associatedScrollmap of the page to open on; PauseMenu mode overwrites it with the current
    /// level name, and a value matching no scroll selects page 0.
    /// </summary>
    public string scrollToUnlock = string.Empty;
    /// <summary>
    /// Set by TriggerDisplayContinuePanel and cleared after validate, so UnlockScroll mode ignores
    /// validate until then.
    /// </summary>
    private bool canContinue;
    /// <summary>
    /// True for 0.25 s after each page change, so a held stick steps one page at a time instead of
    /// one page per frame.
    /// </summary>
    private bool disableMove;

    /// <summary>
    /// X position that scrollRoot eases toward, always -index * worldOffset: with index 3 and the
    /// default 1280 it is -3840.
    /// </summary>
    private float targetOffset;
    [Header("Scroll scroll")]
    public float worldOffset = 1280;
    public float scrollSpeed = 10;

    [Header("Scroll Zoom")]
    public float zoomMax = 2;
    public float zoomSpeed = 2;
    public float zoomMoveIninertia = 1;
    public float zoomMoveSpeed = 1;
    private Vector2 zoomOffset = Vector2.one;
    private float zoomTarget = 1;
    private bool onZoom;

    /// <summary>
    /// Blocks UpdateFromMenu during the opening fade and after cancel.
    /// </summary>
    private bool menuDisable;

    /// <summary>
    /// Counted by InitAllArtwork only, so it stays 0 in UnlockScroll mode.
    /// </summary>
    private int artworkCount;

    public string unlockScrollFSMEvent = "unlockScroll";
    public string scrollCompleteFSMEvent = "scrollComplete";
    /// <summary>
    /// One entry per page, filled by InitAllArtwork, or by InitUnlockedArtwork with the single
    /// unlocked page in UnlockScroll mode.
    /// </summary>
    private List<bool> unlockArtworkList = new List<bool>();

    [Header("Sound")]
    public float soundStopValue = 5;
    public string generalSwapSoundEvent = string.Empty;
    public string lockStartSoundEvent = string.Empty;
    public string lockStopSoundEvent = string.Empty;
    public string exitMenuSoundEvent = string.Empty;


    private bool firstUnlockDisplayed;

    public float currentLevelNameFadeDuration = 1;
    public float currentLevelNameCloseDuration = 2;
    public string engraveOpenAnimatorParam = "Open";
    /// <summary>
    /// Hash of engraveOpenAnimatorParam, computed once in Awake.
    /// </summary>
    private int engraveOpenParam;

    public float ornementFadeDuration = .5f;

    private CanvasGroup levelNameCanvasGroup;

    /// <summary>
    /// Each handle is stopped before a new one starts, so after a quick page change an older fade
    /// or delayed close cannot overwrite the new level name's state.
    /// </summary>
    private Coroutine levelNameFadeCoroutine;
    private Coroutine levelNameCloseCoroutine;

    private Coroutine ornementFadeCoroutine;

    /// <summary>
    /// Set when lockStartSoundEvent fires and cleared when lockStopSoundEvent fires as the row
    /// settles, so each start sound gets exactly one stop sound.
    /// </summary>
    private bool swapSoundLaunch;

    public MenuSource OpenMenuFrom { get; set; }
    /// <summary>
    /// Needed only in MainMenu mode, where EffectiveBackToMainMenu reads its GameModeMenu.
    /// </summary>
    public GameObject MainMenuReference { get; set; }

    public void Awake()
    {
        if (currentLevelName)
        {
            // DisplayLevelName and CloseDisplayLevelName fade this group, so the level name object
            // needs a CanvasGroup.
            levelNameCanvasGroup = currentLevelName.GetComponent<CanvasGroup>();
        }

        engraveOpenParam = Animator.StringToHash(engraveOpenAnimatorParam);
    }

    /// <summary>
    /// Pages are built first because SelectUnlockScroll, DisplayLevelName and DisplayOrnement all
    /// index unlockArtworkList with currentArtworkIndex.
    /// </summary>
    public override void Init()
    {
        // The canvas sorting is applied one frame later rather than immediately.
        MagicUtility.RunAfterOneFrame(this, () =>
        {
            InitCanvas();
        });

        switch (OpenMenuFrom)
        {
            case MenuSource.MainMenu:
            case MenuSource.PauseMenu:
                playerHelpRef.SetActive(true);
                continuePanelRef.SetActive(false);
                leftArrowRef.SetActive(false);
                rightArrowRef.SetActive(true);
                firstUnlockMessageRef.SetActive(false);
                backgroundRef.SetActive(true);

                InitAllArtwork();

                // Browsing input stays blocked until loadingFadeTime has elapsed.
                menuDisable = true;
                MagicUtility.RunAfter(this, () =>
                {
                    menuDisable = false;
                }, GlobalGameParam.singleton.loadingFadeTime, true);

                // Acts only in PauseMenu mode; in MainMenu mode the index and targetOffset keep
                // their zero defaults, so the first page is shown.
                SelectLevelScroll();
                break;
            case MenuSource.UnlockScroll:
                playerHelpRef.SetActive(false);
                continuePanelRef.SetActive(false);
                leftArrowRef.SetActive(false);
                rightArrowRef.SetActive(false);
                firstUnlockMessageRef.SetActive(false);
                backgroundRef.SetActive(false);

                // Builds only the matching page at offset 0; currentArtworkIndex keeps its default
                // 0, so later display calls read that page's single entry.
                InitUnlockedArtwork();
                InitWorldOffset();
                break;
            case MenuSource.FirstUnlock:
                playerHelpRef.SetActive(true);
                continuePanelRef.SetActive(false);
                leftArrowRef.SetActive(false);
                rightArrowRef.SetActive(true);
                firstUnlockMessageRef.SetActive(true);
                backgroundRef.SetActive(false);
                firstUnlockDisplayed = true;

                InitAllArtwork();

                menuDisable = true;

                SelectUnlockScroll();

                MagicUtility.RunAfter(this, () =>
                {
                    menuDisable = false;
                }, GlobalGameParam.singleton.loadingFadeTime, true);

                MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.scrollMenuFirstTime);
                break;
        }

        // Runs in every mode after the list is filled; in the browsing modes it repeats what
        // SelectUnlockScroll already did.
        DisplayLevelName();
        DisplayOrnement();

        DisplayZoomInfo();

        base.Init();

        switch(OpenMenuFrom)
        {
            case MenuSource.UnlockScroll:
                fsmRef.SendEvent(unlockScrollFSMEvent);
                break;
        }
    }

    private void InitCanvas()
    {
        UICanvas.sortingLayerName = "UI";
        UICanvas.sortingOrder = 20;
    }

    /// <summary>
    /// Each page is placed worldOffset further right than the previous one: 0, 1280, 2560 and so on
    /// with the default. Unlock states are appended in the same order, which keeps the list aligned
    /// with the page index.
    /// </summary>
    private void InitAllArtwork()
    {
        float baseOffset = 0;

        foreach (WorldInfo worldInfo in worldList)
        {
            foreach (ScrollInfo scrollInfo in worldInfo.scrollList)
            {
                GameObject instanceScrollPage = Instantiate(artworkPagePrefab, scrollRoot);
                ScrollArtworkPageUI currentArtworkPage = instanceScrollPage.GetComponent<ScrollArtworkPageUI>();

                // A page counts as unlocked when the scroll collectible keyed by
                // associatedScrollmap is recorded as collected in the save data.
                bool unlock = SaveManager.GetSavedData().collectibleSaveData.IsCollected(GlobalParam.CollectibleList.GetCollectible(scrollInfo.associatedScrollmap, 0, CollectibleData.CollectibleType.Scroll));

                currentArtworkPage.SetImage(scrollInfo, unlock, baseOffset);

                unlockArtworkList.Add(unlock);
                scrollInfo.scrollArtwork = currentArtworkPage;

                currentArtworkPage.background.sprite = worldInfo.scrollBackgroundRef;

                baseOffset += worldOffset;
                artworkCount++;
            }
        }
    }

    /// <summary>
    /// Builds only the first scroll whose associatedScrollmap equals scrollToUnlock, using the
    /// unlocked-page prefab, then returns; when nothing matches, no page is built.
    /// </summary>
    private void InitUnlockedArtwork()
    {
        foreach (WorldInfo worldInfo in worldList)
        {
            foreach (ScrollInfo scrollInfo in worldInfo.scrollList)
            {
                if (scrollInfo.associatedScrollmap != scrollToUnlock) continue;

                GameObject instanceScrollPage = Instantiate(artworkUnlockedPagePrefab, scrollRoot);
                ScrollArtworkPageUI currentArtworkPage = instanceScrollPage.GetComponent<ScrollArtworkPageUI>();

                bool unlock = SaveManager.GetSavedData().collectibleSaveData.IsCollected(GlobalParam.CollectibleList.GetCollectible(scrollInfo.associatedScrollmap, 0, CollectibleData.CollectibleType.Scroll));

                currentArtworkPage.SetImage(scrollInfo, unlock, 0);

                unlockArtworkList.Add(unlock);

                scrollInfo.scrollArtwork = currentArtworkPage;

                return;
            }
        }
    }

    private void InitWorldOffset()
    {
        MagicUtility.RunAfterOneFrame(this, () =>
        {
            scrollRoot.localPosition -= new Vector3(0, 0);
        });
    }

    private void SelectLevelScroll()
    {
        switch(OpenMenuFrom)
        {
            case MenuSource.PauseMenu:
                // A null level descriptor gives an empty key, which selects page 0 unless some
                // scroll has an empty associatedScrollmap.
                scrollToUnlock = SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor == null ? string.Empty : SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CurrentLevelDescriptor.levelName;
                SelectUnlockScroll();
                break;
        }
    }

    /// <summary>
    /// Counts the flattened pages before the first match, and doStop breaks out of both loops. With
    /// worlds of 3 and 4 scrolls and a match on the second scroll of the second world, the index is
    /// 4 and the offset is -5120. The position is set directly, so the row opens on the page
    /// without sliding.
    /// </summary>
    private void SelectUnlockScroll()
    {
        currentArtworkIndex = 0;
        bool doStop = false;
        foreach (WorldInfo worldInfo in worldList)
        {
            if (doStop) break;

            foreach (ScrollInfo scrollInfo in worldInfo.scrollList)
            {
                if (scrollInfo.associatedScrollmap == scrollToUnlock)
                {
                    doStop = true;
                    break;
                }

                currentArtworkIndex++;
            }
        }

        if (!doStop) currentArtworkIndex = 0;

        targetOffset = -currentArtworkIndex * worldOffset;
        scrollRoot.localPosition = new Vector2(targetOffset, scrollRoot.localPosition.y);

        // Each arrow is hidden on the page at its own end of the row.
        leftArrowRef.SetActive(currentArtworkIndex == 0 ? false : true);
        rightArrowRef.SetActive(currentArtworkIndex == artworkCount - 1 ? false : true);

        DisplayZoomInfo();
        DisplayLevelName();
        DisplayOrnement();
    }

    public override void Exit()
    {
        base.Exit();
    }

    // Update is called once per frame
    public void Update()
    {
        switch (OpenMenuFrom)
        {
            case MenuSource.UnlockScroll:
                UpdateUnlockScroll();
                break;
            case MenuSource.MainMenu:
            case MenuSource.PauseMenu:
            case MenuSource.FirstUnlock:
                UpdateFromMenu();
                UpdateScrollPosition();
                break;
        }

    }

    private void UpdateScrollPosition()
    {
        // Easing uses unscaledDeltaTime, so it runs at the same speed whatever Time.timeScale is.
        scrollRoot.localPosition = Vector2.Lerp(scrollRoot.localPosition, new Vector2(targetOffset, scrollRoot.localPosition.y), scrollSpeed * Time.unscaledDeltaTime);

        // The swapSoundLaunch check means the stop sound fires only once, and only after a lock
        // start sound.
        if (Mathf.Abs(scrollRoot.localPosition.x - targetOffset) < soundStopValue && swapSoundLaunch)
        {
            MasterAudio.FireCustomEvent(lockStopSoundEvent, transform);
            swapSoundLaunch = false;
        }

        zoomLayer.localScale = Vector2.Lerp(zoomLayer.localScale, new Vector2(zoomTarget, zoomTarget), zoomSpeed * Time.unscaledDeltaTime);

        // The allowed pan is half the extra size added by scaling: a width of 1000 at scale 2
        // allows (2000 - 1000) / 2 = 500, and at scale 1 the pan is forced back to 0.
        float maxHorizontalOffset = (zoomLayer.localScale.x * zoomLayer.rect.width - zoomLayer.rect.width) / 2;
        float maxVerticalOffset = (zoomLayer.localScale.y * zoomLayer.rect.height - zoomLayer.rect.height) / 2;

        // Clamps the magnitude while keeping the sign of the pan.
        if (Mathf.Abs(zoomOffset.x) > maxHorizontalOffset)
        {
            zoomOffset.x = Mathf.Sign(zoomOffset.x) * maxHorizontalOffset;
        }

        if (Mathf.Abs(zoomOffset.y) > maxVerticalOffset)
        {
            zoomOffset.y = Mathf.Sign(zoomOffset.y) * maxVerticalOffset;
        }

        zoomLayer.localPosition = Vector2.Lerp(zoomLayer.localPosition, zoomOffset, zoomMoveIninertia * Time.unscaledDeltaTime);
    }

    /// <summary>
    /// Any player's validate press ends the unlock display once canContinue is set.
    /// </summary>
    private void UpdateUnlockScroll()
    {
        if (!canContinue) return;

        for (int i = 0; i < ReInput.players.AllPlayers.Count; i++)
        {
            Player playerCast = ReInput.players.AllPlayers[i];

            if (playerCast.GetButtonDown("MenuValidate"))
            {
                TriggerEndUnlockScroll();
                canContinue = false;
            }
        }
    }

    private void UpdateTestScroll()
    {
        if (!updateScale || ScenesLoader.GameFromBuildScene) return;

        engraveAnimator.gameObject.SetActive(!unlockAll);

        foreach(WorldInfo worldInfo in worldList)
        {
            foreach(ScrollInfo scrollInfo in worldInfo.scrollList)
            {
                if (scrollInfo.scrollArtwork)
                {
                    scrollInfo.scrollArtwork.UpdateScale(scrollInfo, unlockAll);
                }
            }
        }
    }

    /// <summary>
    /// Players are checked in turn, and the first action taken returns, so at most one action
    /// happens per frame. Cancel is checked before movement, and disableMove skips only movement.
    /// </summary>
    private void UpdateFromMenu()
    {
        if (menuDisable) return;

        for (int i = 0; i < ReInput.players.AllPlayers.Count; i++)
        {
            Player playerCast = ReInput.players.AllPlayers[i];

            if(OpenMenuFrom == MenuSource.FirstUnlock && firstUnlockDisplayed)
            {
                if(playerCast.GetButtonDown("MenuValidate"))
                {
                    firstUnlockDisplayed = false;
                    MagicAnimation.CrossFadeAlphaCanvasGroup(this, firstUnlockMessageRef.GetComponent<CanvasGroup>(), 0, 0.5f, true);
                    return;
                }
            }
            else
            {
                if (playerCast.GetButtonDown("MenuCancel"))
                {
                    CancelButtonDown();
                    return;
                }

                if (disableMove) continue;

                if (onZoom == false)
                {
                    // The stick must pass 0.5, and the index bounds stop movement at either end of
                    // the row.
                    if (playerCast.GetAxis("Move Horizontal") > 0.5f && currentArtworkIndex < artworkCount - 1)
                    {
                        MoveRight();
                        return;
                    }

                    if (playerCast.GetAxis("Move Horizontal") < -0.5f && currentArtworkIndex > 0)
                    {
                        MoveLeft();
                        return;
                    }
                }
                else
                {
                    if (Mathf.Abs(playerCast.GetAxis("Move Horizontal")) > 0.05f)
                    {
                        // The stick value is subtracted, so pushing right moves the layer left and
                        // shows the content to the right; 0.05 acts as a dead zone.
                        zoomOffset.x -= playerCast.GetAxis("Move Horizontal") * zoomMoveSpeed;
                    }

                    if (Mathf.Abs(playerCast.GetAxis("Move Vertical")) > 0.05f)
                    {
                        zoomOffset.y -= playerCast.GetAxis("Move Vertical") * zoomMoveSpeed;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Input is blocked at once, so nothing is read during the return coroutine's fade and wait.
    /// </summary>
    public void CancelButtonDown()
    {
        MasterAudio.FireCustomEvent(exitMenuSoundEvent, transform);
        MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_cancelMediumSoundEvent);

        if (OpenMenuFrom != MenuSource.FirstUnlock)
        {
            PlayerCamera.singleton.FadeInCamera();
        }

        menuDisable = true;
        StartCoroutine(BackToPreviousMenu());
    }

    /// <summary>
    /// Callers must make sure the index is above 0; the arrows stay hidden until ReenableMove
    /// restores them after the 0.25 s lock.
    /// </summary>
    public void MoveLeft()
    {
        disableMove = true;
        MagicUtility.RunAfter(this, () =>
        {
            ReenableMove();
        }, 0.25f, true);

        currentArtworkIndex--;
        leftArrowRef.SetActive(false);
        rightArrowRef.SetActive(false);

        targetOffset = -currentArtworkIndex * worldOffset;

        DisplayZoomInfo();
        DisplayLevelName();
        DisplayOrnement();

        PlaySwapSoundEvent();
    }

    /// <summary>
    /// Callers must make sure the index is below artworkCount - 1; the arrows are restored by
    /// ReenableMove as in MoveLeft.
    /// </summary>
    public void MoveRight()
    {
        disableMove = true;
        MagicUtility.RunAfter(this, () =>
        {
            ReenableMove();
        }, 0.25f, true);

        currentArtworkIndex++;
        leftArrowRef.SetActive(false);
        rightArrowRef.SetActive(false);

        targetOffset = -currentArtworkIndex * worldOffset;

        DisplayZoomInfo();
        DisplayLevelName();
        DisplayOrnement();

        PlaySwapSoundEvent();
    }

    /// <summary>
    /// Called after the index has changed, so the lock sound depends on the page being moved to.
    /// </summary>
    private void PlaySwapSoundEvent()
    {
        MasterAudio.FireCustomEvent(generalSwapSoundEvent, transform);

        if (!unlockArtworkList[currentArtworkIndex])
        {
            MasterAudio.FireCustomEvent(lockStartSoundEvent, transform);
            swapSoundLaunch = true;
        }
    }

    private void ReenableMove()
    {
        disableMove = false;
        leftArrowRef.SetActive(currentArtworkIndex == 0 ? false : true);
        rightArrowRef.SetActive(currentArtworkIndex == artworkCount - 1 ? false : true);
    }

    private void DisplayZoomInfo()
    {
    }

    /// <summary>
    /// The fade time scales with the alpha still to cover: from 0.4 with a duration of 1 it takes
    /// 0.6 s. The name then closes after currentLevelNameCloseDuration, and locked pages fade it
    /// out right away.
    /// </summary>
    private void DisplayLevelName()
    {
        if (unlockArtworkList[currentArtworkIndex])
        {
            if (levelNameFadeCoroutine != null) StopCoroutine(levelNameFadeCoroutine);
            if (levelNameCloseCoroutine != null) StopCoroutine(levelNameCloseCoroutine);

            currentLevelName.Term = GetScrollInfo(currentArtworkIndex).levelName;
            levelNameFadeCoroutine = MagicAnimation.CrossFadeAlphaCanvasGroup(this, levelNameCanvasGroup, 1, (1 - levelNameCanvasGroup.alpha) * currentLevelNameFadeDuration, true);

            levelNameCloseCoroutine = MagicUtility.RunAfter(this, () =>
            {
                CloseDisplayLevelName();
            }, currentLevelNameCloseDuration, true);
        }
        else
        {
            CloseDisplayLevelName();
        }
    }

    private void CloseDisplayLevelName()
    {
        if (levelNameFadeCoroutine != null) StopCoroutine(levelNameFadeCoroutine);
        if (levelNameCloseCoroutine != null) StopCoroutine(levelNameCloseCoroutine);

        // Fades out in proportion to the current alpha: from 0.4 with a duration of 1 it takes 0.4
        // s.
        levelNameFadeCoroutine = MagicAnimation.CrossFadeAlphaCanvasGroup(this, levelNameCanvasGroup, 0, levelNameCanvasGroup.alpha * currentLevelNameFadeDuration, true);
    }

    /// <summary>
    /// The engrave animator's open flag is true on locked pages and false on unlocked pages.
    /// </summary>
    private void DisplayOrnement()
    {
        if (engraveAnimator == null) return;

        if (!unlockArtworkList[currentArtworkIndex])
        {
            engraveAnimator.SetBool(engraveOpenParam, true);
        }
        else
        {
            engraveAnimator.SetBool(engraveOpenParam, false);
        }
    }

    /// <summary>
    /// Walks the pages in the same flattened order as InitAllArtwork; returns null for an index
    /// past the end.
    /// </summary>
    private ScrollInfo GetScrollInfo(int scrollIndex)
    {
        int i = 0;
        foreach (WorldInfo worldInfo in worldList)
        {
            foreach (ScrollInfo scrollInfo in worldInfo.scrollList)
            {
                if (i == scrollIndex) return scrollInfo;

                i++;
            }
        }

        return null;
    }

    private IEnumerator BackToPreviousMenu()
    {
        if (menuGameObject)
        {
            menuFadeOutCoroutine = StartCoroutine(FadeOutMenu());
        }
        // WaitForSecondsRealtime ignores timeScale, so the wait is twice loadingFadeTime in real
        // time.
        yield return new WaitForSecondsRealtime(GlobalGameParam.singleton.loadingFadeTime * 2);
        Exit();

        switch (OpenMenuFrom)
        {
            case MenuSource.MainMenu:
                EffectiveBackToMainMenu();
                break;
            case MenuSource.PauseMenu:
                EffectiveBackToPauseMenu();
                break;
            // Both unlock modes resume the game and fade out slow motion; FirstUnlock also fires
            // pauseMenuExit.
            case MenuSource.UnlockScroll:
                
                fadeOnExit = false;
                PauseManager.ResumeGame(true);
                TimeManager.FadeOutSlowMotion(1, 0);
                break;
            case MenuSource.FirstUnlock:
                fadeOnExit = false;
                PauseManager.ResumeGame(true);
                TimeManager.FadeOutSlowMotion(1, 0);
                MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.pauseMenuExit);
                break;
        }
    }

    private void EffectiveBackToMainMenu()
    {
        GameModeMenu gameModeMenuRef = MainMenuReference.GetComponent<GameModeMenu>();

        gameModeMenuRef.BackFromScrollViewer();
        EventManager.SendMessage(CustomMessage.CameraInit);
    }

    private void EffectiveBackToPauseMenu()
    {
        PauseManager.ResumeGame(true);
        PlayerUI.GetPlayerUI().EffectivePausePlayerUI(true, false);
    }

    public void TriggerUnlockScroll()
    {
    }

    /// <summary>
    /// Lets UpdateUnlockScroll accept validate and shows the panel that goes with it.
    /// </summary>
    public void TriggerDisplayContinuePanel()
    {
        canContinue = true;
        continuePanelRef.SetActive(true);
    }

    public void TriggerEndUnlockScroll()
    {
        // Has no effect outside UnlockScroll mode.
        if (OpenMenuFrom != MenuSource.UnlockScroll) return;
        fadeOnExit = false;
        StartCoroutine(BackToPreviousMenu());
    }
}
