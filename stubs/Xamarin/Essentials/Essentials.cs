// Stand-in for Xamarin.Essentials: preferences in a file of the device's storage, secure storage, device and
// network information, and the launcher and settings screen that the phone shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static string FilePath => Path.Combine(DeviceHost.DataDir, "preferences.json");

        /// <summary>
        /// Values live in a JSON file under DataDir, read whole on each Get and rewritten whole on
        /// each Set, unlike Android, which keeps them in its shared preferences.
        /// </summary>
        static Dictionary<string, string> Load() =>
            File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        public static string Get(string key, string defaultValue) => Load().TryGetValue(key, out string value) ? value : defaultValue;

        public static void Set(string key, string value)
        {
            Dictionary<string, string> all = Load();
            all[key] = value;
            Directory.CreateDirectory(DeviceHost.DataDir);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
        }
    }

    // The device's keystore-backed storage: kept in the phone's memory, never in the preferences file.
    public static class SecureStorage
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static Task SetAsync(string key, string value)
        {
            values[key] = value;
            return Task.CompletedTask;
        }
    }

    public sealed class DevicePlatform
    {
        public static readonly DevicePlatform Android = new DevicePlatform();
        public static readonly DevicePlatform iOS = new DevicePlatform();
        public static readonly DevicePlatform Unknown = new DevicePlatform();
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform { get; internal set; } = DevicePlatform.Unknown;
    }

    public static class Platform
    {
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) => DeviceInfo.Platform = DevicePlatform.Android;
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        /// <summary>
        /// Gives Internet whenever any interface is up or is a loopback interface, without testing
        /// whether the internet can be reached; no NetworkAccess value other than Internet and None
        /// comes back here.
        /// </summary>
        public static NetworkAccess NetworkAccess =>
            NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                ? NetworkAccess.Internet : NetworkAccess.None;
    }

    public static class AppInfo
    {
        public static void ShowSettingsUI() => DeviceHost.Opened.Add("settings: application details");
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            DeviceHost.Opened.Add("open: " + uri);
            return Task.CompletedTask;
        }
    }
}
