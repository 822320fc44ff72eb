// Stand-in for the Xam.Plugins.Settings package (not served here): the settings the library
// reads and writes, kept in memory for the life of the process.
using System.Collections.Generic;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue = default(T));
        bool AddOrUpdateValue<T>(string key, T value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new MemorySettings();

        class MemorySettings : ISettings
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();

            public T GetValueOrDefault<T>(string key, T defaultValue = default(T))
            {
                lock (values)
                    return values.TryGetValue(key, out var value) ? (T)value : defaultValue;
            }

            public bool AddOrUpdateValue<T>(string key, T value)
            {
                lock (values)
                    values[key] = value;
                return true;
            }
        }
    }
}
