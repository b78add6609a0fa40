/*
 * Stand-in for the BepInEx loader's plug-in API: the plug-in base class, its attributes, a logger
 * that prints with level and source, and a config file in the plain "[Section] / key = value"
 * format that is read on start and written back with every bound entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public BepInDependency(string dependencyGuid, DependencyFlags flags = DependencyFlags.HardDependency)
        {
            DependencyGUID = dependencyGuid;
            Flags = flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public static class Paths
    {
        // The loader sets this to <game folder>/BepInEx/config before it starts any plug-in.
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        internal string Section, Key, Description;
        internal abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// Setting Value here only stores it, whereas in BepInEx it also raises SettingChanged and
        /// saves the file.
        /// </summary>
        public T Value { get; set; }
        internal override object BoxedValue => Value;
    }

    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _read = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath)
        {
            _path = configPath;
            if (!File.Exists(configPath))
            {
                return;
            }
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                }
                else if (!line.StartsWith("#") && eq > 0)
                {
                    _read[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        // A value already in the file wins over the default; the file is then written with every
        // bound entry, so a first start leaves the defaults there for the user to edit.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Section = section, Key = key, Description = description, Value = defaultValue };
            if (_read.TryGetValue(section + "\n" + key, out string text))
            {
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            // Binding the same section and key again here drops the old entry and returns a fresh
            // one, unlike BepInEx, which hands back the entry already bound.
            _entries.RemoveAll(e => e.Section == section && e.Key == key);
            _entries.Add(entry);
            Save();
            return entry;
        }

        private void Save()
        {
            var lines = new List<string>();
            // Only bound entries are written, so a key read from the file but never bound is lost
            // on the next save, whereas BepInEx writes such orphaned entries back.
            foreach (var group in _entries.GroupBy(e => e.Section))
            {
                lines.Add($"[{group.Key}]");
                foreach (var e in group)
                {
                    lines.Add("");
                    lines.Add("## " + e.Description);
                    lines.Add($"{e.Key} = {Convert.ToString(e.BoxedValue, CultureInfo.InvariantCulture)}");
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllLines(_path, lines);
        }
    }
}
