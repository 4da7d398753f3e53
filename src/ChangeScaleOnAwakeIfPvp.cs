/*
 * In a game map whose mode implies PvP, Awake applies newScale and divides the child AnimateScale
 * amplitude by newScale.x, so a scale of 2 halves an amplitude of 1 to 0.5.
 */
using UnityEngine;
using Magic.Visual;

public class ChangeScaleOnAwakeIfPvp : MonoBehaviour
{
    public Vector3 newScale = Vector3.one;

    public void Awake()
    {
        if (CustomSceneManager.currentMapType == CustomSceneManager.MapType.GameMap && SingletonMagic<GlobalGameplayManager>.singleton.CurrentGameModeImplyPvp())
        {
            transform.localScale = newScale;

            AnimateScale anim = GetComponentInChildren<AnimateScale>();
            if (anim)
            {
                anim.Amplitude /= newScale.x;
            }
        }
    }
}
