using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sounder.Tests
{
    /// <summary>
    /// Settings every test runs with: the simulated unit pings only when a test calls Ping(), and
    /// the pane's data lives in a fresh folder.
    /// </summary>
    public static class TestEnvironment
    {
        static TestEnvironment()
        {
            Environment.SetEnvironmentVariable("SOUNDER_PING_MS", "0");
            Environment.SetEnvironmentVariable("NAVSUITE_TRACE_LEVEL", "Off");
            NewDataFolder();
        }

        /// <summary>
        /// Call first in every test class; the static constructor does the work once.
        /// </summary>
        public static void Ensure()
        {
        }

        /// <summary>
        /// Points the data cache at a new empty folder and returns it.
        /// </summary>
        public static string NewDataFolder()
        {
            string _folder = Path.Combine(Path.GetTempPath(), "sounder-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("NAVSUITE_DATA_DIR", _folder);
            return _folder;
        }
    }
}
