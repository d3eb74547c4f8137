// The start: does what the Unity engine does for the game and no more. It loads the first scene (the
// GameObject with the game's start component), then runs the frame loop for --frames N frames or until
// Application.Quit(), and exits.
using System;
using UnityEngine;

internal static class Program
{
    private static int Main(string[] args)
    {
        int frames = int.MaxValue;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--frames" && i + 1 < args.Length && int.TryParse(args[i + 1], out frames))
            {
                i++;
            }
        }

        new GameObject("ModeGameMenu").AddComponent<ModeGameMenu>();
        int run = FrameLoop.Run(frames);
        Console.WriteLine("player: " + run + " frames" + (FrameLoop.QuitRequested ? ", quit" : string.Empty));
        return 0;
    }
}
