// The start: a console program doing the game's and BepInEx's part. Typed lines are commands (see Game.Command).
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Game.Start(args);
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            // Between commands the world runs in real time, so a server takes in its clients.
            while (!Game.Quitting)
            {
                if (lines.TryTake(out var line, 16))
                {
                    if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                    Game.Command(line);
                }
                else if (lines.IsCompleted) break;
                else EngineLoop.Frame(1f / 60f);
            }
            Game.Stop();
        }
    }
}
