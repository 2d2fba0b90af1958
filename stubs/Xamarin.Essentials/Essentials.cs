// Stand-in for Xamarin.Essentials: the served package's netstandard build throws for every
// device call, and this machine is no phone. These do the same work here: app data lives under
// the user's local application data folder (on Linux $XDG_DATA_HOME), so it lasts between runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>
        /// A folder of this app's own, made on first use.
        /// </summary>
        public static string AppDataDirectory
        {
            get
            {
                var name = Assembly.GetEntryAssembly()?.GetName().Name ?? "App";
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), name);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Opens a file shipped with the app, which here lies beside the program.
        /// </summary>
        public static Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    /// <summary>
    /// Key-value settings kept in one JSON file in the app data folder, read and written on each call.
    /// </summary>
    public static class Preferences
    {
        private static readonly object Sync = new object();

        internal static Dictionary<string, string> Load(string file)
        {
            lock (Sync)
            {
                var path = Path.Combine(FileSystem.AppDataDirectory, file);
                return File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                    : new Dictionary<string, string>();
            }
        }

        internal static void Change(string file, Action<Dictionary<string, string>> change)
        {
            lock (Sync)
            {
                var values = Load(file);
                change(values);
                File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, file), JsonConvert.SerializeObject(values));
            }
        }

        public static bool ContainsKey(string key) => Load("preferences.json").ContainsKey(key);

        public static string Get(string key, string defaultValue) =>
            Load("preferences.json").TryGetValue(key, out var value) ? value : defaultValue;

        public static bool Get(string key, bool defaultValue) =>
            bool.TryParse(Get(key, (string)null), out var value) ? value : defaultValue;

        /// <summary>
        /// Setting null removes the key.
        /// </summary>
        public static void Set(string key, string value) =>
            Change("preferences.json", values => { if (value == null) values.Remove(key); else values[key] = value; });

        public static void Set(string key, bool value) => Set(key, value.ToString());
    }

    /// <summary>
    /// Kept apart from Preferences in a file of its own in the app data folder; this machine has no
    /// key store to encrypt it with.
    /// </summary>
    public static class SecureStorage
    {
        public static Task<string> GetAsync(string key) =>
            Task.FromResult(Preferences.Load("securestorage.json").TryGetValue(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            Preferences.Change("securestorage.json", values => values[key] = value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var removed = false;
            Preferences.Change("securestorage.json", values => removed = values.Remove(key));
            return removed;
        }
    }

    /// <summary>
    /// Keeps the versions and builds the app has been launched with; Track records this launch.
    /// </summary>
    public static class VersionTracking
    {
        private const string VersionsKey = "VersionTracking.Versions";
        private const string BuildsKey = "VersionTracking.Builds";

        /// <summary>
        /// The entry program's informational version, else its version.
        /// </summary>
        public static string CurrentVersion
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly();
                return assembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                       ?? assembly?.GetName().Version?.ToString() ?? "1.0";
            }
        }

        /// <summary>
        /// The entry program's file version, else its version.
        /// </summary>
        public static string CurrentBuild
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly();
                return assembly?.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version
                       ?? assembly?.GetName().Version?.ToString() ?? "1";
            }
        }

        public static bool IsFirstLaunchEver { get; private set; }

        public static bool IsFirstLaunchForCurrentVersion { get; private set; }

        public static bool IsFirstLaunchForCurrentBuild { get; private set; }

        public static void Track()
        {
            var versions = History(VersionsKey);
            var builds = History(BuildsKey);
            IsFirstLaunchEver = versions.Length == 0 && builds.Length == 0;
            IsFirstLaunchForCurrentVersion = !versions.Contains(CurrentVersion);
            IsFirstLaunchForCurrentBuild = !builds.Contains(CurrentBuild);
            if (IsFirstLaunchForCurrentVersion) Preferences.Set(VersionsKey, string.Join("|", versions.Append(CurrentVersion)));
            if (IsFirstLaunchForCurrentBuild) Preferences.Set(BuildsKey, string.Join("|", builds.Append(CurrentBuild)));
        }

        private static string[] History(string key) =>
            Preferences.Get(key, string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
    }

    public enum NetworkAccess
    {
        None,
        Local,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>
        /// Internet while a network interface other than loopback is up, Local when only loopback is.
        /// </summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                var up = NetworkInterface.GetAllNetworkInterfaces().Where(x => x.OperationalStatus == OperationalStatus.Up || x.OperationalStatus == OperationalStatus.Unknown).ToArray();
                if (up.Any(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback)) return NetworkAccess.Internet;
                return up.Any() ? NetworkAccess.Local : NetworkAccess.None;
            }
        }
    }
}
