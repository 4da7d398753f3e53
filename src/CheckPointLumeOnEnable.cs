/*
 * On each enable, adds value as a checkpoint bonus, truncated to an int so 2.5 becomes 2, and
 * shows the checkpoint info on the player UI.
 */
using UnityEngine;
using Magic;

public class CheckPointLumeOnEnable : MonoBehaviour
{
    #region Fields
    [Header("Values")]
    public float value = 2.5f;

    #endregion Fields


    #region Methods
    private void OnEnable()
    {
        SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.AddCheckpointBonus((int)value);
        PlayerUI.GetPlayerUI().SetCheckpointInfoVisibility(true, false);
    }
    #endregion Methods
}
