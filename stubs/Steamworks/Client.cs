// Stand-in for Facepunch.Steamworks 0.x (Steam's client library; Steam, a sign-in and licence service, isn't here).
//
// Answers as with no Steam client running: a Client is created but is never valid (IsValid is
// always false), so the title screen's gate (PlatformManager.Current.IsStartOK()) stays closed.
// Nothing is found (no friends, no lobby, no achievements, no avatars), nothing is sent, and the
// Steam callbacks (lobby, invites, achievement updates) never fire.
using System;

namespace Facepunch.Steamworks
{
    /// <summary>Library set-up for the engine.</summary>
    public static partial class Config
    {
        public static void ForUnity(string platform)
        {
        }
    }

    /// <summary>The Steam client connection. Without Steam it never becomes valid.</summary>
    public partial class Client : IDisposable
    {
        private static Client instance;

        static Client()
        {
            UnityEngine.EngineHost.ResetHooks += delegate { instance = null; };
        }

        public Client(uint appId)
        {
            instance = this;
            Friends = new Friends(this);
            Lobby = new Lobby(this);
            Achievements = new Achievements(this);
            Overlay = new Overlay(this);
        }

        /// <summary>The last client created, until it is disposed.</summary>
        public static Client Instance
        {
            get { return instance; }
        }

        /// <summary>Always false: there is no Steam client to sign in with.</summary>
        public bool IsValid
        {
            get { return false; }
        }

        /// <summary>0: nobody is signed in.</summary>
        public ulong SteamId
        {
            get { return 0; }
        }

        public string Username
        {
            get { return string.Empty; }
        }

        public Friends Friends { get; private set; }
        public Lobby Lobby { get; private set; }
        public Achievements Achievements { get; private set; }
        public Overlay Overlay { get; private set; }

        /// <summary>Raised for every Steam callback; none ever comes.</summary>
        public event Action<object> OnAnyCallback;

        /// <summary>Pumps Steam's callbacks; there are none.</summary>
        public void Update()
        {
        }

        public void Dispose()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }

    /// <summary>The Steam overlay; it can't open without Steam.</summary>
    public partial class Overlay
    {
        internal Overlay(Client client)
        {
        }

        public void OpenProfile(ulong steamid)
        {
        }
    }
}
