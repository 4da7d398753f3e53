using HutongGames.PlayMaker;
using UnityEngine;


/// <summary>
/// Holds one PlayMaker FSM per player and reads each player's fruit count from its "FruitBasket"
/// array variable.
/// </summary>
public class FruitBasketManager : MonoBehaviour
{
    public PlayMakerFSM[] allPlayersFsm;

    public static FruitBasketManager CurrentFruitBasketManager;
    /// <summary>
    /// Only one instance is reachable at a time; the last one enabled wins, and disabling any
    /// instance clears the static reference.
    /// </summary>
    private void OnEnable()
    {
        CurrentFruitBasketManager = this;
    }

    private void OnDisable()
    {
        CurrentFruitBasketManager = null;
    }

    /// <summary>
    /// Returns 0 when no FSM has a "Player" variable holding this object, or when that FSM has no
    /// usable "FruitBasket" array.
    /// </summary>
    public int GetFruitCount(GameObject player)
    {

        // if we want to have the fruit count, we should found wich fsm is for wich player
        int foundFsmAboutPlayer = -1;

        for (int u = 0; u < allPlayersFsm.Length; u++)
        {
            FsmGameObject f = allPlayersFsm[u].FsmVariables.GetFsmGameObject("Player");

            // The first match is used, so if two FSMs point at the same player the later one is
            // ignored.
            if(f != null && f.Value != null && f.Value == player)
            {
                foundFsmAboutPlayer = u;
                break;
            }
        }

        // depending on wich fsm is for wich player, we get his fruit count
        if (foundFsmAboutPlayer != -1)
        {
            FsmArray fsmFruitBasket = allPlayersFsm[foundFsmAboutPlayer].FsmVariables.GetFsmArray("FruitBasket");
            if (fsmFruitBasket != null && !fsmFruitBasket.IsNone)
            {
                return fsmFruitBasket.Length;
            }
        }

        return 0;
    }
}
