using UnityEngine;
using Magic.Helpers;


/// <summary>
/// Runs in edit mode too, so the size is kept while the scene is edited as well as in play.
/// </summary>
[ExecuteInEditMode]
public class AutoScaleSprite : MonoBehaviour 
{
    public bool fromUICam = false;
    public bool localOnly = false;
    public float size = 0.05f;

    public void ResizeNow()
    {
        // Only the z offset counts, taken from the UI camera or the gameplay camera, so scale
        // grows linearly with depth.
        float distance = fromUICam ?
            (PlayerUI.GetPlayerUI().uiCamera.transform.position - transform.position).z:
            (PlayerCamera.singleton.GetCameraCompPosition() - transform.position).z;
        distance = Mathf.Abs(distance);

        ///make the scale of the sprite relative to the target and the field of view return to its original size when the field of view return to normal
        if (localOnly)
        {
            // Scale is distance times size times the field-of-view ratio, so a zoom leaves the
            // on-screen size unchanged; at distance 10, size 0.05 and equal fields of view the
            // scale is 0.5.
            transform.localScale = new Vector3(distance, distance, distance) * size * (PlayerCamera.singleton.GetCameraCompEffectiveFieldOfView() / PlayerCamera.singleton.NormalDesiredFieldOfView);
        }
        else
        {
            transform.ChangeGlobalScaleTo(new Vector3(distance, distance, distance) * size * (PlayerCamera.singleton.GetCameraCompEffectiveFieldOfView() / PlayerCamera.singleton.NormalDesiredFieldOfView));
        }
    }

    void Update()
    {
        ResizeNow();
    }
}
