// Stand-in for BepInEx.Configuration: a config file of "[section]" headers and "key = value" lines.
// Bind takes the value saved in the file, else the default, and writes the file when it adds a new
// entry; Save writes every entry. Colours are written as "r, g, b, a", enums by name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<string, string> _saved = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath))
                return;
            string section = "";
            foreach (var line in File.ReadAllLines(configPath).Select(l => l.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && equals > 0)
                    _saved[section + "\n" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>
        /// Binding the same section and key again adds a second entry, which Save then writes
        /// twice; BepInEx instead returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null)
        {
            var entry = new ConfigEntry<T>(section, key, description) { Value = defaultValue };
            _entries.Add(entry);
            if (!_saved.TryGetValue(section + "\n" + key, out string text))
                Save();
            else
            {
                // A value the type cannot read keeps the default.
                try { entry.Value = (T)Read(text, typeof(T)); }
                catch (SystemException) { }
            }
            return entry;
        }

        /// <summary>
        /// Keys read from the file that no Bind call asked for are dropped when the file is
        /// rewritten here, whereas BepInEx writes such orphaned entries back.
        /// </summary>
        public void Save()
        {
            var file = new StringBuilder();
            foreach (var section in _entries.GroupBy(e => e.Section).OrderBy(s => s.Key, StringComparer.Ordinal))
            {
                file.AppendLine($"[{section.Key}]").AppendLine();
                foreach (var entry in section)
                {
                    if (entry.Description != null)
                        file.AppendLine("## " + entry.Description);
                    file.AppendLine($"{entry.Key} = {Write(entry.BoxedValue)}").AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, file.ToString());
        }

        private static object Read(string text, Type type)
        {
            if (type == typeof(Color))
            {
                var c = text.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return new Color(c[0], c[1], c[2], c[3]);
            }
            if (type.IsEnum)
                return Enum.TryParse(type, text, true, out object value) ? value : throw new FormatException(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static string Write(object value)
        {
            if (value is Color c)
                return FormattableString.Invariant($"{c.r}, {c.g}, {c.b}, {c.a}");
            return value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, string description)
        {
            Section = section;
            Key = key;
            Description = description;
        }

        public string Section { get; }

        public string Key { get; }

        public string Description { get; }

        public abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigEntry(string section, string key, string description) : base(section, key, description)
        {
        }

        /// <summary>
        /// Setting Value neither raises a change event nor saves the file in this stub; BepInEx
        /// saves on each set by default.
        /// </summary>
        public T Value { get; set; }

        public override object BoxedValue => Value;
    }
}
