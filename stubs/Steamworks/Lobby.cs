// Stand-in for Facepunch.Steamworks 0.x's lobbies (Steam isn't here: no lobby is ever made or joined).
using System;

namespace Facepunch.Steamworks
{
    /// <summary>The Steam party lobby. Without Steam the user is never in one and its callbacks never fire.</summary>
    public partial class Lobby
    {
        public enum Type
        {
            Private,
            FriendsOnly,
            Public,
            Invisible
        }

        private bool joinable = true;

        internal Lobby(Client client)
        {
        }

        /// <summary>Set by the caller before Create; never called without Steam.</summary>
        public Action<bool> OnLobbyCreated;
        public Action<bool> OnLobbyJoined;
        public Action<ulong> OnLobbyJoinRequested;
        public Action<ulong, string> OnChatStringRecieved;

        public bool IsValid
        {
            get { return false; }
        }

        public bool IsOwner
        {
            get { return false; }
        }

        public ulong Owner
        {
            get { return 0; }
        }

        public bool Joinable
        {
            get { return joinable; }
            set { joinable = value; }
        }

        /// <summary>Can't reach Steam: no lobby is made, false, and OnLobbyCreated is never called.</summary>
        public bool Create(Type lobbyType, int maxMembers)
        {
            return false;
        }

        public void Join(ulong lobbyID)
        {
        }

        public void Leave()
        {
        }

        public ulong[] GetMemberIDs()
        {
            return new ulong[0];
        }

        /// <summary>Steam's answer for a key that isn't set: the empty string.</summary>
        public string GetMemberData(ulong steamID, string key)
        {
            return string.Empty;
        }

        public void SetMemberData(string key, string value)
        {
        }

        public bool SendChatMessage(string message)
        {
            return false;
        }

        public void OpenFriendInviteOverlay()
        {
        }
    }
}
