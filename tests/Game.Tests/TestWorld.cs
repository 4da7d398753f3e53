using System;
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;

// Puts the engine stand-in back to a fresh world before a test: no objects, no scenes, time at
// zero, and a save folder of the test's own. The game's statics that a test may leave changed go
// back to their start values: flags (pause, spawning allowed, god mode count, camera path use,
// end-of-versus fade, versus players chosen), the player spawner's lists of players, controllers
// and characters, the map's checkpoints and the text language (none chosen).
static class TestWorld
{
    public static void Reset()
    {
        EngineHost.Reset();
        EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(EngineHost.PersistentDataPath);
        I2.Loc.LocalizationManager.SetLanguageAndCode(string.Empty, string.Empty);
        PauseManager.IsPaused = false;
        PlayerNetSpawner.canSpawnPlayer = true;
        PlayerState_GodMode.playersInGodMode = 0;
        CameraPath.UseCameraPath = true;
        GlobalGameplayManager.FadingEndOfPVP = false;
        PlayerNetSpawner.PvP_PlayerChoiceDone = false;
        foreach (FieldInfo field in typeof(PlayerNetSpawner).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            if (field.Name != "possibleId" && field.GetValue(null) is IList list && !list.IsFixedSize)
                list.Clear();
        PlayerNetSpawner.disabledAnimators.Clear();
        PlayerNetSpawner.hardwareController = new HardwareControllerAndInfo[4];
        PlayerNetSpawner.availablePlayers = null;
        CheckPoint.ReInit();
    }
}
