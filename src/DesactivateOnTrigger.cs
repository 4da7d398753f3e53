/*
 * Turns off this object's own Collider2D the first time a trigger contact comes from a layer set
 * in layerMask; later contacts are ignored.
 */
using UnityEngine;

public class DesactivateOnTrigger : MonoBehaviour
{
    public LayerMask layerMask;
    private bool wasActivated;

    private void OnTriggerEnter2D(Collider2D col)
    {
        if (!this.wasActivated
            && (layerMask.value & 1 << col.gameObject.layer) == 1 << col.gameObject.layer)
        {
            this.wasActivated = true;
            this.GetComponent<Collider2D>().enabled = false;
        }
    }
}
