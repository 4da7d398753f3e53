using Magic.Helpers;
using Rewired;
using Spine.Unity;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// Token: 0x0200059E RID: 1438
public class LoadingPopulate : MonoBehaviour
{
	// Token: 0x06002261 RID: 8801 RVA: 0x000EBE13 File Offset: 0x000EA013
	private void OnEnable()
	{
		// Every character is reset to idle each time the screen is shown.
		this.fadingOut = false;
		for (int i = 0; i < this.allPopulate.Length; i++)
		{
			LoadingPopulate.GraphicData graphicData = this.allPopulate[i];
			if (graphicData != null && graphicData.skeleton != null)
			{
				graphicData.skeleton.PlayAnim(graphicData.idle, true);
				graphicData.playing = false;
				graphicData.timeSincePlaying = 0f;
				if (graphicData.animator)
				{
					graphicData.animator.Play(graphicData.idle);
				}
			}
		}
		// The fake fade starts opaque and clears over fakeFadeDuration, using unscaled time so a
		// paused timescale does not stall it.
		this.fakeFadeImg.canvasRenderer.SetAlpha(1f);
		this.fakeFadeImg.gameObject.SetActive(true);
		this.fakeFadeImg.CrossFadeAlpha(0f, this.fakeFadeDuration, true);
		this.run = base.StartCoroutine(this.UpdatePopulate());
		// The matching RemoveListener in OnDisable must use the same method so the handler is
		// detached.
		EventManager.AddListener(CustomMessage.SceneLoaded, new Action<object>(this.FadeOutFakeImg));
	}

	// Token: 0x06002262 RID: 8802 RVA: 0x000EBF25 File Offset: 0x000EA125
	private void OnDisable()
	{
		// The coroutine is stopped here because re-enabling starts a new one.
		this.StopInputs();
		EventManager.RemoveListener(CustomMessage.SceneLoaded, new Action<object>(this.FadeOutFakeImg));
	}

	// Token: 0x06002263 RID: 8803 RVA: 0x000EBF3F File Offset: 0x000EA13F
	private void StopInputs()
	{
		if (this.run != null)
		{
			base.StopCoroutine(this.run);
		}
	}

	// Token: 0x06002264 RID: 8804 RVA: 0x000EBF58 File Offset: 0x000EA158
	private void FadeOutFakeImg(object obj)
	{
		// Fades back to opaque over 1.5 s and stops input polling once the fade is done.
		this.fakeFadeImg.CrossFadeAlpha(1f, 1.5f, true);
		this.fadingOut = true;
		MagicUtility.RunAfter(this, new Action(this.StopInputs), 1.5f, false);
	}

	// Token: 0x06002265 RID: 8805 RVA: 0x000EBF97 File Offset: 0x000EA197
	private IEnumerator UpdatePopulate()
	{
		for (;;)
		{
			for (int i = 0; i < this.allPopulate.Length; i++)
			{
				LoadingPopulate.GraphicData graphicData = this.allPopulate[i];
				if (graphicData != null && graphicData.skeleton != null)
				{
					bool returnToIdle = false;
					if (graphicData.playing)
					{
						// Unscaled time keeps the minimum play duration working while the game is
						// paused.
						graphicData.timeSincePlaying += Time.unscaledDeltaTime;
						if (graphicData.timeSincePlaying > graphicData.minTime)
						{
							returnToIdle = true;
						}
					}
					// Once fading out, button presses are ignored and playing characters return to
					// idle after minTime.
					if (!this.fadingOut)
					{
						for (int j = 0; j < graphicData.allActions.Length; j++)
						{
							for (int k = 0; k < ReInput.players.AllPlayers.Count; k++)
							{
								if (ReInput.players.AllPlayers[k].GetButton(graphicData.allActions[j]))
								{
									// Holding any mapped button on any player cancels the return
									// to idle, so the action anim runs for as long as it is held
									// and at least minTime.
									returnToIdle = false;
									if (!graphicData.playing)
									{
										graphicData.timeSincePlaying = 0f;
										graphicData.playing = true;
										graphicData.skeleton.PlayAnim(graphicData.toPlay, true);
										if (graphicData.animator)
										{
											graphicData.animator.Play(graphicData.toPlay);
										}
									}
								}
							}
						}
					}
					if (returnToIdle)
					{
						graphicData.skeleton.PlayAnim(graphicData.idle, true);
						if (graphicData.animator)
						{
							graphicData.animator.Play(graphicData.idle);
						}
						graphicData.playing = false;
					}
				}
			}
			// Runs once per frame until stopped by StopInputs.
			yield return null;
		}
	}

	// Token: 0x04002841 RID: 10305
	public const float CrossFadeTime = 1.5f;

	// Token: 0x04002842 RID: 10306
	public LoadingPopulate.GraphicData[] allPopulate;

	// Token: 0x04002844 RID: 10308
	private Coroutine run;

	// Token: 0x04002845 RID: 10309
	public Image fakeFadeImg;

	// Token: 0x04002846 RID: 10310
	private bool fadingOut;

	// Token: 0x04002847 RID: 10311
	public float fakeFadeDuration = 1.5f;

	// Token: 0x0200059F RID: 1439
	[Serializable]
	public class GraphicData
	{
		// Token: 0x1700027F RID: 639
		// (get) Token: 0x0600225D RID: 8797 RVA: 0x000EBDF1 File Offset: 0x000E9FF1
		// (set) Token: 0x0600225E RID: 8798 RVA: 0x000EBDF9 File Offset: 0x000E9FF9
		public bool playing { get; set; }

		// Token: 0x17000280 RID: 640
		// (get) Token: 0x0600225F RID: 8799 RVA: 0x000EBE02 File Offset: 0x000EA002
		// (set) Token: 0x06002260 RID: 8800 RVA: 0x000EBE0A File Offset: 0x000EA00A
		public float timeSincePlaying { get; set; }

		// Token: 0x04002848 RID: 10312
		public SkeletonGraphic skeleton;

		// Token: 0x04002849 RID: 10313
		public string toPlay;

		// Token: 0x0400284A RID: 10314
		public string idle;

		// Token: 0x0400284B RID: 10315
		public Animator animator;

		// Token: 0x0400284C RID: 10316
		[ActionIdProperty(typeof(RewiredActions))]
		public int[] allActions;

		// Token: 0x0400284E RID: 10318
		public float minTime = 0.8f;
	}
}
