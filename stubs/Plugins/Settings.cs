/*
 * Stand-in for Xam.Plugins.Settings: a key/value store kept as JSON in a file, so values survive a
 * restart. The file is SETTINGS_FILE, else settings.json in the program's folder under the local
 * application data. Storing a null string removes the key, so it reads back as the default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue);
        bool AddOrUpdateValue<T>(string key, T value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        /// <summary>
        /// Values go to this file rather than to the platform's own preferences store, which is
        /// where Xam.Plugins.Settings keeps them.
        /// </summary>
        public static ISettings Current { get; } = new FileSettings(
            Environment.GetEnvironmentVariable("SETTINGS_FILE") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                AppDomain.CurrentDomain.FriendlyName, "settings.json"));
    }

    class FileSettings : ISettings
    {
        readonly string path;
        readonly object gate = new object();
        Dictionary<string, string> values;
        DateTime readStamp;

        public FileSettings(string path)
        {
            this.path = path;
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            lock (gate)
            {
                if (!Load().TryGetValue(key, out var text))
                {
                    return defaultValue;
                }
                if (typeof(T) == typeof(DateTime))
                {
                    return (T)(object)DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                }
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            lock (gate)
            {
                var all = Load();
                if (value == null)
                {
                    all.Remove(key);
                }
                else if (value is DateTime date)
                {
                    all[key] = date.ToString("o", CultureInfo.InvariantCulture);
                }
                else
                {
                    all[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllText(path, JsonConvert.SerializeObject(all, Formatting.Indented));
                readStamp = File.GetLastWriteTimeUtc(path);
                return true;
            }
        }

        // Reads the file again whenever it changed (or went away) since the last read.
        Dictionary<string, string> Load()
        {
            var stamp = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
            if (values == null || stamp != readStamp)
            {
                values = stamp == DateTime.MinValue
                    ? new Dictionary<string, string>()
                    : JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
                readStamp = stamp;
            }
            return values;
        }
    }
}
