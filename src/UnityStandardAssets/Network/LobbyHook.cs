/*
 * Abstract base whose one virtual callback, given a NetworkManager and lobby and game player
 * objects, does nothing unless a subclass overrides it.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace UnityStandardAssets.Network
{
    public abstract class LobbyHook : MonoBehaviour
    {
        public virtual void OnLobbyServerSceneLoadedForPlayer(NetworkManager manager, GameObject lobbyPlayer, GameObject gamePlayer)
        {
        }
    }
}
