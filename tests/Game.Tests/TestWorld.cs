using System;
using System.IO;
using UnityEngine;

// Puts the engine stand-in back to a fresh world before a test: no objects, no scenes, time at
// zero, and a save folder of the test's own. The game's static flags that a test may leave set
// (pause, spawning allowed) go back to their start values.
static class TestWorld
{
    public static void Reset()
    {
        EngineHost.Reset();
        EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(EngineHost.PersistentDataPath);
        PauseManager.IsPaused = false;
        PlayerNetSpawner.canSpawnPlayer = true;
    }
}
