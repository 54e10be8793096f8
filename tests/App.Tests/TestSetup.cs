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
        /// <summary>The app's data folder (Environment.SpecialFolder.Personal) is a fresh temporary folder for each test run.</summary>
        public static string DataFolder { get; private set; }

        [ModuleInitializer]
        internal static void Initialize()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "paprika-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("HOME", DataFolder);
        }
    }
}
