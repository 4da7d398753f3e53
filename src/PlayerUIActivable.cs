/*
 * Shows or hides the player UI on Activate according to actionType; deactivating falls back to the
 * base Activable behaviour.
 */
using UnityEngine;

[AddComponentMenu("Activable/PlayerUIActivable")]
public class PlayerUIActivable : Activable {
    public enum PlayerUIActivableType { ShowUI, HideUI }

    public PlayerUIActivableType actionType;

    public override void Activate()
    {
        switch (actionType)
        {
            case PlayerUIActivableType.HideUI:
                // A null argument is passed to both HideUI and ShowUI.
                PlayerUI.GetPlayerUI().HideUI(null);
                break;
            case PlayerUIActivableType.ShowUI:
                PlayerUI.GetPlayerUI().ShowUI(null);
                break;
        }
    }
}
