/*
 * Holds the UI references for one player's end-of-level stats: name, deaths, kills, coins, time
 * and a rank image.
 */
using UnityEngine;
using UnityEngine.UI;


public class EndOfLevelStatUI : MonoBehaviour {
    public Text playerNameRef;
    public Text playerDeathRef;
    public GameObject playerKillHandler;
    public Text playerKillRef;
    public Text playerCoinsRef;
    public Text playerTimeRef;
    public Image playerRankRef;
}
