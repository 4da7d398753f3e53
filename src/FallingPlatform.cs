/*
 * A PlatformMover that starts falling once StartFalling is called and delay seconds pass. It
 * unfreezes the rigidbody's position, keeps rotation frozen and activates the mover. Reset returns
 * it to the position recorded in Awake and clears the falling flags.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D), typeof(Collider2D))]
public class FallingPlatform : PlatformMover
{
	public float delay;
	public Rigidbody2D rigid;
    protected bool fallen;
    protected Collider2D myCol;
    protected float startTime;
    protected Vector3 startPosition;

    public bool alreadyFalling { get; set; }

    public void Awake()
    {
        startPosition = transform.position;
    }

	public override void Start()
	{
		base.Start();

		myCol = GetComponent<Collider2D>();
		if(this.rigid == null)
		{
			this.rigid = GetComponent<Rigidbody2D>();
		}
	}

    public virtual void Update()
    {
        // Falls only once per StartFalling, when the delay has passed since startTime.
        if(alreadyFalling && !fallen && Time.time - startTime >= delay)
        {
            EffectiveFalling();
        }
    }

	public void StartFalling()
	{
        alreadyFalling = true;
        startTime = Time.time;

        // A delay of zero or less falls immediately instead of waiting for Update.
        if (delay <= 0)
        {
            EffectiveFalling();
        }
    }

    public void Reset()
    {
        transform.position = startPosition;
        alreadyFalling = false;
        fallen = false;
    }

    protected virtual void EffectiveFalling()
    {
        fallen = true;
        // Replaces any earlier constraints, so only rotation stays frozen and the position is
        // free.
        rigid.constraints = RigidbodyConstraints2D.FreezeRotation;
        ActivatePlatformMover();
        
    }
}
