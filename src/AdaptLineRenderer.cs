/*
 * Keeps a two-point LineRenderer stretched between a start and an end Transform every frame. When
 * fadeOnEnableDisableEnd is set, it also animates a shader parameter so the line fades in while
 * the end object is active and fades out once that object goes missing or inactive. Update places
 * both points and then calls FadeUpdate, which reads currentState and calls StartFade to switch
 * state. StartFade runs the material animation as a coroutine, and a finished fade-in moves the
 * state to visible. A fade-out that follows a visible phase ends by handing the root object back
 * to PrefabPool.
 */
using Magic.Helpers;
using UnityEngine;

public class AdaptLineRenderer : MonoBehaviour
{
	public LineRenderer lineRenderer;

	public Transform start;
	public Vector3 startOffset;
	public Transform end;
	public Vector3 endOffset;
	public bool fadeOnEnableDisableEnd = false;
	public bool setZToValue = false;
	public float zValue = 0;
	/// <summary>
	/// Set only once the visible state has been reached, and it decides whether a fade-out ends by
	/// releasing the root object to the pool.
	/// </summary>
	private bool hasBeenVisible = false;

	private AdaptLineState currentState = AdaptLineState.init;

	private Coroutine fadeRun;
	public string shaderParamFade = "_Dissolver";

	private int shaderId;

	public enum AdaptLineState
	{
		init,
		visible,
		fadein,
		fadeout,
	}

	void Awake()
	{
		// The property ID is cached once here, so changing shaderParamFade after Awake has no
		// effect.
		shaderId = Shader.PropertyToID(shaderParamFade);
	}

	void OnEnable()
	{
		if (lineRenderer == null)
		{
			lineRenderer = GetComponent<LineRenderer>();
		}

		if (start == null)
		{
			start = transform;
		}

		// Resetting here makes every re-enable replay the fade-in decision from init, and a line
		// cannot be released again until it has become visible.
		currentState = AdaptLineState.init;
		hasBeenVisible = false;
	}

	// Update is called once per frame
	void Update ()
	{
		if (!lineRenderer || !start || !end)
		{
			return;
		}

		// Position
		Vector3 startPos = start.position + startOffset;

		if (setZToValue)
		{
			// The z override is applied in world space before any local-space conversion below.
			startPos.z = zValue;
		}

		Vector3 endPos = end.position + endOffset;

		if (setZToValue)
		{
			endPos.z = zValue;
		}

		if (lineRenderer.useWorldSpace)
		{
			lineRenderer.SetPosition(0, startPos);
			lineRenderer.SetPosition(1, endPos);
		}
		else
		{
			// In local space the world points are converted through the renderer's own transform.
			lineRenderer.SetPosition(0, lineRenderer.transform.InverseTransformPoint(startPos));
			lineRenderer.SetPosition(1, lineRenderer.transform.InverseTransformPoint(endPos));
		}

		// Fade
		FadeUpdate();
	}

	public void FadeUpdate()
	{
		// Fade logic
		if (fadeOnEnableDisableEnd)
		{
			switch (currentState)
			{
				case AdaptLineState.init:
				default:
					// Fade directly
					if (end == null || !end.gameObject.activeInHierarchy)
					{
						// Clearing end makes Update return early from then on, so the line keeps
						// its last positions and the fadeout branch re-fades only if end is
						// assigned again.
						end = null;
						StartFade(AdaptLineState.fadeout);
					}
					else
					{
						StartFade(AdaptLineState.fadein);
					}
					break;
				case AdaptLineState.visible:

					hasBeenVisible = true;

					if (end == null || !end.gameObject.activeInHierarchy)
					{
						end = null;
						StartFade(AdaptLineState.fadeout);
					}

					break;
				case AdaptLineState.fadein:

					if (end == null || !end.gameObject.activeInHierarchy)
					{
						end = null;
						StartFade(AdaptLineState.fadeout);
					}

					break;
				case AdaptLineState.fadeout:

					if (end != null && end.gameObject.activeInHierarchy)
					{
						StartFade(AdaptLineState.fadein);
					}

					break;
			}
		}
	}

	public void StartFade(AdaptLineState newType)
	{
		if (fadeRun != null)
		{
			StopCoroutine(fadeRun);
		}

		currentState = newType;

		switch (newType)
		{
			case AdaptLineState.fadein:

				fadeRun =
			StartCoroutine(Magic.Helpers.MagicAnimation.FadeMatParam(lineRenderer.material, lineRenderer.material.GetFloat(shaderId), 0, 1, shaderId));

				MagicUtility.RunAfterCoroutine(this, () =>
				{
					currentState = AdaptLineState.visible;
				}, fadeRun);
				break;
			case AdaptLineState.fadeout:

				fadeRun =
			StartCoroutine(Magic.Helpers.MagicAnimation.FadeMatParam(lineRenderer.material, lineRenderer.material.GetFloat(shaderId), 1, 3, shaderId));

				if (hasBeenVisible)
				{
					MagicUtility.RunAfterCoroutine(this, () =>
				{
					PrefabPool.Release(transform.root.gameObject);
				}, fadeRun);
				}

				break;
			default:
				break;
		}
	}
}
