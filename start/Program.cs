// The program's start: it plays the engine's part at launch. It starts the stand-in servers (stubs/Servers), runs
// every [RuntimeInitializeOnLoadMethod] of the game (BeforeSceneLoad first) and builds the first scene's objects as
// that scene loads, then the engine stand-in's frame loop until Application.Quit, Ctrl-C or the limit set with
// --frames N / --seconds S (or QUAMEVIO_FRAMES / QUAMEVIO_SECONDS), and stops the servers.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using QuameVio.Lannodex;
using Servers;
using UnityEngine;

namespace QuameVio.Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = ReadInt(args, "--frames", "QUAMEVIO_FRAMES");
            float seconds = ReadInt(args, "--seconds", "QUAMEVIO_SECONDS");
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_APP_IDENTIFIER")))
                Environment.SetEnvironmentVariable("UNITY_APP_IDENTIFIER", GameIdentifier);
            using (StandInServers.Start())
            using (var cancel = new CancellationTokenSource())
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    cancel.Cancel();
                };
                PlayerLoop.RealTime = true;
                int age = ReadInt(args, "--age", "QUAMEVIO_AGE");
                if (age > 0) AnswerAgeGate(age);
                FirstScene.BuildWhenLoaded();
                PlayerLoop.RunRuntimeInitializeMethods(typeof(Program).Assembly);
                // The title scene's Start (its view is not built) begins the cloud sync of the player record.
                SmurfsSaveService.Instance.SyncPlayerData();
                int ran = PlayerLoop.Run(frames, seconds, cancel.Token);
                PlayerLoop.Quit();
                Debug.Log("Stopped after " + ran + " frames.");
            }
            return 0;
        }

        /// <summary>The player's answer at the title scene's age gate (not built), recorded as that scene records it.</summary>
        /// <summary>The game's own identifier, the one the download manager has a CDN address for.</summary>
        public static string GameIdentifier
        {
            get
            {
                return (string)typeof(SmurfsPurchaseServiceInitializer).GetFields(BindingFlags.NonPublic | BindingFlags.Static)
                    .First(f => f.Name.EndsWith("QuameVioBundleId")).GetValue(null);
            }
        }

        static void AnswerAgeGate(int age)
        {
            CoppaCompliance.SetAge(age);
            GDPRCompliance.CheckIfInEU();
            if (GDPRCompliance.IsInEU) GDPRCompliance.SetAge(age);
        }

        static int ReadInt(string[] args, string option, string variable)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            int i = Array.IndexOf(args, option);
            if (i >= 0 && i + 1 < args.Length) value = args[i + 1];
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : 0;
        }
    }
}
