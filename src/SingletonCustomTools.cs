/*
 * Declares a component with a boolean tagged by InspectorButtonAttribute with a method name, width
 * and label, plus a public static instance field, static prefab fields, a prefab path constant and
 * a flag. It has no methods.
 */
using Magic.Helpers;
using UnityEngine;



public class SingletonCustomTools : MonoBehaviour
{
    [InspectorButtonAttribute("SVNUpdateSetupAllForBuildThenBuild", 200f, "start Update And Build")]
    public bool startUpdateAndBuild;

    public static SingletonCustomTools instance = null;

    #region OLD_SNIPPETS

    static GameObject customToolEditorPrefab;
    static GameObject customToolGamePrefab;

    private const string CUSTOMTOOLS_PATH = "Assets/CustomTools/Prefabs/CustomTools.prefab";

    static bool skeletonMapingInProgress = false;

    #endregion
}
