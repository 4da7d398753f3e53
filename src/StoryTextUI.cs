/*
 * Shows a sequence of localized dialog lines in a text box that fades in and out and scrolls. Init
 * stores the lines and options, prepares the first line, and starts a fade-in and the
 * DisplayDialog coroutine. The TextTyper types each line out, and its per-character and completion
 * callbacks advance the printed-line counter, request scrolling and set dialogDone. DisplayDialog
 * then waits either for a player button press or for dialogDuration seconds. ContinueToNextDialog
 * then prepares the next line or, after the last one, fades the box out, fires the stop sound and
 * can resume a cutscene. PauseDialog and UnPauseDialog hide the box and freeze the coroutines
 * through the shared inPause flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Magic.Helpers;
using UnityEngine.UI;
using I2.Loc;
using Rewired;
using RedBlueGames.Tools.TextTyper;
using DarkTonic.MasterAudio;
using TMPro;

#pragma warning disable CS0618 // Type or member is obsolete

public class StoryTextUI : MonoBehaviour
{
	/// <summary>
	/// Per-line copy of scrollLineIncrement, reset by InitCurrentDialog; it is the normalized
	/// scroll distance moved for each printed line after the third.
	/// </summary>
	float realScrollLineIncrement;

	// ── Reference ──
	[Header("Reference")]
	public ScrollRect textScrollRect;
	public TextTyper testTextTyper;
	public TMP_Text textMeshProRef;
	public Localize textLocalize;
	public GameObject portraitRef;
	public Animator continueIndicatorRef;
	private CanvasGroup continueCanvasGroup;

	// ── General ──
	[Header("General")]
	public float fadeDuration = 0.5f;
	public float typeDelaySpeed = 0.02f;
	public int characterDisplaySkipCount = 2;
	public float scrollSpeed = 5;
	public float scrollLineIncrement = 0.1f;
	public string continueIndicatorAnimState = "Display";

	// ── Sound ──
	[Header("Sound")]
	public string nextDialogValidSoundEvent = "_Evt_Dial_Butt_Skip";

	private bool needValidationForNextDialog = true;
	private DialogData[] dialogList;
	private int currentTextIndex;
	private Image portraitImage;
	private CanvasGroup canvasGroup;
	private float dialogDuration = 2.0f;

	private Coroutine fadeInCoroutine;
	private Coroutine fadeOutCoroutine;
	private Coroutine displayDialogCoroutine;
	private Coroutine updateScrollCoroutine;
	private bool needToUnpauseCutscene;
	private CinemaDirector.Cutscene playedCutscene;

	private Transform soundTarget;
	private bool dialogDone;

	public bool DialogInProgress
	{
		get
		{
			// Stays true while the fade-out runs after the dialog ends, because FadeOutDialogBox
			// clears fadeOutCoroutine only when the box is fully hidden.
			return dialogInProgress || fadeOutCoroutine != null;
		}
	}

	/// <summary>
	/// printedChar counts characters typed for the current line, currentPrintedLine is the index of
	/// the line typing has reached, and needToScroll is raised by HandleCharacterPrinted and
	/// consumed by UpdateScrollRect.
	/// </summary>
	private int printedChar;
	private int currentPrintedLine;
	private bool needToScroll;

	private void Awake()
	{
		canvasGroup = GetComponent<CanvasGroup>();

		if(portraitRef != null)
		{
			portraitImage = portraitRef.GetComponent<Image>();
		}

		if(testTextTyper)
		{
			// The typer's events drive progress: each printed character may request a scroll, and
			// completion marks the line done.
			testTextTyper.PrintCompleted.AddListener(HandlePrintCompleted);
			testTextTyper.CharacterPrinted.AddListener(HandleCharacterPrinted);
		}

		// Requires continueIndicatorRef to be assigned; its CanvasGroup is hidden at the start of
		// each line.
		continueCanvasGroup = continueIndicatorRef.GetComponent<CanvasGroup>();
	}

	private bool dialogInProgress = false;
	private bool inPause;
	private float lastAlpha;

	private void OnEnable()
	{
		// Re-enabling during a dialog shows the box at zero alpha.
		if(dialogInProgress)
		{
			canvasGroup.alpha = 0;
		}
	}
	private void Start()
	{
	}

	/// <summary>
	/// With an empty list nothing is shown, but a cutscene remembered from an earlier Init with
	/// unpause set is resumed. Otherwise any running fade-in and display coroutine are restarted,
	/// so a second Init replaces the running dialog from its first line.
	/// </summary>
	public void Init(DialogData[] textList, bool needConfirmation, float newDialogDuration, Transform target = null, bool unpause = false, GameObject cutscene = null)
	{
		if(textList.Length == 0)
		{
			if(needToUnpauseCutscene && playedCutscene != null)
			{
				playedCutscene.Play();
			}

			return;
		}

		dialogList = textList;
		needValidationForNextDialog = needConfirmation;
		dialogDuration = newDialogDuration;
		needToUnpauseCutscene = unpause;
		soundTarget = target;
		// Clears any pause left over so the new dialog types and advances at once.
		inPause = false;
		testTextTyper.UnPause();

		if(cutscene != null)
		{
			playedCutscene = cutscene.GetComponent<CinemaDirector.Cutscene>();
			// OnCutsceneEnd forgets the cutscene, sound target and dialog list once the cutscene
			// finishes.
			playedCutscene.CutsceneFinished += OnCutsceneEnd;
		}

		portraitRef.SetActive(false);

		if(dialogList.Length > 0)
		{
			currentTextIndex = 0;
			InitCurrentDialog();
		}

		if(fadeInCoroutine != null)
		{
			StopCoroutine(fadeInCoroutine);
		}
		fadeInCoroutine = StartCoroutine(FadeInDialogBox());

		if(displayDialogCoroutine != null)
		{
			StopCoroutine(displayDialogCoroutine);
		}
		displayDialogCoroutine = StartCoroutine(DisplayDialog());

		dialogInProgress = true;
	}

	private void OnCutsceneEnd(object sender, CinemaDirector.CutsceneEventArgs cutsceneEventArgs)
	{
		playedCutscene = null;
		soundTarget = null;
		// With dialogList null, ContinueToNextDialog treats the dialog as finished at its next
		// step.
		dialogList = null;
	}

	private void InitCurrentDialog()
	{
		textScrollRect.verticalNormalizedPosition = 1.0f;
		continueIndicatorRef.gameObject.SetActive(false);
		continueCanvasGroup.alpha = 0;
		textLocalize.Term = dialogList[currentTextIndex].localizeId;
		dialogDone = false;

		// Launch sound event
		if(dialogList[currentTextIndex].audioEvent != string.Empty)
		{
			// The event name is the line's audioEvent plus a suffix from GlobalParam.DialogList,
			// fired globally or at soundTarget when one was given.
			string eventNameToFire = dialogList[currentTextIndex].audioEvent + GlobalParam.DialogList.GetCurrentAudioSuffix();
			if(soundTarget == null)
			{
				MasterAudio.FireCustomEventOnMasterAudio(eventNameToFire);
			}
			else
			{
				MasterAudio.FireCustomEvent(eventNameToFire, soundTarget);
			}
		}

		// Work around for text Typer loosing local space indicator
		string localizedText = "<line-height=100%>" + ScriptLocalization.Get(dialogList[currentTextIndex].localizeId);
		// Each line starts typing one character per step; a button press during typing raises this
		// to characterDisplaySkipCount.
		testTextTyper.CharacterDisplayEachTime = 1;
		testTextTyper.TypeText(localizedText, typeDelaySpeed);
		printedChar = 0;
		currentPrintedLine = 0;
		realScrollLineIncrement = scrollLineIncrement;
		// Stops the previous line's scroll coroutine; DisplayDialog starts a new one.
		if(updateScrollCoroutine != null)
		{
			StopCoroutine(updateScrollCoroutine);
		}
	}

	/// <summary>
	/// Fades alpha from its current value to 0 over fadeDuration, then sets exactly 0. While
	/// inPause the alpha is left alone, but t is measured from startTime in Time.time, so time
	/// spent paused still counts toward the fade.
	/// </summary>
	private IEnumerator FadeOutDialogBox()
	{
		float t = 0;
		float startTime = Time.time;
		float startValue = canvasGroup.alpha;
		while(t <= 1.0f)
		{
			yield return null;
			if(inPause)
			{
				yield return null;
				continue;
			}

			t = (Time.time - startTime) / fadeDuration;
			canvasGroup.alpha = Mathf.Lerp(startValue, 0, t);
		}
		canvasGroup.alpha = 0;
		fadeOutCoroutine = null;
	}

	/// <summary>
	/// Same timing as FadeOutDialogBox, towards alpha 1, clearing fadeInCoroutine when done.
	/// </summary>
	private IEnumerator FadeInDialogBox()
	{
		float t = 0;
		float startTime = Time.time;
		float startValue = canvasGroup.alpha;
		while(t <= 1.0f)
		{
			yield return null;
			if(inPause)
			{
				yield return null;
				continue;
			}

			t = (Time.time - startTime) / fadeDuration;
			canvasGroup.alpha = Mathf.Lerp(startValue, 1, t);
		}
		canvasGroup.alpha = 1;
		fadeInCoroutine = null;
	}

	/// <summary>
	/// Drives one line: starts portrait loading and scrolling, then waits. With
	/// needValidationForNextDialog, any listed button from any player advances once dialogDone is
	/// set, or speeds typing before that. Without it, the line advances dialogDuration seconds
	/// after typing completes. ContinueToNextDialog runs a fresh DisplayDialog for the next line
	/// inside this one, so this coroutine lasts until the last line.
	/// </summary>
	private IEnumerator DisplayDialog()
	{
		StartCoroutine(LoadPortrait());

		// Move to next skipping line
		updateScrollCoroutine = StartCoroutine(UpdateScrollRect());
		yield return null;

		if(needValidationForNextDialog)
		{
			while(true)
			{
				if(inPause)
				{
					yield return null;
					continue;
				}

				for(int i = 0; i < ReInput.players.AllPlayers.Count; i++)
				{
					Player player = ReInput.players.AllPlayers[i];
					if(player.GetButtonDown((int)Buttons.A) || player.GetButtonDown((int)Buttons.B)
						|| player.GetButtonDown((int)DigitalAxes.RightMainHorizontal) 
						|| player.GetButtonDown((int)DigitalAxes.LeftMainHorizontal)
						|| player.GetButtonDown((int)DigitalAxes.LeftMainVertical) 
						|| player.GetButtonDown((int)Buttons.Start))
					{
						if(dialogDone)
						{
							MasterAudio.FireCustomEventOnMasterAudio(nextDialogValidSoundEvent);
							yield return ContinueToNextDialog();
							displayDialogCoroutine = null;
							yield break;
						}
						else
						{
							// A press during typing only speeds it up; the line must still finish
							// before a press advances.
							testTextTyper.CharacterDisplayEachTime = characterDisplaySkipCount;
						}
					}
				}

				yield return null;
			}
		}
		else
		{
			while(true)
			{
				if(inPause)
				{
					yield return null;
					continue;
				}

				if(dialogDone)
				{
					// Wait a while after dialog is done
					yield return new WaitForSeconds(dialogDuration);
					// A pause during the wait holds the next line until the dialog is unpaused.
					while(inPause)
					{
						yield return null;
					}
					yield return ContinueToNextDialog();
					displayDialogCoroutine = null;
					yield break;
				}
				yield return null;
			}
		}
	}

	/// <summary>
	/// Loads the line's portrait sprite from its asset bundle in the platform directory. The image
	/// fades in from 0 only when it was hidden before, so consecutive lines with portraits swap
	/// sprites without fading. The bundle is unloaded with false a frame later, which leaves the
	/// loaded sprite in use.
	/// </summary>
	private IEnumerator LoadPortrait()
	{
		// No portrait for this line
		if(portraitImage == null || dialogList[currentTextIndex].portraitBundleName == string.Empty || dialogList[currentTextIndex].portraitSprite == null)
		{
			portraitImage.gameObject.SetActive(false);
			yield break;
		}

		bool alreadyActive = portraitImage.gameObject.GetActive();
		portraitImage.gameObject.SetActive(true);
		if(!alreadyActive)
		{
			portraitImage.canvasRenderer.SetAlpha(0);
		}

		string path = AssetBundleCustomManager.GetDirectoryDependingOnPlatform() + "/" + dialogList[currentTextIndex].portraitBundleName;
		AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(path);
		yield return request;

		AssetBundle bundle = request.assetBundle;
		if(bundle == null)
		{
			yield break;
		}

		Sprite sprite = bundle.LoadAsset<Sprite>(dialogList[currentTextIndex].portraitSprite.name);

		if(portraitImage != null)
		{
			portraitImage.sprite = sprite;
			if(!alreadyActive)
			{
				portraitImage.CrossFadeAlpha(1, .1f, true);
			}
		}
		yield return null;

		bundle.Unload(false);
	}

	/// <summary>
	/// Advances currentTextIndex after one frame. Past the end, or when OnCutsceneEnd cleared the
	/// list, it fades out, fires the configured stop sound, resumes the cutscene if Init asked to
	/// unpause, and ends the dialog. Otherwise it sets up the next line, unloads the previous
	/// line's portrait sprite and runs DisplayDialog again inside this coroutine.
	/// </summary>
	private IEnumerator ContinueToNextDialog()
	{
		yield return null;
		currentTextIndex++;
		if(dialogList == null || currentTextIndex >= dialogList.Length)
		{
			fadeOutCoroutine = StartCoroutine(FadeOutDialogBox());

			if(GlobalGameParam.singleton.dialog_StopDialogOnLastOne != string.Empty)
			{
				MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.dialog_StopDialogOnLastOne);
			}

			if(needToUnpauseCutscene && playedCutscene != null)
			{
				playedCutscene.Play();
			}

			dialogInProgress = false;
		}
		else
		{
			InitCurrentDialog();
			if(portraitImage.sprite != null)
			{
				Resources.UnloadAsset(portraitImage.sprite);
			}

			yield return DisplayDialog();
		}
	}

	/// <summary>
	/// After one frame, reads the laid-out line count and scrolls only when there are more than 3
	/// lines. Each frame it eases toward desiredScrollPos using unscaled time, lowering the target
	/// by realScrollLineIncrement per needToScroll request, clamped at 0. Example: increment 0.1
	/// and two requests move the target 1 → 0.9 → 0.8. It stops once the line is done and within
	/// 0.05 of the target.
	/// </summary>
	private IEnumerator UpdateScrollRect()
	{
		yield return null;

		int lineCount = textMeshProRef.textInfo.lineCount;
		textScrollRect.normalizedPosition = Vector2.up;

		if(lineCount <= 3)
		{
			yield break;
		}

		float desiredScrollPos = 1;

		while(true)
		{
			yield return null;
			if(dialogDone)
			{
				if(Mathf.Abs(desiredScrollPos - textScrollRect.normalizedPosition.y) < 0.05)
				{
					break;
				}
			}

			textScrollRect.normalizedPosition = Vector2.Lerp(textScrollRect.normalizedPosition, new Vector2(0, desiredScrollPos), scrollSpeed * Time.unscaledDeltaTime);
			if(needToScroll)
			{
				// Need to scroll
				desiredScrollPos -= realScrollLineIncrement;
				if(desiredScrollPos < 0)
				{
					desiredScrollPos = 0;
				}
				needToScroll = false;
			}
		}

		updateScrollCoroutine = null;
	}

	/// <summary>
	/// Adds CharacterDisplayEachTime per event and moves currentPrintedLine on once the count is
	/// within 18 of the next line's first character index. Example: a next line starting at index
	/// 60 is reached when printedChar hits 42. From line index 3 on, each advance requests one
	/// scroll step; nothing happens on the last line.
	/// </summary>
	private void HandleCharacterPrinted(char arg0)
	{
		printedChar += testTextTyper.CharacterDisplayEachTime;
		if(currentPrintedLine >= textMeshProRef.textInfo.lineCount - 1)
		{
			return;
		}

		// Remove a bit from end of last last line
		if(printedChar >= textMeshProRef.textInfo.lineInfo[currentPrintedLine + 1].firstCharacterIndex - 18)
		{
			currentPrintedLine += 1;
			if(currentPrintedLine >= 3)
			{
				needToScroll = true;
			}
		}
	}

	/// <summary>
	/// Runs when typing finishes: shows the continue indicator when confirmation is needed, jumps
	/// the scroll for lines not yet reached, and sets dialogDone, which DisplayDialog and
	/// UpdateScrollRect wait on.
	/// </summary>
	private void HandlePrintCompleted()
	{
		if(needValidationForNextDialog)
		{
			continueIndicatorRef.gameObject.SetActive(true);
			continueIndicatorRef.Play(continueIndicatorAnimState);
		}

		// Out of visible lines
		if(textMeshProRef.textInfo.lineCount > 3 && currentPrintedLine != textMeshProRef.textInfo.lineCount - 1)
		{
			// Complete the scrolling
			int remainingScroll = textMeshProRef.textInfo.lineCount - ((currentPrintedLine < 3)?3:(currentPrintedLine + 1));
			// remainingScroll counts lines past the first three not yet scrolled to. With 6 lines,
			// currentPrintedLine 2 gives 6 - 3 = 3, and currentPrintedLine 4 gives 6 - 5 = 1. The
			// position drops by that many increments, floored at 0.
			float newScroll = textScrollRect.verticalNormalizedPosition - remainingScroll * realScrollLineIncrement;
			textScrollRect.verticalNormalizedPosition = newScroll < 0 ? 0 : newScroll;
		}
		dialogDone = true;
	}

	/// <summary>
	/// Ends a dialog early: stops the display and fades, starts a fresh fade-out from the current
	/// alpha and fires the stop sound. It does nothing if no dialog is in progress and, unlike the
	/// normal end, resumes no cutscene.
	/// </summary>
	public void StopDialog()
	{
		if(!dialogInProgress)
		{
			return;
		}

		if(displayDialogCoroutine != null)
		{
			StopCoroutine(displayDialogCoroutine);
		}

		if(fadeOutCoroutine != null)
		{
			StopCoroutine(fadeOutCoroutine);
		}

		if(fadeInCoroutine != null)
		{
			StopCoroutine(fadeInCoroutine);
		}

		fadeOutCoroutine = StartCoroutine(FadeOutDialogBox());
		dialogInProgress = false;
		inPause = false;
		if(GlobalGameParam.singleton.dialog_StopDialogOnLastOne != string.Empty)
		{
			MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.dialog_StopDialogOnLastOne);
		}
	}

	/// <summary>
	/// Freezes the typer, hides the box and remembers its alpha, while the fade and display
	/// coroutines idle on inPause; repeated calls keep the first saved alpha.
	/// </summary>
	public void PauseDialog()
	{
		if(inPause)
		{
			return;
		}

		inPause = true;
		testTextTyper.Pause();
		lastAlpha = canvasGroup.alpha;
		canvasGroup.alpha = 0;
	}

	/// <summary>
	/// Restores the typer and the alpha saved by PauseDialog; ignored when not paused.
	/// </summary>
	public void UnPauseDialog()
	{
		if(!inPause)
		{
			return;
		}

		testTextTyper.UnPause();
		inPause = false;
		canvasGroup.alpha = lastAlpha;
	}
}
