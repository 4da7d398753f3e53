// The start: does the host's part of Unity's player and no more. It starts the engine
// stand-in's player loop, runs the game's [RuntimeInitializeOnLoadMethod] methods, opens the
// first scene and runs frames until Application.Quit or the frame count given on the command
// line (default 1200, twenty seconds of game time), printing the log.
using System;
using System.Reflection;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    static int Main(string[] args)
    {
        int frames = 1200;
        if (args.Length > 0 && !int.TryParse(args[0], out frames))
        {
            Console.Error.WriteLine("usage: dotnet run --project run [frames]");
            return 2;
        }
        Assembly game = Assembly.Load("Game");
        Scenes.Register();
        LogSteps();
        EngineHost.Start(game, Scenes.First);
        int frame = 0;
        while (frame < frames && !EngineHost.QuitRequested)
        {
            EngineHost.Step();
            LogLogo();
            frame++;
        }
        Console.WriteLine(EngineHost.QuitRequested ? "quit after " + frame + " frames" : "stopped after " + frame + " frames");
        return 0;
    }

    // The start's own lines in the log, beside the game's: each scene loaded and the boot's
    // loading messages.
    static void LogSteps()
    {
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("[start] scene loaded: " + scene.name + " (" + mode + ")");
        foreach (CustomMessage message in new[] { CustomMessage.StartLoadingAll, CustomMessage.AllScenesLoaded, CustomMessage.EndOfLoading })
        {
            EventManager.AddListener(message, param => Console.WriteLine("[start] message " + message + " at " + Time.realtimeSinceStartup.ToString("0.00") + " s"));
        }
    }

    static bool logoShown;
    static bool logoDone;

    // After each frame: tells when the studio logo shows and when it is done.
    static void LogLogo()
    {
        ScenesLoader loader = ScenesLoader.singleton;
        if (!logoShown && loader && loader.studioLogoGameObject && loader.studioLogoGameObject.activeInHierarchy)
        {
            logoShown = true;
            Console.WriteLine("[start] studio logo shown at " + Time.realtimeSinceStartup.ToString("0.00") + " s");
        }
        if (!logoDone && loader && loader.IsStudioLogoDone)
        {
            logoDone = true;
            Console.WriteLine("[start] studio logo done at " + Time.realtimeSinceStartup.ToString("0.00") + " s");
        }
    }
}
