/*
 * Sets the source's volume from the saved music value, mapping -30 to 0 onto a volume of 0 to 1,
 * so -15 gives 0.5.
 */
using UnityEngine;

public class SetVolumeFromOptions : MonoBehaviour
{
    public AudioSource source;

    public void OnEnable()
    {
        if (source)
        {
            float score = SaveManager.GetSavedData().optionsGameValues.musicVolume;

            source.volume = (score < -30) ? 0 : 1 - (score / -30);
        }
    }
}
