/*
 * Fires MasterAudio custom events when the player camera's position enters or leaves a 2D
 * collider, found by polling instead of physics callbacks. Update waits a random interval, tests
 * the camera point against the collider, and sends the enter or exit list on each transition,
 * using cameraWasInCol as memory. With onlyOnce, each list fires at most once per enable, and
 * OnEnable resets that state.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Assertions;

[RequireComponent(typeof(Collider2D))]
public class PlaySoundCameraTrigger : MonoBehaviour
{
    public float checkEvery = 1f;
    public enum EventTarget
    {
        thisTransform, MasterAudio
    }
    public EventTarget eventTarget;
    public string[] toPlayOnEnter;
    public string[] toPlayOnExit;

    [Tooltip("Will check for component if it's null")]
    public Collider2D colliderToCheck;

    public bool onlyOnce;
    private bool cameraWasInCol;
    private bool alreadyPlayed;
    private bool alreadyPlayedExit;

    /// <summary>
    /// Seconds left until the next check. It starts at zero, so the first unpaused Update checks at
    /// once.
    /// </summary>
    float lastCheck = 0f;

    private void OnEnable()
    {
        cameraWasInCol = false;
        alreadyPlayed = false;
        alreadyPlayedExit = false;
    }

    private const string evtLog = "PlayerSoundCameraTrigger component";

    void Awake()
    {
        if (colliderToCheck == null)
        {
            colliderToCheck = GetComponent<Collider2D>();
        }
        // The object is put on the Ignore Raycast layer both at runtime and when edited in the
        // inspector.
        gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
    }

    public void OnValidate()
    {
        gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
    }

    void Update()
    {
        if (PauseManager.IsTimePaused)
            return;

        if (lastCheck > 0f)
        {
            lastCheck -= Time.deltaTime;
            return;
        }
        // The next wait falls between half of checkEvery and all of it: with checkEvery 1 it is
        // 0.5 to 1 second.
        lastCheck = Random.Range(checkEvery * 0.5f, checkEvery);

        if (colliderToCheck)
        {
            // Once both lists have fired under onlyOnce, nothing is left to send, so the overlap
            // test is skipped.
            if (onlyOnce && alreadyPlayed && alreadyPlayedExit)
                return;

            var isInCol = colliderToCheck.OverlapPoint(SingletonNoEdit<PlayerCamera>.singleton.GetCameraCompPosition());
            if (!(onlyOnce && alreadyPlayed))
            {
                if (isInCol && !cameraWasInCol)
                {
                    alreadyPlayed = true;
                    SendEvents(toPlayOnEnter);
                }
            }
            if (!(onlyOnce && alreadyPlayedExit))
            {
                if (!isInCol && cameraWasInCol)
                {
                    alreadyPlayedExit = true;
                    SendEvents(toPlayOnExit);
                }
            }
            // The state is stored even when an event was suppressed, so the next transition is
            // measured against the latest result.
            cameraWasInCol = isInCol;
        }
    }

    public void SendEvents(string[] events)
    {
        // thisTransform fires each event with this gameObject as origin and evtLog as log text.
        // MasterAudio fires them on the MasterAudio object itself.
        switch (eventTarget)
        {
            case EventTarget.thisTransform:
                foreach (var evt in events)
                {
                    MasterAudio.FireCustomEvent(evt, gameObject, evtLog);
                }
                break;
            case EventTarget.MasterAudio:
                foreach (var evt in events)
                {
                    MasterAudio.FireCustomEventOnMasterAudio(evt);
                }
                break;
        }
    }
}
