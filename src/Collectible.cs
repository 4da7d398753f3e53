/*
 * Holds inspector settings for a pickup that needs a CircleCollider2D, and on a trigger entry
 * returns at once once alreadyPicked is set.
 */
using UnityEngine;
using Magic;
using Magic.Helpers;
using Rewired;

[RequireComponent(typeof(CircleCollider2D))]
public class Collectible : MonoBehaviour
{
    [Header("General")]
    [CollectibleName]
    public string collectibleName;
    public PlayMakerFSM toEnableOnStartIfAlreadyUnlocked;

    [Header("Pick up")]
    public LayerMask layerMask;
    public PlayMakerFSM toEnableOnGetCollected;

    /// <summary>
    /// Both flags start false.
    /// </summary>
    private bool alreadyUnlocked = false, alreadyPicked = false;

    void Start()
    {
    }

    public void OnTriggerEnter2D(Collider2D col)
    {
        if (alreadyPicked)
            return;
    }
}
