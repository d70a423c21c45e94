// The engine's part, as the host that loads the game's scripts: the boot scene's object with the
// Bootstrapper, then the stand-in engine's frame loop until the game quits or the user stops it.
using System;
using Assets.Scripts.Boot;
using UnityEngine;

static class Program
{
    static void Main()
    {
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; Application.Quit(); };
        EngineLoop.RealTime = true;
        new GameObject("Bootstrapper").AddComponent<Bootstrapper>();
        EngineLoop.RunUntilQuit();
    }
}
