/*
 * Plays one asset from the command line: the first argument names it, an optional second gives the
 * frames to run (120 if absent), and afterwards the frame count, game time and player state are
 * printed. No arguments exit with 2; a missing asset, or one that is neither a LogicAsset nor a
 * GameObject, exits with 1.
 */
using System;
using UnityEngine;
using UnityEngine.StandIn;

namespace Game
{
    /// <summary>The player: dotnet run --project examples/Game -- Assets/&lt;asset&gt; [frames]</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Game Assets/<asset> [frames]");
                return 2;
            }

            int frames = args.Length > 1 ? int.Parse(args[1]) : 120;
            LogicToolkit.LogicPlayerBase player;
            try
            {
                player = PlayerHost.Play(args[0], frames);
            }
            catch (Exception exception) when (exception is System.IO.FileNotFoundException or ArgumentException)
            {
                Console.Error.WriteLine(exception.Message);
                return 1;
            }

            Console.WriteLine($"{Time.frameCount} frames, {Time.time:0.##} s: {player.name} is {player.PlayState}"
                              + (Engine.IsPaused ? " (Debug.Break paused the loop)" : ""));
            Engine.Quit();
            return 0;
        }
    }
}
