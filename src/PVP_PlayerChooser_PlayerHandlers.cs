/*
 * Holds, per player slot, the transforms for the character visual and icon plus that slot's
 * chooser index and subtype data.
 */
using UnityEngine;

public class PVP_PlayerChooser_PlayerHandlers : MonoBehaviour {

    #region Public Variables

    public PlayerHandler[] allPlayers;

    #endregion

    [System.Serializable]
    public class PlayerHandler
    {
        public Transform VisualPosition;
        public Transform iconPosition;
        public PvP_PlayerChooser.PlayerIndexAndSubType indexes;
    }
}
