using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The app keeps process-wide state (DatabaseManager.Shared, Settings, Application.Context), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    internal static class TestSetup
    {
        /// <summary>The app's data folder (Environment.SpecialFolder.Personal), fresh for each test run.</summary>
        public static string DataFolder { get; private set; }

        /// <summary>HOME of the run; the data folder is its Documents folder.</summary>
        public static string Home { get; private set; }

        [ModuleInitializer]
        internal static void Initialize()
        {
            var home = Home = Path.Combine(Path.GetTempPath(), "paprika-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("HOME", home);
            // SpecialFolder.Personal is HOME/Documents here; on a phone the app's data folder always exists.
            DataFolder = Path.Combine(home, "Documents");
            Directory.CreateDirectory(DataFolder);
        }
    }
}
