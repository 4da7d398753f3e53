/*
 * Shows the winner and the loser characters on the end-of-fight panel. Init reads the winners and
 * losers from endMenuRef. It spawns the first winner at winnerPosition[0], and the first loser at
 * looserPosition[0], or the last winner there when there are no losers. Each character is offset
 * and scaled for its prefab and drawn on the UI sorting layer, with the winner one order above the
 * loser. The spawned Animators are kept so that PlayCharacterAnim can start the winner and loser
 * states. The panel's own Animator is turned off from the next frame until 1.2 s later.
 */
using Magic.Helpers;
using System.Collections.Generic;
using UnityEngine;

public class PvP_EndFightUI : MonoBehaviour
{
    public Animator animator;

    public List<HardwareControllerAndInfo> winners { get; set; }
    public List<HardwareControllerAndInfo> loosers { get; set; }
    public Pvp_EndMenu endMenuRef { get; set; }

    [Header("Character")]
    public int uiLayer = 5;
    public int layerOrder = 51;
    public Vector3[] characterOffset;
    public float[] characterScaleFactor;
    [Header("Position")]
    public Transform[] winnerPosition;
    public Transform[] looserPosition;

    [Header("Sound")]
    public string[] characterWinSound;
    public string[] characterLooseSound;

    /// <summary>
    /// The arrays are sized to the full lists, but Init fills only index 0.
    /// </summary>
    GameObject[] winnerPrevisualisationObject;
    GameObject[] looserPrevisualisationObject;
    Animator winnerCharacterAnimator;
    Animator looserCharacterAnimator;

    int closeTrigger;
    public string winnerPlayerState = "BeginPvpLoop";
    public string looserPlayerState = "BeginPvpLoop";
    int winnerState;
    int looserState;

    /// <summary>
    /// Hashes the state names once, so PlayCharacterAnim can use the integer ids.
    /// </summary>
    void Awake()
    {
        winnerState = Animator.StringToHash(winnerPlayerState);
        looserState = Animator.StringToHash(looserPlayerState);
    }

    public void Init()
    {
        int position = 0;
        winnerPrevisualisationObject = new GameObject[endMenuRef.winners.Count];
        foreach (HardwareControllerAndInfo hard in endMenuRef.winners)
        {
            winnerPrevisualisationObject[position] = SpawnPrevisualisationObject(hard, position, true);
            position++;
            // Ends the loop after its first pass, so only the first winner is spawned; the loser
            // loop below does the same.
            break;
        }

        position = 0;
        // Example: with two winners and no losers, winners[1] is shown at the loser slot; with a
        // single winner, the same character appears on both sides.
        if(endMenuRef.loosers.Count == 0)
        {
            looserPrevisualisationObject = new GameObject[1];
            looserPrevisualisationObject[position] = SpawnPrevisualisationObject(endMenuRef.winners[endMenuRef.winners.Count - 1], position, false);
        }
        else
        {
            looserPrevisualisationObject = new GameObject[endMenuRef.loosers.Count];

            foreach (HardwareControllerAndInfo hard in endMenuRef.loosers)
            {
                looserPrevisualisationObject[position] = SpawnPrevisualisationObject(hard, position, false);
                position++;
                break;
            }
        }

        // Turns the panel Animator off on the next frame and back on 1.2 s after Init.
        MagicUtility.RunAfterOneFrame(this, () =>
        {
            animator.enabled = false;
        });
        MagicUtility.RunAfter(this, () =>
        {
            animator.enabled = true;
        }, 1.2f);
    }

    public GameObject SpawnPrevisualisationObject(HardwareControllerAndInfo hard, int position, bool winner)
    {
        GameObject characterCloneGameObject = PvP_PlayerPrevisualisation.SpawnPrevisualisationObject(this, hard, winner ? winnerPosition[position] : looserPosition[position], true, true, true);

        int layerId = SortingLayer.NameToID("UI");
        if (characterCloneGameObject)
        {
            characterCloneGameObject.transform.localPosition = Vector3.zero;
            MeshRenderer rendererFace = characterCloneGameObject.GetComponent<MeshRenderer>();

            characterCloneGameObject.transform.localPosition = characterOffset[hard.playerprefabIndex];
            characterCloneGameObject.transform.localScale = characterCloneGameObject.transform.localScale * characterScaleFactor[hard.playerprefabIndex];

            rendererFace.sortingLayerID = layerId;
            // The winner is drawn one sorting order above the loser.
            rendererFace.sortingOrder = winner ? layerOrder + 1 : layerOrder;

            Animator characterAnimator = characterCloneGameObject.GetComponent<Animator>();
            if (winner)
            {
                winnerCharacterAnimator = characterAnimator;
            }
            else
            {
                looserCharacterAnimator = characterAnimator;
            }

        }

        foreach (Canvas tmp in characterCloneGameObject.GetComponentsInChildren<Canvas>())
        {
            tmp.sortingLayerID = layerId;
        }

        return characterCloneGameObject;
    }

    public void DisplayPhase2()
    {
        endMenuRef.EffectiveChangeToPhase2();
    }

    public void DisableMenu()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// A side whose Animator was never set is skipped.
    /// </summary>
    public void PlayCharacterAnim()
    {
        if (winnerCharacterAnimator != null)
        {
            winnerCharacterAnimator.Play(winnerState);
        }
        if (looserCharacterAnimator != null)
        {
            looserCharacterAnimator.Play(looserState);
        }
    }
}
