using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuameVio.Tests
{
    /// <summary>Each test starts with a fresh engine stand-in and its own persistent data folder.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "quamevio-tests", Guid.NewGuid().ToString("N"));

        protected EngineTest()
        {
            Directory.CreateDirectory(DataPath);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
            PlayerLoop.Reset();
        }

        /// <summary>Starts the program as the start does: every [RuntimeInitializeOnLoadMethod] of the game.</summary>
        protected static void StartProgram()
        {
            PlayerLoop.RunRuntimeInitializeMethods(typeof(LogIt).Assembly);
        }

        public virtual void Dispose()
        {
            PlayerLoop.Reset();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
