using UnityEngine;

/// <summary>
/// Destroy all the PlaymakerFixedUpdate scripts attached to the gameobject and to its children
/// </summary>
public class RemoveUselessPlaymakerAdditionnal : MonoBehaviour
{
    /// <summary>
    /// Call DestroyAll
    /// </summary>
    void Start()
    {
        DestroyAll();    
    }

    /// <summary>
    /// Get all PlaymakerFixedUpdate script attached to the gameobject and to its children and Destroy them.
    /// </summary>
    public void DestroyAll()
    {
        // Passing true also finds these components on inactive children.
        foreach(PlayMakerFixedUpdate u in GetComponentsInChildren<PlayMakerFixedUpdate>(true))
        {
            Destroy(u);
        }
    }
}
