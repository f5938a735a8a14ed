// The start: stands in for the Unity player. Stores each KEY=VALUE argument in PlayerPrefs, loads
// scene 0, then reads the player's commands from standard input (see Commands).
using System;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            foreach (var arg in args)
            {
                int eq = arg.IndexOf('=');
                if (eq > 0) PlayerPrefs.SetString(arg.Substring(0, eq), arg.Substring(eq + 1));
            }
            Scenes.Start();
            var commands = new Commands(Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!commands.Execute(line) || Application.QuitRequested) break;
            }
            return 0;
        }
    }
}
