// Stand-in for BepInEx.Configuration (plugin loader): a .cfg file of [Section] / ## description / Key = value,
// read when opened and written back on every Bind and every Value set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace BepInEx.Configuration
{
    public partial class ConfigFile
    {
        private readonly string _path;
        // Values read from the file, by section and key; those no entry binds are written back unchanged.
        private readonly Dictionary<(string Section, string Key), string> _stored = new();
        private readonly List<ConfigEntryBase> _entries = new();

        public ConfigFile(string configPath)
        {
            _path = configPath;
            if (!File.Exists(_path)) return;
            string section = string.Empty;
            foreach (string raw in File.ReadAllLines(_path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith('#')) continue;
                if (line.StartsWith('[') && line.EndsWith(']')) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                int equals = line.IndexOf('=');
                if (equals > 0) _stored[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            ConfigEntryBase existing = _entries.Find(e => e.Section == section && e.Key == key);
            if (existing != null) return (ConfigEntry<T>)existing;
            T value = defaultValue;
            if (_stored.TryGetValue((section, key), out string text) && TryParse(text, out T parsed)) value = parsed;
            var entry = new ConfigEntry<T>(this, section, key, configDescription, value);
            _entries.Add(entry);
            Save();
            return entry;
        }

        private static bool TryParse<T>(string text, out T value)
        {
            try
            {
                value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                value = default;
                return false;
            }
        }

        /// <summary>
        /// The file gets only sections, ## description lines and Key = value lines. BepInEx also
        /// writes a header and "# Setting type" and "# Default value" lines for each entry.
        /// </summary>
        internal void Save()
        {
            // Sections keep the order in which they were first bound; sections only in the file follow.
            var sections = new List<string>();
            foreach (ConfigEntryBase entry in _entries) if (!sections.Contains(entry.Section)) sections.Add(entry.Section);
            foreach ((string section, string _) in _stored.Keys) if (!sections.Contains(section)) sections.Add(section);

            var text = new StringBuilder();
            foreach (string section in sections)
            {
                text.Append('[').Append(section).Append(']').AppendLine().AppendLine();
                foreach (ConfigEntryBase entry in _entries)
                {
                    if (entry.Section != section) continue;
                    string description = entry.Description?.Description;
                    if (!string.IsNullOrEmpty(description))
                        foreach (string line in description.Split('\n')) text.Append("## ").AppendLine(line.TrimEnd('\r'));
                    text.Append(entry.Key).Append(" = ").AppendLine(entry.SerializedValue).AppendLine();
                }
                foreach (KeyValuePair<(string Section, string Key), string> stored in _stored)
                {
                    if (stored.Key.Section != section || _entries.Exists(e => e.Section == section && e.Key == stored.Key.Key)) continue;
                    text.Append(stored.Key.Key).Append(" = ").AppendLine(stored.Value).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllText(_path, text.ToString());
        }
    }

    public abstract partial class ConfigEntryBase
    {
        internal ConfigEntryBase(string section, string key, ConfigDescription description) { Section = section; Key = key; Description = description; }
        internal string Section { get; }
        internal string Key { get; }
        public ConfigDescription Description { get; }
        internal abstract string SerializedValue { get; }
    }

    public partial class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, ConfigDescription description, T value) : base(section, key, description)
        {
            _file = file;
            _value = value;
        }

        public T Value
        {
            get => _value;
            // Every set writes the file, even when the value is unchanged, and no SettingChanged
            // event is raised. BepInEx clamps to the acceptable values, ignores an unchanged value
            // and raises SettingChanged on a change.
            set { _value = value; _file.Save(); }
        }

        internal override string SerializedValue => Convert.ToString(_value, CultureInfo.InvariantCulture);
    }

    public partial class ConfigDescription
    {
        // acceptableValues is accepted for the caller's signature; the plugin passes null and nothing checks ranges here.
        public ConfigDescription(string description, object acceptableValues, params object[] tags)
        {
            Description = description;
            Tags = tags ?? Array.Empty<object>();
        }

        public string Description { get; }
        // Read by the configuration manager (e.g. ConfigurationManagerAttributes); kept as given.
        public object[] Tags { get; }
    }
}
