/*
 * Drives the intensity of the ArtSettingSphere on the same object from an animation curve,
 * advancing the curve's time by speed times frame time on every frame.
 */
using UnityEngine;
using Magic.Visual;

[RequireComponent(typeof(ArtSettingSphere))]
public class AnimateArtSettingIntensity : MonoBehaviour
{

    public AnimationCurve intensity;
    public float speed;

    ArtSettingSphere artSphere;
    float time;

    void Start()
    {
        artSphere = GetComponent<ArtSettingSphere>();
    }

    void Update()
    {
        time += speed * Time.deltaTime;
        artSphere.intensity = intensity.Evaluate(time);
    }

}
