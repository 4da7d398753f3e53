/*
 * Declares an empty component class with no members of its own.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Magic.Helpers;

public class EditorHandleEvent : MonoBehaviour
{
}
