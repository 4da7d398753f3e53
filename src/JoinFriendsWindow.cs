/*
 * Shows a list of online friends that the player can pick from to join, and handles menu input
 * while the list is open. Enabling the window asks PlatformManager.Current for the online friends,
 * adds one prefab entry per friend under friendContainer, and fades the canvas group in. Update
 * polls every Rewired player each frame. Cancel hides the window and calls
 * levelChooseCmp.CloseJoinRoom. Validate hides the window, closes the join room and calls
 * levelChooseCmp.WaitForJoinCallback. levelChooseCmp must be set before any of this input arrives.
 */
using System.Collections.Generic;
using static GlobalParam;
using Magic.Helpers;
using Rewired.UI;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rewired;

public class JoinFriendsWindow : MonoBehaviour
{
    public GameObject friendInfoPrefab;

    [Header("Reference")]
    public Transform friendContainer;

    private bool menuEnable;

    private List<JoinableFriendUI> friendList = new List<JoinableFriendUI>();

    public PvP_LevelChoose levelChooseCmp { get; set; }

    public void Start()
    {

    }

    public void Update()
    {
        // Input is ignored until the delayed callback in OnEnable sets menuEnable.
        if(!menuEnable) {
            return;
        }

        for(int i=0; i<ReInput.players.AllPlayers.Count; i++)
        {
            Player p = ReInput.players.AllPlayers[i];
            if(p.GetButtonDown("MenuCancel")) {
                gameObject.SetActive(false);
                levelChooseCmp.CloseJoinRoom();
                // Stops at the first player whose button fired, so no other player's press is
                // handled in the same frame.
                break;
            }
            if(p.GetButtonDown("MenuValidate")) {
                TryToJoinFriend(EventSystem.current.currentSelectedGameObject);
                break;
            }
        }
    }

    public void OnEnable()
    {
        AddFriends(PlatformManager.Current.GetOnlineFriends());

        CanvasGroup c = gameObject.GetComponent<CanvasGroup>();
        c.alpha = 0;
        MagicAnimation.CrossFadeAlphaCanvasGroup(this, c, 1, 0.2f, true);
        // The fade takes 0.2 s and input opens at 0.3 s, so presses are only read once the fade
        // has finished.
        MagicUtility.RunAfter(this, () => {
            menuEnable = true;
        }, 0.3f, true);
    }

    public void OnDisable()
    {
        // Disabling destroys every entry and clears the list, so the next enable rebuilds it from
        // the platform without duplicates.
        foreach(JoinableFriendUI friendUI in friendList) {
            Destroy(friendUI.gameObject);
        }
        friendList.Clear();
    }

    public void AddFriend(OnlineFriendData friend)
    {
        GameObject friendUIGO = Instantiate(friendInfoPrefab, friendContainer);
        JoinableFriendUI friendUI = friendUIGO.GetComponent<JoinableFriendUI>();
        friendUI.Name = friend.nickname;
        friendUI.nameText.text = friend.nickname;
        friendUI.userID = friend.userID;
        friendUI.avatarImage.texture = friend.avatar;
        friendList.Add(friendUI);

        // Only the first entry added takes focus. Clearing the selection first and calling the
        // button's OnSelect directly make it show as selected.
        if(friendList.Count == 1) {
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(friendUI.gameObject);
            friendUI.GetComponent<Button>().OnSelect(null);
        }
    }

    /// <summary>
    /// The parameter hides the field of the same name. Entries still go into the field through
    /// AddFriend.
    /// </summary>
    public void AddFriends(OnlineFriendData[] friendList) {
        foreach(OnlineFriendData friend in friendList) {
            AddFriend(friend);
        }
    }

    private void TryToJoinFriend(GameObject selectableButton) {
        // Nothing happens when no UI object is focused.
        if(selectableButton == null) {
            return;
        }
        JoinableFriendUI joinableFriendUI = GetJoinableFriend(selectableButton);

        gameObject.SetActive(false);
        levelChooseCmp.CloseJoinRoom();
        levelChooseCmp.WaitForJoinCallback();
    }

    private JoinableFriendUI GetJoinableFriend(GameObject selectableButton) {
        if(selectableButton == null) {
            return null;
        }
        // A linear search for the entry whose GameObject is the focused object. It returns null
        // when the focus is not a friend entry.
        foreach(JoinableFriendUI friendUI in friendList) {
            if(friendUI.gameObject == selectableButton) {
                return friendUI;
            }
        }
        return null;
    }

}
