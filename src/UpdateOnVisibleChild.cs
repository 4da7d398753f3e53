/*
 * Sits on a renderer's object and raises or lowers the linked UpdateOnVisible's counter when that
 * renderer becomes visible or invisible to any camera.
 */
using UnityEngine;

public class UpdateOnVisibleChild : MonoBehaviour {

    public Magic.Visual.UpdateOnVisible upvis;

    private void OnBecameVisible()
    {
        if (upvis)
        {
            ++upvis.visibleRendererCounter;
        }
    }

    private void OnBecameInvisible()
    {
        if (upvis)
        {
            --upvis.visibleRendererCounter;
        }
    }

}
