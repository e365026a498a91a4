/*
 * Keeps string settings in memory after loading them from a YAML map when the file exists.
 * SaveSetting changes only that map, and nothing reaches the file until SaveToDisk rewrites it
 * whole.
 */
using System.Collections.Generic;
using System.IO;
using YamlDotNet.Serialization;

namespace SettingsProvider
{
    /// <summary>
    /// String settings kept in a YAML file as a map of keys to values.
    /// </summary>
    public class Settings
    {
        private readonly string fileName;
        private readonly Dictionary<string, string> values;

        public Settings(string fileName)
        {
            this.fileName = fileName;
            if (File.Exists(fileName))
                values = new Deserializer().Deserialize<Dictionary<string, string>>(File.ReadAllText(fileName));
            // A missing file, or a deserializer result of null, leaves an empty map instead of
            // null.
            values = values ?? new Dictionary<string, string>();
        }

        public void SaveSetting(string key, string value)
        {
            values[key] = value;
        }

        public void SaveToDisk()
        {
            File.WriteAllText(fileName, new Serializer().Serialize(values));
        }

        /// <summary>
        /// Returns the stored string when the key exists; otherwise the given default is returned
        /// as it is.
        /// </summary>
        public object GetSetting(string key, object defaultValue)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}
