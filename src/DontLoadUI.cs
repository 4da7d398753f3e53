/*
 * Exposes the most recently awakened instance through the static field me, with dontLoad
 * defaulting to true.
 */
using UnityEngine;

public class DontLoadUI : MonoBehaviour
{
    public static DontLoadUI me;
    public bool dontLoad = true;

    void Awake()
    {
        me = this;
    }
}
