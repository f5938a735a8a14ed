using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Player;
using Server;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// One run of the game: the server stand-in on a copy of its data, a fresh persistent data
    /// folder, the player's scenes, and the player's commands.
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        /// <summary>
        /// The static fields of the game and its stand-ins as a new start of the program has them,
        /// read when the tests load; each session leaves them so, for the next test. Types with
        /// readonly statics keep theirs (the engine's own state is reset by EngineRuntime.Reset).
        /// </summary>
        private static List<(FieldInfo, object)> FreshStatics;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void ReadFreshStatics()
        {
            FreshStatics = new[] { typeof(SharedData).Assembly, typeof(Debug).Assembly }
                .SelectMany(a => a.GetTypes()).Where(t => !t.IsGenericTypeDefinition && !t.Name.Contains('<'))
                .Select(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsLiteral).ToList())
                .Where(fields => fields.Count > 0 && !fields.Any(f => f.IsInitOnly))
                .SelectMany(fields => fields).Select(f => (f, f.GetValue(null))).ToList();
        }

        public readonly StandInServer Server;
        public readonly string DataDir;
        public readonly string PersistentDir;
        public readonly List<string> Log = new List<string>();
        private readonly Commands _commands = new Commands(TextWriter.Null);

        /// <param name="editData">Changes the copy of the server data before the start.</param>
        /// <param name="serverUrl">Points the game elsewhere instead of at the stand-in.</param>
        public GameSession(Action<GameSession> editData = null, string serverUrl = null, string persistentDir = null)
        {
            DataDir = Directory.CreateTempSubdirectory("data").FullName;
            CopyFolder(StandInServer.FindDefaultDataDir(), DataDir);
            PersistentDir = persistentDir ?? Directory.CreateTempSubdirectory("prefs").FullName;
            Server = new StandInServer(DataDir) { Log = null };
            editData?.Invoke(this);
            Server.Start();

            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", PersistentDir);
            EngineRuntime.Reset();
            Debug.Output = line => Log.Add(line);
            PlayerPrefs.SetString("ServerUrl", serverUrl ?? Server.Url);
            Scenes.Start();
        }

        public void Run(string command) { _commands.Execute(command); }

        /// <summary>Runs game time until the condition holds or the real-time limit passes (for
        /// the game's countdowns, which follow the wall clock).</summary>
        public bool RunUntil(Func<bool> condition, double realSeconds = 5)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < realSeconds) EngineRuntime.Run(0.1f);
            return condition();
        }

        public static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

        /// <summary>Loads the lobby, downloads the theme from its tile and opens it.</summary>
        public void OpenTheme(string theme)
        {
            Run("wait 5");
            Run("call " + theme + "/Icon OnBtnClick");
            Run("call " + theme + "/Icon OnBtnClick");
            Run("wait 2");
        }

        /// <summary>Leaves the slots as their back button does, calling both of its targets.</summary>
        public void LeaveTheme()
        {
            Run("call SlotsUI BackToLobby");
            Run("call ScreensManager SwitchToLobby");
        }

        /// <summary>The spin results the server answers in turn, picked from its data by index.</summary>
        public void UseSpins(params int[] items)
        {
            var all = Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(Path.Combine(StandInServer.FindDefaultDataDir(), "SpinResult.json")));
            File.WriteAllText(Path.Combine(DataDir, "SpinResult.json"), new Newtonsoft.Json.Linq.JArray(items.Select(i => all[i])).ToString());
        }

        public List<string> Screen() { return Commands.Screen(); }

        public bool Shows(string pathEnd, string text)
        {
            return Screen().Any(l => l.Split(": ")[0].EndsWith(pathEnd) && l.Contains(text));
        }

        public string[] Requests(string command) { return Server.RequestsSnapshot().Where(r => r.Split(' ')[0] == command).ToArray(); }

        /// <summary>Changes the reply content of a command in the server data copy.</summary>
        public void EditContent(string command, Action<Newtonsoft.Json.Linq.JToken> edit)
        {
            EditData(command + ".json", s =>
            {
                var reply = Newtonsoft.Json.Linq.JToken.Parse(s);
                edit(reply["content"]);
                return reply.ToString();
            });
        }

        /// <summary>Rewrites a JSON file of the server data copy.</summary>
        public void EditData(string file, Func<string, string> edit)
        {
            var path = Path.Combine(DataDir, file);
            var text = File.ReadAllText(path);
            var edited = edit(text);
            if (edited == text) throw new InvalidOperationException("The edit changed nothing in " + file);
            File.WriteAllText(path, edited);
        }

        public void Dispose()
        {
            EngineRuntime.Reset();
            Server.Dispose();
            foreach (var (field, value) in FreshStatics) field.SetValue(null, value);
            UnityEngine.Purchasing.StandInStore.PayNext = false;
        }

        private static void CopyFolder(string from, string to)
        {
            foreach (var dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dir.Replace(from, to));
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                File.Copy(file, file.Replace(from, to), true);
        }
    }
}
