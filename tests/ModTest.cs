/*
 * Base of the tests: the stand-in game starts the mod once, in a temporary game folder, as a user
 * does. Before each test the settings are read afresh from no files (the defaults) and a custom
 * map is loaded through BoneLib's hook; the console is captured so that a test reads what the
 * user would.
 */
using System.IO;
using Host;
using MapCopyrightSilencer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MapCopyrightSilencer.Tests
{
    public abstract class ModTest
    {
        private static readonly string GameFolder = StartGame();
        private readonly StringWriter _output = new StringWriter();

        protected ModTest()
        {
            Directory.SetCurrentDirectory(GameFolder);
            Directory.Delete("UserData", true);
            ModConfig.Init();
            System.Console.SetOut(_output);
            Run("level my.custom.map My Map");
        }

        protected static string BlacklistFile => Path.Combine("UserData", "MapCopyrightSilencer", "Blacklist.txt");

        protected static string PreferencesFile => Path.Combine("UserData", "MelonPreferences.cfg");

        protected static void Run(params string[] commands)
        {
            foreach (string command in commands)
            {
                Program.Run(command);
            }
        }

        protected string Output => _output.ToString();

        /// <summary>Runs the commands and returns what they printed.</summary>
        protected string Printed(params string[] commands)
        {
            int start = _output.GetStringBuilder().Length;
            Run(commands);
            return _output.ToString().Substring(start);
        }

        protected static AudioSource Source(string path)
        {
            return Program.Find<AudioSource>(path);
        }

        private static string StartGame()
        {
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("silencer-game").FullName);
            Program.LoadMod();
            return Directory.GetCurrentDirectory();
        }
    }
}
