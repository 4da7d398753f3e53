/*
 * Plays a timed attack effect. Initialize records the start time and maps startUv and endUv to
 * angles; each frame Update then advances fxTimeline from 0 to 1 over duration, drives the UV
 * offset, flipbook row, colour and an arm collider's rotation, and destroys the object once the
 * timeline passes 1.
 */
using UnityEngine;
using Magic.Helpers;

public class PlayerAttackFx : MonoBehaviour
{
	#region Fields
	public enum eModel { front60, up180, up360 }

	public bool isClockwise;
	public bool isHeavy;

	public Gradient colorOverTime;
	public float hdrColor = 1f;
	public FightCollider fightCollider;

	public int frames = 1;

	public MeshRenderer[] renderers;

	private float framesInv;

    public Transform colliderArm;

    private Material[] mats;

	private float startTime;

	public float duration;
	private float durationInv;

	public float startUv;
	public float endUv;
	private float startAngle;
	private float endAngle;

	public float fxTimeline;

	#endregion Fields

	#region Methods
	void Awake()
	{
		if (fightCollider == null)
			fightCollider = GetComponentInChildren<FightCollider>();
	}

	void Start()
	{

		mats = new Material[renderers.Length];
		for (int i = 0; i < renderers.Length; i++)
			mats[i] = renderers[i].material;

		// Clamping to at least 1 keeps framesInv finite.
		frames = Mathf.Max(1, frames);
		framesInv = 1.0f / frames;
	}

	public void Initialize(eModel model)
	{
		startTime = Time.time;
		durationInv = 1.0f / duration;

		// UV 0..1 maps linearly to -180..180 degrees, so 0.25 gives -90.
		startAngle = Mathf.Lerp(-180, 180, startUv);
		endAngle = Mathf.Lerp(-180, 180, endUv);
	}

	void Update()
	{
		// Until Initialize runs, durationInv is 0 and the timeline stays at 0.
		fxTimeline = (Time.time - startTime) * durationInv;
		// Flipbook row; with 4 frames and fxTimeline 0.6 this is row 2, written as Y offset 0.5.
		var currentFrame = (int)(fxTimeline * frames);

		if (fxTimeline > 1)
		{
			MagicGameObject.Destroy(gameObject, false);
			return;
		}

		foreach (Material mat in mats)
		{
			mat.SetFloat("_UVoffsetX", Mathf.SmoothStep(startUv, endUv, fxTimeline));
			mat.SetFloat("_uvOffsetY", (currentFrame * framesInv));
			mat.SetColor("_Color", colorOverTime.Evaluate(fxTimeline) * hdrColor);
			mat.SetFloat("_framesInv", framesInv);

			colliderArm.rotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(startAngle, endAngle, fxTimeline));
		}
	}
	#endregion Methods
}
