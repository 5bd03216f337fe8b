// Stand-in for Xamarin.Essentials Preferences and SecureStorage: values are kept in files under the
// user's data folder (ESSENTIALS_DATA_DIR overrides it) so they last between runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Keeps each store as lines of escaped key=value pairs, and rereads and rewrites the whole
    /// file under one lock on every call.
    /// </summary>
    static class KeyValueFile
    {
        static readonly object Gate = new object();

        static string PathOf(string name)
        {
            var dir = Environment.GetEnvironmentVariable("ESSENTIALS_DATA_DIR");
            if (string.IsNullOrEmpty(dir))
                dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Elsavan");
            Directory.CreateDirectory(dir);
            return System.IO.Path.Combine(dir, name);
        }

        static Dictionary<string, string> Read(string file)
        {
            var values = new Dictionary<string, string>();
            if (!File.Exists(file)) return values;
            foreach (var line in File.ReadAllLines(file))
            {
                var i = line.IndexOf('=');
                if (i > 0) values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
            }
            return values;
        }

        public static string Get(string name, string key)
        {
            lock (Gate)
                return Read(PathOf(name)).TryGetValue(key, out var value) ? value : null;
        }

        public static bool Change(string name, string key, string value)
        {
            lock (Gate)
            {
                var file = PathOf(name);
                var values = Read(file);
                var had = values.ContainsKey(key);
                if (value == null) values.Remove(key); else values[key] = value;
                var lines = new List<string>();
                foreach (var kv in values) lines.Add(Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value));
                File.WriteAllLines(file, lines);
                return had;
            }
        }
    }

    public static class Preferences
    {
        const string File = "preferences.txt";

        public static bool ContainsKey(string key) => KeyValueFile.Get(File, key) != null;

        public static string Get(string key, string defaultValue) => KeyValueFile.Get(File, key) ?? defaultValue;

        public static void Set(string key, string value) => KeyValueFile.Change(File, key, value);
    }

    /// <summary>
    /// Values are written here as plain text, whereas Xamarin.Essentials SecureStorage encrypts
    /// them with a key from the Android keystore.
    /// </summary>
    public static class SecureStorage
    {
        const string File = "securestorage.txt";

        public static Task<string> GetAsync(string key) => Task.FromResult(KeyValueFile.Get(File, key));

        public static Task SetAsync(string key, string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            KeyValueFile.Change(File, key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => KeyValueFile.Change(File, key, null);
    }
}
