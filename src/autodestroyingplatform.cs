/*
 * Runs an endless break-and-respawn loop for a platform once InitDestroyablePlatform supplies a
 * seed. The loop waits out a life time and shakes the body with fractal Perlin noise. It then
 * throws the body as a dynamic object with random velocity and spin and its collider off. After
 * that it hides the children and resets the body, waits out a down time, and shows the platform
 * again at its start position with an animation and sounds. Only the life and down waits come from
 * the seeded System.Random. Fling velocity, spin and noise phases use Unity's Random.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using Klak.Math;
using Magic.Visual;
using UnityEngine;

public class AutoDestroyingPlatform : MonoBehaviour
{
    [Header("LINKS")]
    public Rigidbody2D myRigid;

    public BoxCollider2D myCollider;
    public Animation respawnAnim;

    public int minLifeTime;
    public int maxLifeTime;
    public int minDownTime;
    public int maxDownTime;
    public int shakeTime;

    public Vector2 minVelocityOnDestroy;
    public Vector2 maxVelocityOnDestroy;

    [Tooltip("will be randomly multiplied by -1 to have rotation happen on both sides")]
    public float minAngularVelocityOnDestroy;

    [Tooltip("will be randomly multiplied by -1 to have rotation happen on both sides")]
    public float maxAngularVelocityOnDestroy;

    public BrownianMotionPhysic.PositionMoveParams shakeNoiseSettings;

    private string onDestroyFx;
    private string onRespawnFx;

    [Header("SOUND")]
    public string shakeSound;

    public string destroySound;
    public string respawnSound;
    private System.Random rand;
    private WaitForFixedUpdate wait = new WaitForFixedUpdate();
    private float[] time;

    // Use this for initialization
    public void Awake()
    {
        // Each axis starts at its own random point along the noise, so x and y trace different
        // curves.
        time = new[]
        {
            Random.Range(0f, 10000f),
            Random.Range(0f, 10000f)
        };
    }

    public void InitDestroyablePlatform(int seed)
    {
        rand = new System.Random(seed);
        StartCoroutine(DestroyPlatformCoroutine());
    }


    private IEnumerator DestroyPlatformCoroutine()
    {
        while (true)
        {
            // rand.Next has an exclusive integer upper bound, so times are whole seconds from min
            // to max−1. Next would also throw if min exceeded max. When min ≥ max, maxLifeTime is
            // used as is; for example, min 5 and max 3 give 3 seconds.
            if (minLifeTime >= maxLifeTime)
            {
                yield return new WaitForSeconds(maxLifeTime);
            }
            else
            {
                yield return new WaitForSeconds(rand.Next(minLifeTime, maxLifeTime));
            }

            var elapsedTime = 0f;
            var startingPos = (Vector2)transform.position;
            MasterAudio.FireCustomEvent(shakeSound, transform, false);

            // Each fixed step advances both noise times by frequency × fixedDeltaTime and moves
            // the body to the start plus noise × amplitude, so the offsets stay around the start
            // instead of adding up. For example, a shakeTime of 2 at a 0.02 step gives 100 steps.
            while (elapsedTime < shakeTime)
            {
                for (var i = 0; i < 2; i++)
                    time[i] += shakeNoiseSettings._positionFrequency*Time.fixedDeltaTime;

                var noisePos = new Vector2(Perlin.Fbm(time[0], shakeNoiseSettings._positionFractalLevel),
                    Perlin.Fbm(time[1], shakeNoiseSettings._positionFractalLevel));
                noisePos *= shakeNoiseSettings._positionAmplitude;

                myRigid.MovePosition(startingPos + noisePos);
                elapsedTime += Time.fixedDeltaTime;
                yield return wait;
            }

            myRigid.MovePosition(startingPos);

            myRigid.bodyType = RigidbodyType2D.Dynamic;
            myRigid.velocity = new Vector3(Random.Range(minVelocityOnDestroy.x, maxVelocityOnDestroy.x),
                Random.Range(minVelocityOnDestroy.y, maxVelocityOnDestroy.y));
            // Integer Random.Range(0,2) returns 0 or 1, so ×2−1 gives −1 or +1 and the spin
            // direction is random.
            myRigid.angularVelocity = Random.Range(minAngularVelocityOnDestroy, maxAngularVelocityOnDestroy) *
                                      (Random.Range(0, 2)*2 - 1);
            myCollider.enabled = false;

            MasterAudio.FireCustomEvent(destroySound, transform, false);
            if (minDownTime >= maxDownTime)
            {
                yield return WaitAndDisable(maxDownTime);
            }
            else
            {
                yield return WaitAndDisable(rand.Next(minDownTime, maxDownTime));
            }


            TogglePlatform(true);
            respawnAnim.Play();
            myRigid.transform.position = startingPos;
            MasterAudio.FireCustomEvent(respawnSound, transform, false);
        }
    }

    /// <summary>
    /// For one second the flung platform keeps moving. Then the children are hidden and the body is
    /// reset to kinematic, collider on, still and upright. The remaining time is waited after that,
    /// so the down time lasts max(waitTime,1) seconds; for example, 4 becomes 1 + 3.
    /// </summary>
    private IEnumerator WaitAndDisable(float waitTime)
    {
        yield return new WaitForSeconds(1f);
        TogglePlatform(false);
        myCollider.enabled = true;
        myRigid.bodyType = RigidbodyType2D.Kinematic;
        myRigid.velocity = Vector3.zero;
        myRigid.angularVelocity = 0f;
        myRigid.transform.rotation = Quaternion.identity;
        if (waitTime > 1f)
            yield return new WaitForSeconds(waitTime - 1f);
    }

    /// <summary>
    /// Toggles only the direct children, so this object and its running coroutine stay active while
    /// the platform is hidden.
    /// </summary>
    private void TogglePlatform(bool active)
    {
        for (var i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(active);
        }
    }
}
