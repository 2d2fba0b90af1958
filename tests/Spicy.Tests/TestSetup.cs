using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Spicy.Tests
{
    /// <summary>
    /// Runs the app as on the phone, and points the app data folder (SQLite, preferences, accounts) at a fresh folder before any test runs.
    /// </summary>
    internal static class TestSetup
    {
        [ModuleInitializer]
        internal static void Initialize()
        {
            // The app runs as it does on the phone, not in ReactiveUI's unit test mode.
            Splat.ModeDetector.OverrideModeDetector(new AppMode());
            NewDataFolder();
        }

        private class AppMode : Splat.IModeDetector
        {
            public bool? InUnitTestRunner() => false;
        }

        internal static string NewDataFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "spicy-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            return folder;
        }
    }
}
