// The start: does the host's part of Unity's player and no more. It starts the engine
// stand-in's player loop, runs the game's [RuntimeInitializeOnLoadMethod] methods, opens the
// first scene and runs frames until Application.Quit or the frame count given on the command
// line (default 1200, twenty seconds of game time), printing the log.
using System;
using System.Reflection;
using UnityEngine;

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
        EngineHost.Start(game, Scenes.First);
        int frame = 0;
        while (frame < frames && !EngineHost.QuitRequested)
        {
            EngineHost.Step();
            frame++;
        }
        Console.WriteLine(EngineHost.QuitRequested ? "quit after " + frame + " frames" : "stopped after " + frame + " frames");
        return 0;
    }
}
