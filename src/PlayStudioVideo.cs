/*
 * Plays a studio logo clip once, after an idle delay, and then removes the logo object. Start sets
 * up a PcVideoPlayer and, when a ScenesLoader exists, starts DisplayVideo. DisplayVideo waits for
 * the loader, the player UI and the sceneLoaded flag, then counts idleTime down in unscaled time.
 * It then freezes time and player spawning, fades to black and plays the clip while fading its
 * image in, ending when the clip stops or MenuValidate is pressed. Ending restores time and
 * spawning, marks the logo as done on ScenesLoader and destroys the root object; OnLoad does the
 * same if a scene load starts after a run has begun.
 */
using Magic.Helpers;
using Rewired;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlayStudioVideo : MonoBehaviour
{
    public RawImage blackScreen;

    [Header("Video Clip")]
    public string clipName;
    public RenderTexture videoTexture;
    /// <summary>
    /// Set in PickPlayer and initialised in Start, and used by DisplayVideo and OnLoad, so Start
    /// must run before either of them.
    /// </summary>
    BaseVideoPlayer player;
    /// <summary>
    /// True only from the end of the black fade-in until the clip stops or is skipped.
    /// </summary>
    public bool isVideoPlaying { get; set; }
    [Tooltip("Time before the video starts playing.")]
    public float idleTime = 30.0f;
    public float fadeDuration = 1.0f;
    public float videoFadeDuration = 1.5f;

    /// <summary>
    /// Handle of the DisplayVideo run; OnLoad uses a non-null value to tell that a run was started.
    /// </summary>
    Coroutine displayRun;

    /// <summary>
    /// Starts true, so DisplayVideo never waits on a SceneLoaded event; the handler only sets it
    /// true again.
    /// </summary>
    bool sceneLoaded = true;
    // Start is called before the first frame update
    void Start()
    {
        PickPlayer();
        player.Init(clipName, videoTexture);
        // With no ScenesLoader at Start, no run is started and the clip never plays from this
        // component.
        if (ScenesLoader.singleton)
        {
            if (displayRun != null)
            {
                StopCoroutine(displayRun);
            }
            displayRun = StartCoroutine(DisplayVideo());
        }

        // Added once here and removed in OnDestroy, while the SceneLoaded listener follows enable
        // and disable.
        EventManager.AddListener(CustomMessage.BeforeSceneLoading, OnLoad);

    }

    public void OnEnable()
    {
        EventManager.AddListener(CustomMessage.SceneLoaded, SceneLoaded);
    }
    public void OnDisable()
    {
        EventManager.RemoveListener(CustomMessage.SceneLoaded, SceneLoaded);
    }

    void SceneLoaded(object obj)
    {
        sceneLoaded = true;
    }

    void PickPlayer()
    {
        player = gameObject.GetOrAddComponent<PcVideoPlayer>();
    }

    void OnLoad(object obj)
    {
        // Stops the player component's coroutines as well as this one's; the clip enumerator
        // itself was started on this object.
        player.StopAllCoroutines();
        StopAllCoroutines();
        // A load that cuts the logo short ends it as DisplayVideo would.
        if (displayRun != null)
        {
            Time.timeScale = 1;
            ScenesLoader.singleton.IsStudioLogoDone = true;
            isVideoPlaying = false;
            PlayerNetSpawner.canSpawnPlayer = true;
            Destroy(transform.root.gameObject);
        }
    }

    void OnDestroy()
    {
        EventManager.RemoveListener(CustomMessage.BeforeSceneLoading, OnLoad);
    }


    bool IsAnyPlayerConfirm()
    {
        // Checks every Rewired player for a MenuValidate press on this frame; a single press is
        // enough to skip.
        for (int i = 0; i < ReInput.players.AllPlayers.Count; i++)
        {
            if (ReInput.players.AllPlayers[i].GetButtonDown("MenuValidate"))
                return true;
        }
        return false;
    }

    IEnumerator DisplayVideo()
    {
        isVideoPlaying = false;

        float currentTime = idleTime;
        // Has no timeout: while any of the three conditions fails, the run waits here frame after
        // frame.
        while (ScenesLoader.singleton == null || PlayerUI.GetPlayerUI() == null || !sceneLoaded)
        {
            yield return null;
        }

        while (currentTime > 0)
        {
            // Unscaled time, so the countdown still advances if timeScale is already zero.
            currentTime -= Time.unscaledDeltaTime;
            yield return null;
        }
        Time.timeScale = 0;
        PlayerNetSpawner.canSpawnPlayer = false;

        yield return FadeOverTime(0, 1.0f);
        isVideoPlaying = true;

        bool skipNext = false;
        Coroutine videoRun = StartCoroutine(player.DisplayVideo());
        // The one-frame pause lets player.DisplayVideo start before the image fade begins and
        // before isPlaying is first read.
        yield return null;
        StartCoroutine(FadeInVideoTexture(0, 1.0f));

        while (videoRun != null && player.isPlaying && !skipNext)
        {
            // Reapplied every frame, so gameplay stays paused even if other code changes timeScale
            // during the clip.
            Time.timeScale = 0;

            if (IsAnyPlayerConfirm())
                skipNext = true;

            yield return null;
        }
        Time.timeScale = 1;

        ScenesLoader.singleton.IsStudioLogoDone = true;

        isVideoPlaying = false;
        PlayerNetSpawner.canSpawnPlayer = true;
        yield return FadeOverTime(1.0f, 0);

        blackScreen.enabled = false;

        // Destroys the whole root hierarchy, not only this object.
        Destroy(transform.root.gameObject);
    }

    /// <summary>
    /// Fades the black screen's alpha in a straight line and keeps its colour. Example: with
    /// fadeDuration 1 and 0.25 s gone, the timer is 0.75, t is 0.25 and alpha is Lerp(0, 1, 0.25) =
    /// 0.25. The loop runs while the timer is at or above zero, so its last frame has t of at least
    /// 1, which Lerp clamps to the target.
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


    RawImage videoRawImage;
    /// <summary>
    /// Looks up the RawImage on this object on first use and caches it; it stays null when there is
    /// none, and callers check for that.
    /// </summary>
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
    /// Fades in the video image's alpha, and also turns the black screen on; it stops at once if
    /// this object has no RawImage.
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
