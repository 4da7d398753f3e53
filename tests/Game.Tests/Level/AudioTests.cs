/*
 * Tests audio features in a stepped host. A driver restarts PlayMaker FSMs when the playing song
 * reaches its one-shot and cycle times. Sound event receivers fire MasterAudio custom events on
 * receivers spawned under their object. The global audio manager stores mixer volumes. CountEnter
 * is a probe: each time a probe FSM is started it enters its one state, adds one and finishes, so
 * a count equals the number of starts. Fired events are read back from MasterAudio's host log,
 * which each sound test clears first.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Level
{
    // Counts how often its state is entered (a probe for the FSMs that the music restarts).
    class CountEnter : FsmStateAction
    {
        public int count;

        public override void OnEnter()
        {
            // Finish marks the action done at once, so each entry adds exactly one.
            count++;
            Finish();
        }
    }

    // Job 32: audio events, the music-timed FSMs and the mixer volumes.
    public class AudioTests
    {
        /// <summary>
        /// Builds a one-state FSM around the probe and returns it disabled, so the count stays 0
        /// until the music driver starts it.
        /// </summary>
        static PlayMakerFSM ProbeFsm(string name, CountEnter probe)
        {
            PlayMakerFSM fsm = new GameObject(name).AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Beat", probe);
            fsm.enabled = false;
            return fsm;
        }

        /// <summary>
        /// BossTheme is the only song the driver reacts to, so OtherSong expects nothing. For
        /// BossTheme at 0.8 s, the 0.5 s beat has fired once and the 1 s roar not yet. At 2.7 s the
        /// roar has fired once, and beats at 0.5, 1.5 and 2.5 make 3.
        /// </summary>
        [Theory]
        [InlineData("BossTheme", 1, 3)]
        [InlineData("OtherSong", 0, 0)]
        public void MusicTimedEventsRestartTheirFsmsWhenTheSongReachesTheirTimes(string song, int oneShots, int beats)
        {
            TestWorld.Reset();
            PauseManager.IsPaused = false;           // a game static that other tests may leave set
            GameObject music = new GameObject("Music");
            PlaylistController playlist = music.AddComponent<PlaylistController>();

            CountEnter shotProbe = new CountEnter();
            CountEnter beatProbe = new CountEnter();
            PlayMakerFSM shotFsm = ProbeFsm("Roar", shotProbe);
            PlayMakerFSM beatFsm = ProbeFsm("Pillars", beatProbe);

            GameObject driverGo = new GameObject("MusicDriver");
            // The driver stays inactive while its fields are set, so it starts with all of them in
            // place.
            driverGo.SetActive(false);
            ActionsDependingOnAudioSourceTime driver = driverGo.AddComponent<ActionsDependingOnAudioSourceTime>();
            driver.playlistControllerName = "Music";
            // The driver watches the playlist's active source, which is the one the song plays on.
            driver.audioSources = new[] { playlist.ActiveAudioSource };
            driver.onlyTriggerIfSongName = new[] { "BossTheme" };
            driver.allOneShotEvents = new[]
            {
                new ActionsDependingOnAudioSourceTime.OnShotEvent { Name = "roar", startAtSecond = 1f, toDo = new[] { shotFsm } },
            };
            driver.allCycles = new[]
            {
                new ActionsDependingOnAudioSourceTime.MusicCycle { Name = "beat", startAtSecond = 0.5f, duration = 1f, toDo = new[] { beatFsm } },
            };
            driverGo.SetActive(true);
            EngineHost.Step();

            // 441000 samples at 44100 Hz in one channel make a 10 s clip, so the song is still
            // playing at the 2.7 s checked last.
            playlist.HostPlaySong(new MusicSetting
            {
                songName = song,
                clip = AudioClip.Create(song, 44100 * 10, 1, 44100, false),
            });
            EngineHost.StepSeconds(0.8f);
            Assert.Equal(0, shotProbe.count);
            Assert.Equal(beats > 0 ? 1 : 0, beatProbe.count);

            EngineHost.StepSeconds(1.9f);            // song at 2.7 s: beats at 0.5, 1.5, 2.5
            Assert.Equal(oneShots, shotProbe.count);
            Assert.Equal(beats, beatProbe.count);
        }

        [Fact]
        public void SoundEventReceiverFiresTheAnimationSoundOnEachSpawnedReceiver()
        {
            TestWorld.Reset();
            MasterAudio.HostClearLog();
            GameObject bankPrefab = EngineHost.CreatePrefab("FootstepsReceiver");
            GameObject extraPrefab = EngineHost.CreatePrefab("ClothReceiver");

            GameObject prop = new GameObject("Prop");
            prop.SetActive(false);
            SoundEventReceiver receiver = prop.AddComponent<SoundEventReceiver>();
            receiver.soundEventReceiverPrefab = bankPrefab;
            // A null entry and one real extra prefab: two Step events are expected, one on the
            // bank receiver and one on the extra, and none for the null.
            receiver.additionnalSoundEventReceiverPrefab = new GameObject[] { null, extraPrefab };
            prop.SetActive(true);
            EngineHost.Step();

            receiver.Sound("Step");
            MasterAudio.FiredEvent[] fired = MasterAudio.HostFiredEvents.Where(e => e.customEventName == "Step").ToArray();
            Assert.Equal(2, fired.Length);
            // Each event targets a receiver whose parent is the prop, so the receivers were
            // spawned as its children.
            Assert.All(fired, e => Assert.Same(prop.transform, e.targetObject.transform.parent));
        }

        [Fact]
        public void MixerVolumesGoToTheMixerAndAreDroppedWithoutOne()
        {
            TestWorld.Reset();
            GlobalAudioManager audio = new GameObject("Audio").AddComponent<GlobalAudioManager>();
            GlobalAudioManager.SetSFXVolume(-12f);
            // No mixer is assigned yet, so the -12 is not kept and the getter reads 0.
            Assert.Equal(0f, GlobalAudioManager.GetSFXVolume());

            // Once a mixer is assigned, the volume set by the name SFX and the music volume read
            // back as given.
            audio.audioMixer = new AudioMixer();
            GlobalAudioManager.SetMixerVolume("SFX", -20f);
            GlobalAudioManager.SetMusicVolume(-5f);
            Assert.Equal(-20f, GlobalAudioManager.GetSFXVolume());
            Assert.Equal(-5f, GlobalAudioManager.GetMusicVolume());
        }

        // An animation's custom sound event plays the sound that it names, on the prop's receiver.
        [Fact]
        public void SoundEventReceiverV2FiresTheCustomSoundItIsGiven()
        {
            TestWorld.Reset();
            MasterAudio.HostClearLog();
            GameObject prop = new GameObject("Torch");
            prop.SetActive(false);
            SoundEventReceiverV2 receiver = prop.AddComponent<SoundEventReceiverV2>();
            receiver.soundEventReceiverPrefabs = new[] { EngineHost.CreatePrefab("TorchReceiver") };
            prop.SetActive(true);
            EngineHost.Step();

            receiver.FireSoundCustomEvent("Torch_Light");
            // Assert.Single also fails if the custom event fired more than once.
            MasterAudio.FiredEvent fired = Assert.Single(MasterAudio.HostFiredEvents.Where(e => e.customEventName == "Torch_Light"));
            Assert.Same(prop.transform, fired.targetObject.transform.parent);
        }
    }
}
