/*
 * Plain holder of a friend entry's name, user ID, name text and avatar image.
 */
using UnityEngine;
using UnityEngine.UI;

public class JoinableFriendUI : MonoBehaviour {
    public string Name { get; set; }
    [HideInInspector]
    public string userID;

    public Text nameText;
    public RawImage avatarImage;
}
