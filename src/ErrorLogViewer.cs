/*
 * Asset type holding one ErrorData, creatable from the Magic/ErrorLogViewer menu, plus a class of
 * fold flags.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Magic/ErrorLogViewer")]
public class ErrorLogViewer : ScriptableObject
{
    public ErrorData data;
}

public class ErrorLogFold
{
    public bool levelFold;
    public bool fxFold;
    public bool bundleFold;
    public bool soundFold;
    public bool animFold;

    public bool otherFold;
}
