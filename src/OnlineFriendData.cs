using UnityEngine;

/// <summary>
/// A platform friend as PlatformLoaderBase.GetOnlineFriends lists it.
/// </summary>
public class OnlineFriendData
{
    public string userID;
    public string nickname;
    public Texture2D avatar;
}
