// The test host: starts the plug-in through the loader stand-in once per process and loads the game; each test
// then drives the game's own steps. Worlds that need other mods installed, or no command cube, run in a child
// process (this assembly's Main), since the plug-in starts once per process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using RoR2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NewtsBargain.Tests
{
    public static class World
    {
        public static readonly List<string> Log = new List<string>();
        static bool started;

        public static string ConfigFile => Path.Combine(Paths.ConfigPath, "evrotor.newtsbargain.cfg");

        class Listener : ILogListener
        {
            public void LogEvent(object sender, LogEventArgs e) { lock (Log) Log.Add(e.ToString()); }
        }

        // An older build's config file, with a setting the plug-in no longer has.
        const string OldConfig = "[Newt]\n\n## Newt sings in the Bazaar.\n# Setting type: Boolean\n# Default value: true\nNewt sings = true\n";

        public static void Start(bool withMods = false, bool withCommandCube = true)
        {
            if (started) return;
            started = true;
            BepInEx.Logging.Logger.Listeners.Add(new Listener());
            Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "newtsbargain-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllText(ConfigFile, OldConfig);
            var assemblies = new List<Assembly> { typeof(R2API.Networking.NetworkingAPI).Assembly, typeof(Plugin).Assembly };
            if (withMods) assemblies.Add(Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "OtherMods.dll")));
            Chainloader.Load(assemblies.ToArray());
            Game.Load(withCommandCube);
        }

        // Changes a setting in the plug-in's config file, and the plug-in reads the file again.
        public static void Set(string key, object value)
        {
            var lines = File.ReadAllLines(ConfigFile);
            for (int i = 0; i < lines.Length; i++)
                if (lines[i].StartsWith(key + " =", StringComparison.Ordinal)) lines[i] = key + " = " + value;
            File.WriteAllLines(ConfigFile, lines);
            Plugin.Instance.Config.Reload();
        }

        // Every setting back to its default.
        public static void Defaults()
        {
            Set("Where Elegy drops", "LunarPods");
            Set("Newt speaks", "true");
            Set("Newt comments on the Bazaar", "true");
            Set("Always translate Newt", "false");
        }

        // A new run with these survivors, in the Bazaar, Newt's spawn over.
        public static void Bazaar(params string[] survivors)
        {
            Start();
            // Lines still waiting from an earlier test's Bazaar lapse outside it.
            Game.EndRun();
            Game.Pass(13f);
            Game.StartRun(survivors);
            Game.EnterStage("bazaar");
            Game.Pass(3f);
        }

        public static Interactor Interactor(int player = 0) => Game.Player(player).GetComponent<Interactor>();

        // Presses interact on Newt as the player would, and gives the line its time.
        public static string Press(int player = 0)
        {
            var newt = Game.Newt.gameObject;
            string prompt = Interactor(player).GetContextString(newt);
            Interactor(player).AttemptInteraction(newt);
            Game.Pass(1.5f);
            return prompt;
        }

        public static string Plain(string richText) => Regex.Replace(richText, "<[^>]*>", "");

        // The chat as a player reads it, tags removed.
        public static List<string> ChatText() => Chat.readOnlyLog.Select(Plain).ToList();

        // Runs a scenario (a public static method of this assembly) in a child process and fails with its output.
        public static void Isolated(Type type, string method)
        {
            var psi = new ProcessStartInfo("dotnet", "\"" + typeof(World).Assembly.Location + "\" " + type.FullName + " " + method)
            {
                RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            };
            using var process = Process.Start(psi);
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, output);
        }

        public static int Main(string[] args)
        {
            try
            {
                typeof(World).Assembly.GetType(args[0]).GetMethod(args[1]).Invoke(null, null);
                return 0;
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
                return 1;
            }
        }
    }
}
