/*
 * Shows one hint panel at a time. ApplyHint activates the object and restarts EffectiveApplyHint,
 * a coroutine that clears the previous hint and sets up the input glyphs, an optional still or
 * Spine-animated image, an optional pooled prefab and the localized text. It waits single frames
 * so Unity layout can settle before sizing the background, then fades the canvas group in, plays
 * Open or Idle, and for a positive duration starts a timer that fades it out. RemoveHint,
 * PauseHint and UnPauseHint act on the same alpha, and the tracked coroutine handles let a new
 * hint cancel pending fades and timers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Magic.Helpers;
using Spine.Unity;

public class HintTextUI : MonoBehaviour {
    #region TextObjects
    public Text hintText;
    public Localize hintLocalize;
    public RectTransform textSeparator;
    /// <summary>
    /// Pixels added to the measured single-line text width before it is compared with maxWidthText.
    /// </summary>
    public float textPreferredSizeOffset = 80f;
    #endregion
    #region BackgroundObjects
    [Header("Background")]
    public RectTransform backgroundTransform;
    public HorizontalLayoutGroup layoutGroup;
    /// <summary>
    /// Added to the layout group's minimum width to get the background width.
    /// </summary>
    public float backgroundWidthOffset = 0f;
    public GameObject backGroundDecoLeft;
    public GameObject backGroundDecoRight;
    #endregion
    #region InputObjects
    [Header("Input")]
    public ChangeImgDependingOnDevice hintImg;
    public ChangeImgDependingOnDevice hintImg2;
    public Text separator;
    #endregion
    #region ImageObjects
    [Header("Additional Image")]
    public RectTransform imageSeparator;
    #endregion
    #region AnimatedImageObjects
    [Header("Animated Image")]
    public GameObject hintAnimatedImageObject;
    public SkeletonGraphic hintAnimatedImageSkeleton;
    #endregion
    #region ImageObjects
    [Header("Image")]
    public Image hintAddiotianalImage;
    public Image hintAddiotianalImageRight;
    #endregion
    #region Prefab
    [Header("Prefab")]
    public RectTransform prefabFolder;
    /// <summary>
    /// Current instance taken from PrefabPool; it is released back to the pool before the next hint
    /// builds its own.
    /// </summary>
    private GameObject instantiatePrefab;
    #endregion

    /// <summary>
    /// True from the end of EffectiveApplyHint until RemoveHint or the timer ends the hint.
    /// </summary>
    bool hintInProgress = false;

    CanvasGroup canvasGroup;

    public bool HintInProgress { get => hintInProgress; }

    /// <summary>
    /// Hint shown last; it decides between the Open and Idle animations when a hint is applied.
    /// </summary>
    public Hint lastHint { get; set; }

    Coroutine removeHintCoroutine;
    Coroutine applyHintCoroutine;
    Coroutine fadeCoroutine;
    Coroutine removeFadeCoroutine;

    /// <summary>
    /// Text width from the prefab layout, captured once in Awake; each hint starts from this width
    /// and may only shrink below it.
    /// </summary>
    float maxWidthText;

    bool inPause = false;
    /// <summary>
    /// Alpha saved by PauseHint and restored by UnPauseHint.
    /// </summary>
    float lastAlpha = 0f;

    Animator animator;
    int idleAnimID;
    int openAnimID;

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        maxWidthText = hintText.rectTransform.rect.size.x;

        //animations
        animator = GetComponent<Animator>();
        // Hashes are computed once, so animator.Play does not convert strings on each call.
        idleAnimID = Animator.StringToHash("Idle");
        openAnimID = Animator.StringToHash("Open");

        // Registered for the whole lifetime of the object; OnDestroy removes it.
        EventManager.AddListener(CustomMessage.StartLoadingAll, OnStartLoadingAll);
    }

    private void OnStartLoadingAll(object obj)
    {
        // Destroys every child of prefabFolder, whichever hint it came from.
        foreach (Transform child in prefabFolder.transform)
        {
            Destroy(child.gameObject);
        }
    }

    private void OnDisable()
    {
        // Stops the timer and the fades and hides the panel at once, so a re-enabled panel starts
        // hidden and not paused.
        StopAllCoroutine();
        canvasGroup.alpha = 0;
        inPause = false;
        hintInProgress = false;
    }

    private void OnDestroy()
    {
        EventManager.RemoveListener(CustomMessage.StartLoadingAll, OnStartLoadingAll);
    }

    public void ApplyHint(Hint hint,float duration)
	{
        // Activated before StartCoroutine, which Unity refuses on an inactive object.
        gameObject.SetActive(true);

        if (applyHintCoroutine != null)
        {
            // Only one apply runs at a time; a second ApplyHint call during the setup frames
            // cancels the first one mid-way.
            StopCoroutine(applyHintCoroutine);
        }
        applyHintCoroutine = StartCoroutine(EffectiveApplyHint(hint, duration));
    }
    /// <summary>
    /// Waits one frame after the prefab step, one after setting the text and one before sizing the
    /// background, so the panel starts fading in three frames after the call at the earliest.
    /// </summary>
    public IEnumerator EffectiveApplyHint(Hint hint,float duration)
    {
        // Cancels the previous hint's timer and fades, so none of them can hide or show this one.
        StopAllCoroutine();
        canvasGroup.alpha = 0;
        inPause = false;

        if (instantiatePrefab != null)
        {
            // The previous prefab goes back to the pool before a new one may be taken.
            PrefabPool.Release(instantiatePrefab);
            instantiatePrefab = null;
        }

        #region Background
        //reset
        backGroundDecoLeft.SetActive(true);
        // Both decorations start on; a right-side image turns the left one off further down.
        backGroundDecoRight.SetActive(true);
        gameObject.SetActive(true);
        #endregion

        #region HintIcon/Input
        if (hint.displayInput)
        {
            hintImg.gameObject.SetActive(true);
            hintImg2.gameObject.SetActive(true);
            separator.gameObject.SetActive(true);

            hintImg.actionNeeded = hint.actionToShow;
            hintImg.glyphType = hint.glyphType;
            // Move and Aim are shown as axis glyphs, and every other action as a button.
            hintImg.isAxis = (hint.actionToShow == Hint.HintImageActionNeeded.Move || hint.actionToShow == Hint.HintImageActionNeeded.Aim);
            // The second glyph and the separator stay on only when applyIcon2 is set; otherwise
            // both are hidden again.
            if (hint.applyIcon2)
            {
                if (hintImg2) { hintImg2.gameObject.SetActive(true); }
                hintImg2.actionNeeded = hint.actionToShow2;
                hintImg2.glyphType = hint.glyphType2;
                hintImg2.isAxis = (hint.actionToShow2 == Hint.HintImageActionNeeded.Move || hint.actionToShow2 == Hint.HintImageActionNeeded.Aim);
                //additional separator
                if (hint.actionSeparatorType == Hint.HintSeparator.None)
                {
                    separator.gameObject.SetActive(false);
                }
                else
                {
                    // A separator type other than Plus or Slash keeps the previous text but is
                    // still shown.
                    switch (hint.actionSeparatorType)
                    {
                        case Hint.HintSeparator.Plus:
                            separator.text = "+";
                            break;
                        case Hint.HintSeparator.Slash:
                            separator.text = "/";
                            break;
                    }
                    separator.gameObject.SetActive(true);
                }
            }
            else
            {
                if (hintImg2) { hintImg2.gameObject.SetActive(false); }
                separator.gameObject.SetActive(false);
            }

        }
        else
        {
            hintImg.gameObject.SetActive(false);
            hintImg2.gameObject.SetActive(false);
            separator.gameObject.SetActive(false);
        }
        #endregion
        #region Image
        switch (hint.imageType)
        {
            case Hint.HintImageType.None:
                hintAddiotianalImage.gameObject.SetActive(false);
                hintAddiotianalImageRight.gameObject.SetActive(false);
                hintAnimatedImageObject.SetActive(false);
                imageSeparator.gameObject.SetActive(false);
                break;
            case Hint.HintImageType.Image:
                hintAnimatedImageObject.SetActive(false);
                // The image gets its own separator only when something sits before it, the input
                // glyphs or a prefab; otherwise the spacing width is given to the text separator.
                if (hint.displayInput || hint.prefab != null)
				{
                    imageSeparator.gameObject.SetActive(true);
                    imageSeparator.sizeDelta = new Vector2(hint.imageSeparatorSize,50);
                }
				else
				{
                    imageSeparator.gameObject.SetActive(false);
                    textSeparator.sizeDelta = new Vector2(hint.imageSeparatorSize,50);
                }
                if (hint.imagePosition == Hint.HintImagePosition.Center)
                {
                    hintAddiotianalImageRight.gameObject.SetActive(false);
                    hintAddiotianalImage.gameObject.SetActive(true);
                    hintAddiotianalImage.sprite = hint.imageSprite;
                    hintAddiotianalImage.rectTransform.sizeDelta = new Vector2(hint.spriteSize, hint.spriteSize);
                }
                else if (hint.imagePosition == Hint.HintImagePosition.Right)
                {
                    hintAddiotianalImage.gameObject.SetActive(false);
                    hintAddiotianalImageRight.gameObject.SetActive(true);
                    hintAddiotianalImageRight.sprite = hint.imageSprite;
                    hintAddiotianalImageRight.rectTransform.sizeDelta = new Vector2(hint.spriteSize, hint.spriteSize);
                    // A right-side image takes the place of the left decoration.
                    backGroundDecoLeft.SetActive(false);
                }
                break;
            case Hint.HintImageType.AnimatedImage:
                hintAddiotianalImage.gameObject.SetActive(false);
                hintAddiotianalImageRight.gameObject.SetActive(false);
                // Kept inactive while the skeleton is rebuilt, and turned on once it is ready.
                hintAnimatedImageObject.SetActive(false);
                // Unlike the Image case, only displayInput decides which separator gets the
                // spacing here.
                if (hint.displayInput)
                {
                    imageSeparator.sizeDelta = new Vector2(hint.imageSeparatorSize, 50);
                    imageSeparator.gameObject.SetActive(true);
                }
                else
                {
                    textSeparator.sizeDelta = new Vector2(hint.imageSeparatorSize, 50);
                }

                hintAnimatedImageSkeleton.skeletonDataAsset = hint.skeletonDataAsset;
                hintAnimatedImageSkeleton.startingAnimation = hint.startingAnimation;
                // Clear followed by Initialize(true) rebuilds the skeleton from the newly set data
                // asset and starting animation; UpdateMesh then draws its first pose.
                hintAnimatedImageSkeleton.Clear();
                hintAnimatedImageSkeleton.Initialize(true);
                hintAnimatedImageSkeleton.UpdateMesh();

                hintAnimatedImageObject.SetActive(true);
                // Uniform scale from the hint: 0.5 halves the animation on all three axes.
                hintAnimatedImageSkeleton.transform.localScale = new Vector3(hint.animScale,hint.animScale,hint.animScale);
                break;
        }
        #endregion
        #region Prefab
        if (hint.prefab !=null && prefabFolder !=null)
        {
            // The instance is parented under prefabFolder, and its size is read only after a
            // frame.
            instantiatePrefab = PrefabPool.Instantiate(hint.prefab, prefabFolder);
            prefabFolder.gameObject.SetActive(true);
            yield return null;
            RectTransform prefabTransform = instantiatePrefab.GetComponent<RectTransform>();
            // The folder takes the prefab's size so the layout group spaces it correctly, and the
            // prefab is centred inside it.
            prefabFolder.sizeDelta = new Vector2(prefabTransform.sizeDelta.x, prefabTransform.sizeDelta.y);
            prefabTransform.localPosition = Vector3.zero;
        }
        else
        {
            prefabFolder.gameObject.SetActive(false);
            // Yields in this branch too, so the steps below run after the same number of frames
            // with or without a prefab.
            yield return null;
        }
        #endregion

        hintLocalize.SetTerm(hint.localizedMessageToShow);
        // Width is reset to the maximum before measuring, so a narrow width left by the last hint
        // does not force extra line breaks.
        hintText.rectTransform.sizeDelta = new Vector2(maxWidthText, hintText.rectTransform.sizeDelta.y);
        // One frame for the localization term to reach hintText.text.
        yield return null;
        // Lays the text out at the maximum width to count its lines.
        hintText.cachedTextGenerator.Populate(hintText.text, hintText.GetGenerationSettings(hintText.rectTransform.rect.size));
        //retrieve text width when no overflow when possible (otherwise, in the 3 last rights frame, the text change width causing heavy garbage)
        if (hintText.cachedTextGenerator.lineCount == 1)
		{
            TextGenerationSettings tempSettings = hintText.GetGenerationSettings(hintText.rectTransform.rect.size);
            tempSettings.horizontalOverflow = HorizontalWrapMode.Overflow;
            //Retrieve text width
            float preferredTextSize = hintText.cachedTextGenerator.GetPreferredWidth(hintLocalize.GetMainTargetsText(), hintText.GetGenerationSettings(hintText.rectTransform.rect.size)) + textPreferredSizeOffset;
			// Example: a 200 px text plus the default 80 px offset gives 280, which is used if
			// maxWidthText is larger; otherwise the full width stays.
			if (preferredTextSize< maxWidthText)
			{
                hintText.rectTransform.sizeDelta = new Vector2(preferredTextSize, hintText.rectTransform.sizeDelta.y);
            }
        }



        // Kept hidden while the layout group recomputes its width during the next frame.
        canvasGroup.alpha = 0;
        yield return null;

        //set size
        //Adapt borders
        backgroundTransform.sizeDelta = new Vector2(layoutGroup.minWidth+ backgroundWidthOffset, backgroundTransform.sizeDelta.y);

        // Fades in over 0.05 s; the handle lets a later hint stop it.
        fadeCoroutine = MagicAnimation.CrossFadeAlphaCanvasGroup(this, canvasGroup, 1f, 0.05f, false);

        // Reapplying the same hint plays Idle, so the opening animation is not replayed.
        if (lastHint == null || lastHint != hint)
        {
            animator.Play(openAnimID);
        }
        else
        {
            animator.Play(idleAnimID);
        }

        lastHint = hint;

        hintInProgress = true;

        // A zero or negative duration keeps the hint until RemoveHint() is called.
        if (duration>0)
        {
            removeHintCoroutine = StartCoroutine(RemoveHint(duration));
        }


    }

    /// <summary>
    /// WaitForSeconds counts scaled time, so the timer stalls while Time.timeScale is 0; after it,
    /// the panel fades out over 0.2 s.
    /// </summary>
    IEnumerator RemoveHint(float duration)
    {
        yield return new WaitForSeconds(duration);
        hintInProgress = false;
        removeFadeCoroutine = MagicAnimation.CrossFadeAlphaCanvasGroup(this, canvasGroup, 0f, 0.2f, false);
        removeHintCoroutine = null;
    }

    public void RemoveHint()
    {
        if(removeHintCoroutine != null)
        {
            StopCoroutine(removeHintCoroutine);
        }
        
        // A fade needs a coroutine, which cannot start on an inactive object; hintInProgress is
        // cleared either way.
        if (gameObject.activeInHierarchy)
        {
            removeFadeCoroutine = MagicAnimation.CrossFadeAlphaCanvasGroup(this, canvasGroup, 0f, 0.2f, false);
        }
        hintInProgress = false;
    }

    /// <summary>
    /// Saves the alpha and hands hiding to MagicUtility.RunAfterOneFrame, skipping that when the
    /// panel is already at 0 or inactive. inPause is set in every case, so UnPauseHint restores the
    /// saved alpha.
    /// </summary>
    public void PauseHint()
    {
        inPause = true;
        lastAlpha = canvasGroup.alpha;
        if (canvasGroup.alpha != 0 && gameObject.activeInHierarchy)
        {
            MagicUtility.RunAfterOneFrame(this, () => {
                canvasGroup.alpha = 0f;
            });
        }
    }
    /// <summary>
    /// Does nothing unless PauseHint ran since the last unpause, disable or newly applied hint.
    /// </summary>
    public void UnPauseHint()
    {
        if (!inPause)
        {
            return;
        }
        inPause = false;
        canvasGroup.alpha = lastAlpha;
    }
    /// <summary>
    /// Stops the timer and both fades and nulls their handles; applyHintCoroutine is left alone
    /// because EffectiveApplyHint calls this from inside itself.
    /// </summary>
    void StopAllCoroutine()
    {
        if (removeHintCoroutine != null)
        {
            StopCoroutine(removeHintCoroutine);
            removeHintCoroutine = null;
        }
        if (removeFadeCoroutine != null)
        {
            StopCoroutine(removeFadeCoroutine);
            removeFadeCoroutine = null;
        }
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
            fadeCoroutine = null;
        }

    }
}
