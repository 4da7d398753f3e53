/*
 * Shows the player info UI when a collider whose layer is in mask enters.
 */
using UnityEngine;

public class ShowPlayerUIOnTrigger : MonoBehaviour
{
    public LayerMask mask;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (((1 << collision.gameObject.layer) & mask.value) == 0)
        {
            return;
        }

        PlayerUI.GetPlayerUI().SetPlayerInfoVisibility(true, false);
    }
}
