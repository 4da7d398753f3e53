using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Menus
{
    // Job 25: online play through LoaderPc and CustomNetworkManager, on the offline Photon stand-in;
    // the Steam client is never valid, so lobby and invite calls answer as with no Steam.
    public class OnlineTests
    {
        static CustomNetworkManager BootWithNetworkManager(bool withHero = false)
        {
            LoadingWorld.Reset();
            if (withHero) LoadingWorld.Heroes = new[] { Players.PlayerBuilder.PlayerPrefab(0) };
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            GameObject prefab = EngineHost.CreatePrefab("NetworkManager");
            prefab.AddComponent<DontDestroyOnLoad>();
            prefab.AddComponent<CustomNetworkManager>();
            LoadingWorld.Build(LoadingWorld.Menu);
            LoadingWorld.Loader.netManagersToInstantiate = new[] { prefab };
            EngineHost.StepSeconds(6f);
            return Object.FindObjectOfType<CustomNetworkManager>();
        }

        static List<ConnectResult> Connect()
        {
            var results = new List<ConnectResult>();
            PlatformManager.Current.ClearOnAuthFinishedEvent();
            PlatformManager.Current.eventAuthFinished += (result, error) => results.Add(result);
            PlatformManager.Current.ConnectOnline();
            EngineHost.Step(3);
            return results;
        }

        [Fact]
        public void WithoutANetworkTheConnectionFailsAndCanBeTriedAgain()
        {
            CustomNetworkManager network = BootWithNetworkManager();
            Assert.NotNull(network);
            PlayerNetSpawner.isOnline = false;

            Assert.Equal(new[] { ConnectResult.FAILURE_TRY_AGAIN }, Connect());
            Assert.False(PlayerNetSpawner.isOnline);
            Assert.False(PhotonNetwork.inRoom);
        }

        [Fact]
        public void TheLostConnectionMessageFadesInAndOkFadesItOut()
        {
            BootWithNetworkManager();
            // The hidden window's text is clear, as the last fade-out leaves it.
            OnlineWindowUI window = Object.FindObjectOfType<OnlineWindowUI>();
            window.text.color = new Color(1f, 1f, 1f, 0f);

            // Without a network the connection fails and the message shows, fading in over half a second.
            Connect();
            Assert.True(OnlineWindowUI.IsWindowActive());
            EngineHost.StepSeconds(0.25f);
            Assert.InRange(window.text.color.a, 0.1f, 0.9f);
            EngineHost.StepSeconds(0.5f);
            Assert.Equal(1f, window.text.color.a);

            // OK fades it out; the window closes when the fade ends.
            window.okButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            EngineHost.Step();
            Assert.True(OnlineWindowUI.IsWindowActive());
            EngineHost.StepSeconds(0.6f);
            Assert.False(OnlineWindowUI.IsWindowActive());
            Assert.Equal(0f, window.background.color.a);
        }

        [Fact]
        public void InARoomTheOnlineHeroSpawnsFromResourcesWithItsView()
        {
            BootWithNetworkManager(true);
            // The hero prefab, with its view, in Resources; its transformation manager prefab has a view too.
            GameObject hero = LoadingWorld.Heroes[0];
            hero.AddComponent<PhotonView>();
            GameObject manager = hero.GetComponent<OnSpawnPlayer>().transformationGameObject;
            manager.AddComponent<PhotonView>();
            PhotonNetwork.PhotonServerSettings.HostType = ServerSettings.HostingOption.OfflineMode;
            try
            {
                Connect();
                Object.FindObjectOfType<CustomNetworkManager>().StartPrivateMatch();
                EngineHost.Step(2);
                // What the end of a map load does online.
                CustomNetworkManager.AddPlayersToNetworkInstatiablesList();
                Assert.Contains(manager, CustomNetworkManager.allRuntimeInstantiablesPrefabs.Values);

                GameObject spawned = PlayerNetSpawner.SpawnPlayerNetworkPhoton(hero.name, 0);
                Assert.NotNull(spawned);
                PlayerControllerCustom pc = spawned.GetComponent<PlayerControllerCustom>();
                PhotonView view = pc.MyPhotonView;
                Assert.True(view.isMine);
                Assert.Same(view, PhotonView.Find(view.viewID));
                // A frame later OnSpawnPlayer spawns its transformation manager on the network and links it.
                EngineHost.Step(2);
                Assert.NotNull(pc.transformationManager);
                Assert.NotSame(manager, pc.transformationManager.gameObject);
                Assert.Contains(spawned, pc.transformationManager.gameObjects);
            }
            finally
            {
                PlayerNetSpawner.isOnline = false;
                PhotonNetwork.Disconnect();
            }
        }

        [Fact]
        public void OfflinePhotonConnectsAndAPrivateMatchCreatesAndJoinsARoom()
        {
            CustomNetworkManager network = BootWithNetworkManager();
            // The PUN settings asset set to offline hosting: connecting needs no server.
            PhotonNetwork.PhotonServerSettings.HostType = ServerSettings.HostingOption.OfflineMode;
            try
            {
                Assert.Equal(new[] { ConnectResult.SUCCESS }, Connect());
                Assert.True(PlayerNetSpawner.isOnline);

                network.StartPrivateMatch();
                EngineHost.Step(2);
                Assert.True(PhotonNetwork.inRoom);
                Assert.Equal((short)2, (short)PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameSettingsBitMask]);
                Assert.False(PhotonNetwork.room.IsVisible);
                Assert.Equal(PhotonNetwork.player.UserId, network.netPlayers[0].userName);

                // No Steam: no party, nobody to invite, no lobby to join.
                Assert.False(PlatformManager.Current.IsStartOK());
                Assert.False(PlatformManager.Current.IsInParty());
                Assert.False(PlatformManager.Current.IsInvitedToParty());
                Assert.Equal(0, PlatformManager.Current.GetPartyPlayerCount());
                PlatformManager.Current.InviteFriendToParty();
                PlatformManager.Current.JoinParty();
                Assert.False(PlatformManager.Current.IsInParty());
            }
            finally
            {
                PlayerNetSpawner.isOnline = false;
                PhotonNetwork.Disconnect();
            }
        }
    }
}
