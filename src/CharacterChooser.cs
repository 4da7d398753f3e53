/*
 * Runs the character selection screen. Each frame, controllers join with any button, move a
 * per-player selector across characterCount slots, lock in or cancel a choice, and toggle a camera
 * zoom while fewer than two controllers are active. Per-player state lives in arrays indexed by
 * Rewired player id and in PlayerNetSpawner.hardwareController. Once every activated controller
 * has chosen, Update sets inTransition, which blocks all further input. EndOfChoose then runs 1.5
 * seconds later, loading the destination scene's most advanced checkpoint and restoring the normal
 * spawning that Awake turned off.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using Magic.Helpers;
using Rewired;
using UnityEngine;

public class CharacterChooser : MonoBehaviour {
    public Destination destination;
    [Header("Gameplay")]
    public int characterCount = 2;

    public GameObject[] selectorPrefabs;
    public Transform[] selectorTargets;
    public Animator[] charactersAnimator;

    public Activable[] zoomLockTarget;
    public Activable noZoomLockTarget;

    public Transform initialCamPosition;

    [Header("UI")]
    public GameObject zoomUI;
    public GameObject validateUI, cancelUI, chooseUI;

    [Header("Sounds")]
    public string zoomSoundEvent = "CharacterChooserZoom";
    public string unZoomSoundEvent = "CharacterChooserUnZoom";
    public string validationSoundEvent = "CharacterChooserValidation";
    public string cancelSoundEvent = "CharacterChooserCancel";
    public string startGameSoundEvent = "CharacterChooserStartGame";
    public string changeCharacterSoundEvent = "CharacterChooserChangeCharacter";

    private const float COOLDOWN_CHOOSE_CHARACTER = 0.25f;
    /// <summary>
    /// One timer shared by all players. Any player's move resets it, so no one can move again until
    /// it climbs back to 0.25 seconds.
    /// </summary>
    private float changedCharacterSince = 0;

    private int[] selectedCharacterPerPlayer;
    private bool[] playerCharacterChosen;
    private Animator[] instantiatedSelectorAnimators;

    /// <summary>
    /// Nothing in this class clears it, so once set, Update stays idle from then on.
    /// </summary>
    private bool inTransition = false;
    private bool zoomed = false;

    private void Awake() {
        PlayerNetSpawner.normalSpawningBehaviorRunning = false;

        GameObject camera = GameObject.FindGameObjectWithTag("CameraHandler");
        camera.transform.position = initialCamPosition.position;
    }

    private void OnEnable() {
        EventManager.AddListener(CustomMessage.ControllerDisconnected, OnControllerDisconnected);
    }

    private void OnDisable() {
        EventManager.RemoveListener(CustomMessage.ControllerDisconnected, OnControllerDisconnected);
    }

    /// <summary>
    /// The event payload is the player's index. The selector's whole root object is destroyed and
    /// the slot set to null, so Update can spawn a new selector when that controller is activated
    /// again.
    /// </summary>
    private void OnControllerDisconnected(object obj) {
        int playerIndex = (int) obj;
        Destroy(instantiatedSelectorAnimators[playerIndex].transform.root.gameObject);
        instantiatedSelectorAnimators[playerIndex] = null;
    }

    private void Start() {
        changedCharacterSince = 0;

        // Fixed at four slots and indexed by player id, and Update only reads ids listed in
        // PlayerNetSpawner.possibleId.
        selectedCharacterPerPlayer = new int[4];
        playerCharacterChosen = new bool[4];

        instantiatedSelectorAnimators = new Animator[4];

        for(int i = 0; i < charactersAnimator.Length; i++) {
            charactersAnimator[i].CrossFade("CharacterWaitingToBeChosen", 0);
        }
    }

    void Update () {
        if(ReInput.players == null || ReInput.players.AllPlayers == null || inTransition) {
            return;
        }

        for (int i = 0; i < ReInput.players.AllPlayers.Count; i++ ) {
            Player player = ReInput.players.AllPlayers[i];

            if(!PlayerNetSpawner.possibleId.Contains(player.id)) { continue; }
            
            // Handles a controller that is already activated but has no selector by spawning one
            // on its current slot.
            if(PlayerNetSpawner.hardwareController[player.id].activated && instantiatedSelectorAnimators[player.id] == null) {
                instantiatedSelectorAnimators[player.id] = Instantiate(selectorPrefabs[player.id], selectorTargets[selectedCharacterPerPlayer[player.id]].position, Quaternion.identity).GetComponent<Animator>();
                PlayerNetSpawner.hardwareController[player.id].SetActive(true);
            
            } else if(PlayerNetSpawner.hardwareController[player.id].activated == false) {
                // A player who has not joined yet does so with any button and starts on their
                // current slot.
                if(player.GetAnyButton()) {
                    instantiatedSelectorAnimators[player.id] = Instantiate(selectorPrefabs[player.id], selectorTargets[selectedCharacterPerPlayer[player.id]].position, Quaternion.identity).GetComponent<Animator>();
                    PlayerNetSpawner.hardwareController[player.id].SetActive(true);
                }
            } else if (!playerCharacterChosen[player.id] ) {
                // update character selection
                if(changedCharacterSince >= COOLDOWN_CHOOSE_CHARACTER) {
                    float value = player.GetAxis("Move Horizontal");
                    // Only a nearly full tilt counts, so light stick drift does not change the
                    // selection.
                    if(Mathf.Abs(value) > 0.95f) {
                        // The old selector fades out and a new one is spawned at the new slot, and
                        // the array then holds only the new animator.
                        instantiatedSelectorAnimators[player.id].Play("FadeOut");

                        if(value > 0) {
                            selectedCharacterPerPlayer[player.id] = (selectedCharacterPerPlayer[player.id] + 1) % characterCount;
                        } else {
                            // Adding characterCount keeps the value non-negative before the
                            // modulo, since C# % keeps the sign. With 2 characters, moving left
                            // from 0 gives (0 + 2 - 1) % 2 = 1, and moving right from 1 gives 0.
                            selectedCharacterPerPlayer[player.id] = (selectedCharacterPerPlayer[player.id] + characterCount - 1) % characterCount;
                        }
                        instantiatedSelectorAnimators[player.id] = Instantiate(selectorPrefabs[player.id], selectorTargets[selectedCharacterPerPlayer[player.id]].position, Quaternion.identity).GetComponent<Animator>();

                        changedCharacterSince = 0;

                        MasterAudio.FireCustomEventOnMasterAudio(changeCharacterSoundEvent);

                        // update zoom chosen character
                        if(zoomed) {
                            foreach(Activable act in zoomLockTarget) {
                                act.Stop();
                            }
                            noZoomLockTarget.Stop();
                            
                            zoomLockTarget[selectedCharacterPerPlayer[player.id]].Activate();
                        }
                    }
                } else {
                    // Clamped so the timer never exceeds the cooldown.
                    changedCharacterSince = Mathf.Min(changedCharacterSince + Time.deltaTime, COOLDOWN_CHOOSE_CHARACTER);
                }

                // choose character
                bool valid = player.GetButtonDown("Jump") || player.GetButtonDown("Attack");
                if(valid) { 
                    instantiatedSelectorAnimators[player.id].Play("Selected");
                    charactersAnimator[selectedCharacterPerPlayer[player.id]].CrossFade("CharacterChosen", 0.1f);

                    PlayerChooseCharacter(player.id, selectedCharacterPerPlayer[player.id]);
                    playerCharacterChosen[player.id] = true;

                    MasterAudio.FireCustomEventOnMasterAudio(validationSoundEvent);
                }
            } else {
                // A locked player can only cancel, which returns the selector to Idle and lets
                // them move again.
                bool cancel = player.GetButtonDown("MenuCancel");
                if(cancel) {
                    instantiatedSelectorAnimators[player.id].Play("Idle");
                    charactersAnimator[selectedCharacterPerPlayer[player.id]].CrossFade("CharacterCancelChoose", 0.1f);

                    playerCharacterChosen[player.id] = false;

                    MasterAudio.FireCustomEventOnMasterAudio(cancelSoundEvent);
                }
            }
        }

        // ui
        if(PlayerNetSpawner.hardwareController.Where(contr => contr.activated).Count() < 2) {
            if(!zoomUI.activeSelf) {
                zoomUI.SetActive(true);
            }
            if(cancelUI.activeSelf) {
                cancelUI.SetActive(false);
            }

            if(ReInput.players.AllPlayers.AnyCustom(player => PlayerNetSpawner.possibleId.Contains(player.id) && player.GetButtonDown("Zoom"))) {
                // will dezoom
                if(zoomed) {
                    foreach(Activable act in zoomLockTarget) {
                        act.Stop();
                    }

                    MasterAudio.FireCustomEventOnMasterAudio(unZoomSoundEvent);
                    noZoomLockTarget.Activate();
                }
                // will zoom
                else {
                    foreach(Activable act in zoomLockTarget) {
                        act.Stop();
                    }
                    noZoomLockTarget.Stop();

                    MasterAudio.FireCustomEventOnMasterAudio(zoomSoundEvent);
                    zoomLockTarget[selectedCharacterPerPlayer[0]].Activate();
                }

                zoomed = !zoomed;
            }
        } else {
            // With two or more players, the zoom is forced off, unzooming once if it was on.
            if(zoomUI.activeSelf) {
                zoomUI.SetActive(false);
            }

            if(!cancelUI.activeSelf) {
                cancelUI.SetActive(true);
            }  

            if(zoomed) {
                zoomed = false;

                foreach(Activable act in zoomLockTarget) {
                    act.Stop();
                }

                MasterAudio.FireCustomEventOnMasterAudio(unZoomSoundEvent);
                noZoomLockTarget.Activate();
            }
        }

        // verif de si on change d'ecran
        bool allChosen = PlayerNetSpawner.hardwareController.Any(contr => contr.activated);
        // This stays false while no controller is active at all.
        for(int i = 0; i < PlayerNetSpawner.hardwareController.Length; i++) {
            // Any activated controller without a locked choice blocks the transition.
            if(PlayerNetSpawner.hardwareController[i].activated && !playerCharacterChosen[i]) {
                allChosen = false;
                break;
            }
        }

        // inTransition makes Update return early from the next frame on, so EndOfChoose is
        // scheduled only once.
        if(allChosen) {
            this.inTransition = true;
            Invoke("EndOfChoose", 1.5f);
        }
    }

    /// <summary>
    /// Stores the chosen slot as the controller's playerprefabIndex in the shared PlayerNetSpawner
    /// state.
    /// </summary>
    public void PlayerChooseCharacter(int playerIndex, int characterPrefabIndex) {
        PlayerNetSpawner.hardwareController[playerIndex].SetActive(true);
        PlayerNetSpawner.hardwareController[playerIndex].playerprefabIndex = characterPrefabIndex;
    }

    /// <summary>
    /// Invoked by name from Update, so renaming it breaks the transition. Besides loading the
    /// checkpoint, it hides all selection UI.
    /// </summary>
    public void EndOfChoose() {
        MasterAudio.FireCustomEventOnMasterAudio(startGameSoundEvent);

        PlayerNetSpawner.LoadCheckPoint(SaveManager.MostAdvancedCheckPointInScene(destination.scene));
        PlayerNetSpawner.normalSpawningBehaviorRunning = true;

        zoomUI.SetActive(false);
        validateUI.SetActive(false);
        cancelUI.SetActive(false);
        chooseUI.SetActive(false);
    }
}
