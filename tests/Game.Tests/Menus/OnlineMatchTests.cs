using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;

namespace Menus
{
    // Job 25: an online match in the offline Photon room: once every player of the room is spawned,
    // the master client's PvpSystem sends its StartCountdownAtTime RPC, which reaches the local
    // PvpSystem and starts the countdown and then the fight.
    public class OnlineMatchTests
    {
        [Fact]
        public void MasterClientsCountdownRpcReachesTheLocalMatchAndStartsTheFight()
        {
            LoadingWorld.Reset();
            EngineHost.RegisterScene(LoadingWorld.Menu, null);
            GameObject countdown = EngineHost.CreatePrefab("Countdown321");
            RuntimeAnimatorController countdownAnimation = new RuntimeAnimatorController();
            countdownAnimation.AddState("Idle");
            countdownAnimation.AddState("321Go", 3f, false, "Countdown");
            countdown.AddComponent<Animator>().runtimeAnimatorController = countdownAnimation;
            countdown.AddComponent<CanvasGroup>();
            PvpSystem system = null;
            MenuWorld.RegisterArena("OnlineArena", GlobalGameplayManager.GameMode.PvP, countdown, arena =>
            {
                system = arena;
                system.myView = arena.gameObject.AddComponent<PhotonView>();
            });
            GameObject networkPrefab = EngineHost.CreatePrefab("NetworkManager");
            networkPrefab.AddComponent<DontDestroyOnLoad>();
            networkPrefab.AddComponent<CustomNetworkManager>();
            LoadingWorld.Build(LoadingWorld.Menu);
            LoadingWorld.Loader.netManagersToInstantiate = new[] { networkPrefab };
            EngineHost.StepSeconds(6f);
            // The PUN settings asset set to offline hosting: the game's connection and private room
            // need no server.
            PhotonNetwork.PhotonServerSettings.HostType = ServerSettings.HostingOption.OfflineMode;
            try
            {
                PlatformManager.Current.ConnectOnline();
                EngineHost.Step(3);
                Assert.True(PlayerNetSpawner.isOnline);
                Object.FindObjectOfType<CustomNetworkManager>().StartPrivateMatch();
                EngineHost.Step(2);
                Assert.True(PhotonNetwork.inRoom);
                SingletonMagic<GlobalGameplayManager>.singleton.ChangeGameMode(GlobalGameplayManager.GameMode.PvP);
                CustomSceneManager.CompleteLoadScene("OnlineArena", false);
                EngineHost.StepSeconds(6f);
                Assert.NotNull(system);
                Assert.False(system.pvpStarted);

                // The local hero is in, and the room says so, as OnSpawnPlayer tells it.
                PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned = true;
                EngineHost.StepSeconds(1f);
                Assert.Null(system.onlineRandom);
                PhotonNetwork.room.SetCustomProperties(new Hashtable { { GlobalNetworkParam.instance.playerSpawned + 0, true } });
                EngineHost.StepSeconds(0.5f);
                Assert.NotNull(system.onlineRandom);
                Assert.NotNull(PhotonNetwork.room.CustomProperties[GlobalNetworkParam.instance.gameStartTime]);
                // The countdown begins one second after the RPC and lasts three.
                EngineHost.StepSeconds(2f);
                Assert.False(system.pvpStarted);
                EngineHost.StepSeconds(2f);
                Assert.True(system.pvpStarted);
            }
            finally
            {
                PlayerNetSpawner.isOnline = false;
                PhotonNetwork.Disconnect();
            }
        }
    }
}
