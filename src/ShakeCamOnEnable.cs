/*
 * On each enable, starts a camera shake with the chosen preset after an optional delay. The
 * coroutine runs on the global gameplay manager singleton, so disabling this object does not
 * cancel a pending shake.
 */
using UnityEngine;
using System.Collections;

public class ShakeCamOnEnable : MonoBehaviour
{
    public float delay;

    public ShakeCam.ShakeCamPreset preset = ShakeCam.ShakeCamPreset.normal;

    void OnEnable()
    {
        SingletonMagic<GlobalGameplayManager>.singleton.StartCoroutine(spawn());
    }

    IEnumerator spawn()
    {

        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        ShakeCam.ShakeCamInstance.StartCamShake(preset);
    }


}
