// Stand-in for Xamarin.Essentials Preferences and SecureStorage: key/value pairs kept as JSON in
// <app data folder>/.xamarin_essentials/<store>.json, read anew on each call. The app data folder is
// the Personal folder (on .NET for Linux $HOME/Documents, made if missing). Storing null removes a key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Get and Set share this lock, so a Set's read-modify-write of a store file cannot interleave
    /// with another call in the same process.
    /// </summary>
    internal static class FileStore
    {
        private static readonly object gate = new object();

        private static string PathOf(string store)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify), ".xamarin_essentials", store + ".json");
        }

        private static Dictionary<string, JsonElement> Read(string file)
        {
            return File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) : new Dictionary<string, JsonElement>();
        }

        public static T Get<T>(string store, string key, T defaultValue)
        {
            lock (gate)
            {
                return Read(PathOf(store)).TryGetValue(key, out var value) ? value.Deserialize<T>() : defaultValue;
            }
        }

        public static void Set<T>(string store, string key, T value)
        {
            lock (gate)
            {
                var file = PathOf(store);
                var values = Read(file);
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = JsonSerializer.SerializeToElement(value);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, JsonSerializer.Serialize(values));
            }
        }
    }

    public static class Preferences
    {
        public static string Get(string key, string defaultValue) => FileStore.Get("preferences", key, defaultValue);
        public static bool Get(string key, bool defaultValue) => FileStore.Get("preferences", key, defaultValue);
        public static int Get(string key, int defaultValue) => FileStore.Get("preferences", key, defaultValue);
        public static double Get(string key, double defaultValue) => FileStore.Get("preferences", key, defaultValue);
        public static void Set(string key, string value) => FileStore.Set("preferences", key, value);
        public static void Set(string key, bool value) => FileStore.Set("preferences", key, value);
        public static void Set(string key, int value) => FileStore.Set("preferences", key, value);
        public static void Set(string key, double value) => FileStore.Set("preferences", key, value);
    }

    public static class SecureStorage
    {
        public static Task<string> GetAsync(string key) => Task.FromResult(FileStore.Get<string>("securestorage", key, null));

        /// <summary>
        /// Stores the value as plain JSON text, while Xamarin.Essentials SecureStorage encrypts it
        /// with the platform key store; a null value here removes the key, where the library throws
        /// ArgumentNullException.
        /// </summary>
        public static Task SetAsync(string key, string value)
        {
            FileStore.Set("securestorage", key, value);
            return Task.CompletedTask;
        }
    }
}
