using UnityEngine;

/// <summary>
/// Class which will be attached on each prefab fx to describe its type.
/// </summary>
[HelpURL(
    "http://wiki.example/w/page/114830641/FX%20Workflow")]
public class GroundFXInfo : MonoBehaviour
{
    /// <summary>
    /// Compared as plain text, so it must match the spelling used where it is read.
    /// </summary>
    public string type;
}
