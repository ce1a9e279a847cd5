using System;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Plays the game on the stand-in engine from Intro, or from the scene named on the command line,
/// until Credits quits; a prototype scene runs for 20 simulated seconds.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string start = args.Length > 0 ? args[0] : "Intro";
        Random.InitState(7);
        Host.Echo = true;
        Scenes.RegisterAll();
        if (Scenes.Prototypes.Contains(start))
        {
            Scenes.Play(start, 20f);
            return 0;
        }
        if (Scenes.Play(start, 600f)) return 0;
        Console.Error.WriteLine("The game did not quit within 10 simulated minutes.");
        return 1;
    }
}
