using System;
using UnityEngine;
using Xunit;

namespace Services
{
    // Job 3: PlatformManager.Init picks LoaderPc; with no Steam client the platform is never OK, the
    // user's name falls back to the system's, and the party and invite calls answer as with no Steam.
    public class PlatformTests
    {
        [Fact]
        public void TheSteamLoaderStartsButNeverOpensTheGateWithoutSteam()
        {
            ServicesWorld.Reset();
            ServicesWorld.SetStatic(typeof(PlatformManager), "initDone", false);

            PlatformManager.Init();
            EngineHost.Step(5);

            LoaderPc loader = GameObject.Find("PlatformManager").GetComponent<LoaderPc>();
            Assert.NotNull(loader);
            Assert.Same(loader, PlatformManager.Current);
            Assert.False(PlatformManager.Current.IsStartOK());
            Assert.True(PlatformManager.Current.LaunchEventReceived());
            Assert.True(PlatformManager.Current.CanSave());
            Assert.Equal(Environment.UserName, PlatformManager.Current.PlayerNickname);
            Assert.Equal(0UL, PlatformManager.Current.PlayerId);
            Assert.StartsWith("Player", PlatformManager.Current.UserID);
            Assert.False(loader.achievementsInitOk);

            // Party: nobody is in it and inviting makes none.
            PlatformManager.Current.InviteFriendToParty();
            EngineHost.Step();
            Assert.False(PlatformManager.Current.IsInParty());
            Assert.False(PlatformManager.Current.IsInvitedToParty());
            Assert.Equal(0, PlatformManager.Current.GetPartyPlayerCount());
            Assert.Empty(PlatformManager.Current.GetPlayerIdsInParty());
            // A lobby given by "+connect_lobby" (or a Steam invite) is kept until joined; the join
            // reaches no Steam lobby.
            PlatformManager.Current.SetLobbyToJoinId(109775240000000001UL);
            EngineHost.Step(3);
            Assert.True(PlatformManager.Current.IsInvitedToParty());
            PlatformManager.Current.JoinParty();
            Assert.False(PlatformManager.Current.IsInvitedToParty());
            Assert.False(PlatformManager.Current.IsInParty());
            PlatformManager.Current.LeaveAll();
            Assert.False(PlatformManager.Current.IsStartOK());
        }
    }
}
