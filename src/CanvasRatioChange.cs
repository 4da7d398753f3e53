/*
 * Keeps a CanvasScaler's reference resolution matched to the target camera's aspect ratio,
 * re-checking in an endless loop at an interval picked once per instance. The scaler falls back to
 * one on this object, and the camera to Camera.main.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CanvasRatioChange : MonoBehaviour
{
    public CanvasScaler scaler;

    public Camera targetCam;

    private WaitForSeconds wait;

    private void Start()
    {
        if (!scaler)
        {
            scaler = GetComponent<CanvasScaler>();
        }
        if (targetCam == null)
        {
            targetCam = Camera.main;
        }
        // Random interval between 3 and 5 seconds, fixed for this instance and reused by every
        // wait.
        wait = new WaitForSeconds(Random.Range(3f, 5f));
        StartCoroutine(UpdateRes());
    }

    private IEnumerator UpdateRes()
    {
        while (true)
        {
            if (targetCam && scaler)
            {
                Vector2 resRequested;
                // Bands are checked from the top down: e.g. 1.78 gives 1280×720, 1.65 gives
                // 1280×768, exactly 1.6f gives 1280×800, 1.55 gives 960×640 and 1.33 gives
                // 1024×768.
                if (targetCam.aspect >= 1.7)
                {
                    resRequested = new Vector2(1280f, 720f);
                }
                else if (targetCam.aspect > 1.6f)
                {
                    resRequested = new Vector2(1280f, 768f);
                }
                else if (targetCam.aspect == 1.6f)
                {
                    resRequested = new Vector2(1280f, 800f);
                }
                else if (targetCam.aspect >= 1.5)
                {
                    resRequested = new Vector2(960f, 640f);
                }
                else
                {
                    resRequested = new Vector2(1024, 768f);
                }
                scaler.referenceResolution = resRequested;
            }

            yield return wait;
        }
    }
}
