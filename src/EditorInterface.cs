using Magic.Helpers;
using UnityEngine;
using HutongGames.PlayMaker;
using UnityEngine.SceneManagement;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class EditorInterface : MonoBehaviour
{
    public static EditorInterface currentEditorInterface;
    static bool showInformation;
    
    static Magic.Tools.CustomCameraTool cct;
    
    public GUIStyle guiStyleForWindows;
    public GUIStyle guiStyleForText;
    public GUIStyle guiStyleForTextPerfect;
    public GUIStyle guiStyleForTextNormal;
    public GUIStyle guiStyleForTextNormal2;
    public GUIStyle guiStyleForTextWarning;
    public GUIStyle buttonStyle;

    public bool showInterfaceInScene = true;
    public bool showInterfaceInGame = false;
}
