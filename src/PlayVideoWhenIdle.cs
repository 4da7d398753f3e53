/*
 * Plays an attract video with subtitles after the players have been idle, and offers a confirm
 * window to skip it. Start sets up a PcVideoPlayer, hides the video image and, when a ScenesLoader
 * exists, starts DisplayVideo. That run counts idleTime down in unscaled time, restarting the
 * count on any input or while an extra menu or the options are open. Once the count runs out and
 * loading is done, it freezes time and spawning, hides the current menu, locks the spawned
 * players, fades to black and plays the clip until it ends or a skip is confirmed. It then
 * restores that state and either deactivates the root object or starts waiting again; OnLoad
 * performs the same restore if a scene load interrupts playback.
 */
using DarkTonic.MasterAudio;
using Magic.Helpers;
using Rewired;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlayVideoWhenIdle : MonoBehaviour
{
    public RawImage blackScreen;

    [Header("Video Clip")]
    public string clipName;
    public RenderTexture videoTexture;
    BaseVideoPlayer player;

    public Animator subtitleAnimator;

    [Tooltip("Time before the video starts playing.")]
    public float idleTime = 30.0f;
    public float fadeDuration = 1.0f;
    public bool disableAtEnd = true;
    public bool ShowMenuAtEnd = true;
    public bool hideMenuAtStart = true;

    public bool isVideoPlaying { get; set; }

    [Header("Skip")]
    public GameObject confirmationWindowPrefab;
    [I2Term]
    public string skipTitleTerm;
    [I2Term]
    public string YesButtonTerm;
    [I2Term]
    public string NoButtonTerm;

    /// <summary>
    /// Points to the instance whose Start ran last; each new Start overwrites it.
    /// </summary>
    public static PlayVideoWhenIdle singleton;

    /// <summary>
    /// Set by ConfirmSkip to end the playback loop at its next check; each DisplayVideo run resets
    /// it.
    /// </summary>
    bool skipNext = false;
    /// <summary>
    /// True while a skip window is open. It is cleared one frame after the window answers, so the
    /// loop cannot open a new window on the frame the answer came in.
    /// </summary>
    bool skipWindowActive = false;
    InGameConfirmWindow skipWindow;
    Coroutine displayRun;

    /// <summary>
    /// Holds only the players that were movable before the freeze, so players that were already
    /// locked stay locked when state is restored.
    /// </summary>
    readonly System.Collections.Generic.List<Custom2DController> toReEnable = new System.Collections.Generic.List<Custom2DController>();
    /// <summary>
    /// True from the freeze until state is restored; OnLoad uses it to decide whether anything must
    /// be undone.
    /// </summary>
    bool stateFrozen = false;
    /// <summary>
    /// The menu that was current at the freeze; OnLoad shows it again if playback is cut short.
    /// </summary>
    GameObject hiddenMenu;

    // Start is called before the first frame update
    public void Start()
    {
        singleton = this;
        PickPlayer();
        player.Init(clipName, videoTexture);
        // Makes the video image transparent, so nothing shows before the fade-in.
        HideVideoImage();
        if (ScenesLoader.singleton)
        {
            if (displayRun != null)
            {
                StopCoroutine(displayRun);
            }
            displayRun = StartCoroutine(DisplayVideo());
        }

        EventManager.AddListener(CustomMessage.BeforeSceneLoading, OnLoad);
    }
    void OnLoad(object obj)
    {
        player.StopAllCoroutines();
        StopAllCoroutines();
        // Repeats the restore steps from the end of DisplayVideo, but only when the freeze has
        // already happened.
        if (stateFrozen)
        {
            stateFrozen = false;
            Time.timeScale = 1.0f;
            PlayerNetSpawner.canSpawnPlayer = true;
            foreach (var item in toReEnable)
            {
                // Skips entries whose objects have been destroyed, since those compare equal to
                // null in Unity.
                if (item != null)
                {
                    item.WillNeverMove = false;
                }
            }
            toReEnable.Clear();
            if (ShowMenuAtEnd && hiddenMenu != null && PlayerUI.GetPlayerUI() != null)
            {
                PlayerUI.GetPlayerUI().menuManager.ShowMenu(hiddenMenu);
            }
            hiddenMenu = null;
            subtitleAnimator.gameObject.SetActive(false);
            blackScreen.enabled = false;
        }
    }

    void OnDestroy()
    {
        EventManager.RemoveListener(CustomMessage.BeforeSceneLoading, OnLoad);
    }

    void PickPlayer()
    {
        player = gameObject.GetOrAddComponent<PcVideoPlayer>();
    }

    /// <summary>
    /// Plays the validate sound and opens a yes/no confirm window. If creating the window throws,
    /// the error is logged and, with no window, the clip keeps playing unpaused. When a window
    /// exists, its answers go to ConfirmSkip or CancelSkip.
    /// </summary>
    public void TrySkip()
    {
        MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_validateMediumSoundEvent);

        try
        {
            skipWindow = InGameConfirmWindow.InstantiateConfirmWindow(confirmationWindowPrefab, null);
        }
        catch (System.Exception e)
        {
            MagicDebug.DebugLogError("Cannot instantiate skip window : " + e.Message);
        }

        if (skipWindow)
        {
            skipWindow.ConfirmAction += ConfirmSkip;
            skipWindow.CancelAction += CancelSkip;
            skipWindow.Init(skipTitleTerm, string.Empty, YesButtonTerm, NoButtonTerm, 200);


            player.Pause();
            skipWindowActive = true;
            // Subtitles are paused through the animator speed, and CancelSkip and ConfirmSkip set
            // it back to 1.
            subtitleAnimator.speed = 0.0f;
        }
    }

    void ConfirmSkip()
    {
        skipNext = true;
        MagicUtility.RunAfterOneFrame(this, () =>
        {
            skipWindowActive = false;
            skipWindow = null;
        });
        subtitleAnimator.speed = 1.0f;
        // Hides the player instead of resuming it; skipNext then ends the playback loop.
        player.Hide();
    }
    void CancelSkip()
    {
        MagicUtility.RunAfterOneFrame(this, () =>
        {
            skipWindowActive = false;
            skipWindow = null;
        });

        subtitleAnimator.speed = 1.0f;
        player.Resume();
    }

    IEnumerator DisplayVideo()
    {
        skipWindow = null;
        isVideoPlaying = false;

        float currentTime = idleTime;

        skipNext = false;
        skipWindowActive = false;

        while (ScenesLoader.singleton == null || PlayerUI.GetPlayerUI() == null)
        {
            yield return null;
        }

        // Playback needs the idle count to have run out and the loader to report loaded and all
        // loading done. Example: with idleTime 30, an input 20 s in resets the count to 30, so the
        // clip starts no sooner than 30 s after the last input.
        while (currentTime > 0 || !ScenesLoader.singleton.loaded || !ScenesLoader.singleton.AllLoadingDone())
        {
            currentTime -= Time.unscaledDeltaTime;

            //Reset idletime if ui open or input
            if (player.AnyPlayerInput() || PlayerUI.GetPlayerUI().IsInAdditionalMenu || PlayerUI.GetPlayerUI().IsOptionsShown())
            {
                currentTime = idleTime;
            }

            yield return null;
        }
        Time.timeScale = 0.0f;
        PlayerNetSpawner.canSpawnPlayer = false;
        stateFrozen = true;



        // Taken before any hiding, so the end of the run can show the same menu again even when
        // hideMenuAtStart is false.
        GameObject menu = PlayerUI.GetPlayerUI().menuManager.currentMenu;
        hiddenMenu = menu;
        if (hideMenuAtStart)
        {
            PlayerUI.GetPlayerUI().menuManager.HideCurrentMenu();
        }

        toReEnable.Clear();
        foreach (var item in PlayerNetSpawner.SpawnedPlayersAndDeadPlayers)
        {
            if (!item.WillNeverMove)
            {
                toReEnable.Add(item);
            }
            // Every spawned and dead player is locked, whatever its previous state.
            item.WillNeverMove = true;
        }

        yield return FadeOverTime(0, 1.0f);
        isVideoPlaying = true;

        subtitleAnimator.gameObject.SetActive(true);
        subtitleAnimator.speed = 1.0f;
        subtitleAnimator.Play("Subtitles");

        Coroutine videoRun = StartCoroutine(player.DisplayVideo());
        yield return null;
        StartCoroutine(FadeInVideoTexture(0, 1.0f));

        while (videoRun != null && player.isPlaying && !skipNext)
        {
            // Input opens the skip question instead of skipping at once, and no second window
            // opens while one is open or closing.
            if (!skipWindowActive && skipWindow == null && player.AnyPlayerInput())
            {
                TrySkip();
            }

            yield return null;
        }
        Time.timeScale = 1.0f;

        if (ShowMenuAtEnd && menu != null)
        {
            PlayerUI.GetPlayerUI().menuManager.ShowMenu(menu);
        }
        // Cleared once the menu is shown here, so a later OnLoad will not show it again.
        hiddenMenu = null;

        yield return null;

        isVideoPlaying = false;
        subtitleAnimator.gameObject.SetActive(false);
        PlayerNetSpawner.canSpawnPlayer = true;

        foreach (var item in toReEnable)
        {
            item.WillNeverMove = false;
        }
        stateFrozen = false;

        // When the menu is not shown, the fade starts at alpha 2 instead of 1. Example: with
        // fadeDuration 1, alpha is 1.5 at 0.25 s and 1 at 0.5 s, so the screen stays fully black
        // for about the first half of the fade.
        yield return FadeOverTime(ShowMenuAtEnd ? 1.0f : 2.0f, 0);

        blackScreen.enabled = false;

        // If disableAtEnd is false, a new DisplayVideo run starts and waits for the next idle
        // period.
        if (disableAtEnd)
        {
            transform.root.gameObject.SetActive(false);
        }
        else
        {
            if (displayRun != null)
            {
                StopCoroutine(displayRun);
            }
            displayRun = StartCoroutine(DisplayVideo());
        }
    }

    /// <summary>
    /// Fades the black screen's alpha linearly over fadeDuration in unscaled time; the last frame
    /// clamps to the target value.
    /// </summary>
    IEnumerator FadeOverTime(float from, float to)
    {
        blackScreen.enabled = true;

        Color color = blackScreen.color;
        float fadeTimer = fadeDuration;

        while (fadeTimer >= 0)
        {
            color.a = Mathf.Lerp(from, to, 1.0f - fadeTimer / fadeDuration);
            blackScreen.color = color;

            fadeTimer -= Time.unscaledDeltaTime;
            yield return null;
        }
    }


    public float videoFadeDuration = 2.0f;
    RawImage videoRawImage;
    public RawImage VideoRawImage
    {
        get
        {
            if (videoRawImage == null)
            {
                videoRawImage = GetComponent<RawImage>();
            }
            return videoRawImage;
        }
    }



    void HideVideoImage()
    {
        if (VideoRawImage == null)
        {
            return;
        }
        var color = VideoRawImage.color;
        color.a = 0.0f;
        VideoRawImage.color = color;
    }

    void DisplayVideoImage()
    {
        if (VideoRawImage == null)
        {
            return;
        }
        var color = VideoRawImage.color;
        color.a = 1.0f;
        VideoRawImage.color = color;
    }

    /// <summary>
    /// Fades in the video image's alpha and turns the black screen on; it exits at once if this
    /// object has no RawImage.
    /// </summary>
    IEnumerator FadeInVideoTexture(float from, float to)
    {
        if (VideoRawImage == null)
            yield break;

        blackScreen.enabled = true;
        Color color = VideoRawImage.color;
        float fadeTimer = videoFadeDuration;

        while (fadeTimer >= 0)
        {
            color.a = Mathf.Lerp(from, to, 1.0f - fadeTimer / fadeDuration);
            VideoRawImage.color = color;

            fadeTimer -= Time.unscaledDeltaTime;
            yield return null;
        }
    }
}
