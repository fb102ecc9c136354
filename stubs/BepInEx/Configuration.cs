// Stand-in for the BepInEx mod loader's configuration files (.cfg): reading, binding, orphans, saving.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    // A setting's place in the file: its [Section] and its key.
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key)
        {
            Check(section, nameof(section), "\n\r\t\\\"'[]");
            Check(key, nameof(key), "\n\r\t\\\"'[]=");
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        private static void Check(string text, string what, string forbidden)
        {
            if (text == null) throw new ArgumentNullException(what);
            if (text != text.Trim()) throw new ArgumentException("The " + what + " can't start or end with spaces: '" + text + "'", what);
            if (text.IndexOfAny(forbidden.ToCharArray()) >= 0)
                throw new ArgumentException("The " + what + " contains a character a .cfg file can't hold: '" + text + "'", what);
        }

        public bool Equals(ConfigDefinition other)
        {
            return !ReferenceEquals(other, null) && Section == other.Section && Key == other.Key;
        }

        public override bool Equals(object obj) { return Equals(obj as ConfigDefinition); }
        public override int GetHashCode() { return HashCode.Combine(Section, Key); }
        public override string ToString() { return Section + "." + Key; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description)
        {
            Description = description ?? "";
        }

        public string Description { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription("");
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue()
        {
            return ValueText.ToText(BoxedValue, SettingType);
        }

        // A value that can't be parsed is logged and ignored; the setting keeps its value.
        public void SetSerializedValue(string value)
        {
            object parsed;
            if (ValueText.TryParse(value, SettingType, out parsed)) BoxedValue = parsed;
            else ConfigFile.Log.LogWarning("Config value of setting \"" + Definition + "\" could not be parsed and will be ignored: '" + value + "'");
        }

        internal void WriteDescription(StringBuilder sb)
        {
            if (Description.Description.Length > 0)
                foreach (var line in Description.Description.Split('\n'))
                    sb.Append("## ").Append(line.TrimEnd('\r')).Append('\n');
            sb.Append("# Setting type: ").Append(SettingType.Name).Append('\n');
            sb.Append("# Default value: ").Append(ValueText.ToText(DefaultValue, SettingType)).Append('\n');
            if (SettingType.IsEnum)
                sb.Append("# Acceptable values: ").Append(string.Join(", ", Enum.GetNames(SettingType))).Append('\n');
        }

        protected void OnSettingChanged()
        {
            ConfigFile.OnSettingChanged(this);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, T initialValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            value = initialValue;
        }

        // Setting a different value saves the file (not while the file is being read).
        public T Value
        {
            get { return value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                OnSettingChanged();
            }
        }

        public override object BoxedValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }
    }

    // One .cfg file: its bound settings plus the lines read from it that no setting claimed yet (orphans).
    public class ConfigFile
    {
        internal static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly BepInPlugin ownerMetadata;
        private bool reloading;

        /// <summary>
        /// The saveOnInit argument is ignored here, so a missing file is never written at
        /// construction; BepInEx saves a new file at once when this flag is true.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            this.ownerMetadata = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
        }

        public string ConfigFilePath { get; }

        // Lines of the file that no Bind has claimed; kept and written back by Save.
        private Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        }

        // Takes the value from the file's orphaned line when there is one, else the default.
        public ConfigEntry<T> Bind<T>(ConfigDefinition definition, T defaultValue, ConfigDescription configDescription = null)
        {
            T initial = defaultValue;
            string raw;
            if (OrphanedEntries.TryGetValue(definition, out raw))
            {
                object parsed;
                if (ValueText.TryParse(raw, typeof(T), out parsed)) initial = (T)parsed;
                else Log.LogWarning("Config value of setting \"" + definition + "\" could not be parsed and will be ignored: '" + raw + "'");
                OrphanedEntries.Remove(definition);
            }

            var entry = new ConfigEntry<T>(this, definition, defaultValue, initial, configDescription);
            // Binding a definition that is already bound replaces its entry with a new one here;
            // BepInEx instead hands back the entry already bound to it.
            entries[definition] = entry;
            Save();
            return entry;
        }

        // Re-reads the file: bound settings take its values, the other lines become the orphans.
        public void Reload()
        {
            reloading = true;
            try
            {
                OrphanedEntries.Clear();
                string section = "";
                foreach (var rawLine in File.ReadAllLines(ConfigFilePath))
                {
                    string line = rawLine.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2).Trim();
                        continue;
                    }
                    int eq = line.IndexOf('=');
                    if (eq < 0) continue;
                    ConfigDefinition definition;
                    try { definition = new ConfigDefinition(section, line.Substring(0, eq).Trim()); }
                    catch (ArgumentException) { continue; }
                    string value = line.Substring(eq + 1).Trim();
                    ConfigEntryBase entry;
                    if (entries.TryGetValue(definition, out entry)) entry.SetSerializedValue(value);
                    else OrphanedEntries[definition] = value;
                }
            }
            finally
            {
                reloading = false;
            }
        }

        // Writes every bound setting (with its comment lines) and every orphaned line, by section and key.
        public void Save()
        {
            var sb = new StringBuilder();
            sb.Append("## Settings file was created by plugin ").Append(ownerMetadata.Name)
              .Append(" v").Append(ownerMetadata.Version).Append('\n');
            sb.Append("## Plugin GUID: ").Append(ownerMetadata.GUID).Append("\n\n");

            var all = entries.Keys.Concat(OrphanedEntries.Keys).ToList();
            foreach (var section in all.Select(d => d.Section).Distinct().OrderBy(s => s, StringComparer.Ordinal))
            {
                sb.Append('[').Append(section).Append("]\n");
                foreach (var definition in all.Where(d => d.Section == section).OrderBy(d => d.Key, StringComparer.Ordinal))
                {
                    sb.Append('\n');
                    ConfigEntryBase entry;
                    if (entries.TryGetValue(definition, out entry))
                    {
                        entry.WriteDescription(sb);
                        sb.Append(definition.Key).Append(" = ").Append(entry.GetSerializedValue()).Append('\n');
                    }
                    else
                    {
                        sb.Append(definition.Key).Append(" = ").Append(OrphanedEntries[definition]).Append('\n');
                    }
                }
                sb.Append('\n');
            }

            string folder = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            // No SettingChanged event exists or is raised in this stub, and every change outside
            // Reload is saved; BepInEx raises that event and saves only while its SaveOnConfigSet
            // property is true.
            if (!reloading) Save();
        }
    }

    // How setting values are written to and read from the file: bools as true/false, enums by name (the plug-in's
    // settings are of no other type).
    internal static class ValueText
    {
        public static string ToText(object value, Type type)
        {
            if (type == typeof(bool)) return (bool)value ? "true" : "false";
            return value.ToString();
        }

        /// <summary>
        /// Only bool and enum types can parse here: any other type falls to Enum.Parse, which
        /// throws ArgumentException, so the result is false, unlike BepInEx, whose converter also
        /// reads strings, numbers and other common types.
        /// </summary>
        public static bool TryParse(string text, Type type, out object value)
        {
            value = null;
            try
            {
                if (type == typeof(bool)) value = bool.Parse(text);
                else value = Enum.Parse(type, text, true);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                return false;
            }
        }
    }
}
