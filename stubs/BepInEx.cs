/*
 * Small working replacement for the BepInEx mod loader's API, which no registry serves: the plugin
 * attributes, BaseUnityPlugin with a Config file named after the plugin's GUID in the config
 * folder, and a Logger that writes to the console. ConfigFile.Bind returns the value stored in the
 * file, else writes the default with its description, so an edited value is what the next load
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }

        /// <summary>
        /// The Version argument is dropped here; BepInEx's attribute keeps it in a Version
        /// property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID) { }
    }

    public static class Paths
    {
        /// <summary>The folder of the plugins' config files; the loader keeps it under its own folder.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Value is read-only in this stub. In BepInEx it has a setter, and setting it can save the
        /// file.
        /// </summary>
        public T Value { get; }

        internal ConfigEntry(T value) { Value = value; }
    }

    public class ConfigFile
    {
        class Line
        {
            public string Section, Key, Description, Value;
        }

        readonly List<Line> lines = new List<Line>();

        public string ConfigFilePath { get; }

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;
            string section = "", description = null;
            foreach (var raw in File.ReadAllLines(configPath))
            {
                var text = raw.Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                    section = text.Substring(1, text.Length - 2);
                else if (text.StartsWith("## "))
                    description = text.Substring(3);
                else if (!text.StartsWith("#") && text.Contains("="))
                {
                    int eq = text.IndexOf('=');
                    lines.Add(new Line { Section = section, Key = text.Substring(0, eq).Trim(), Description = description, Value = text.Substring(eq + 1).Trim() });
                    description = null;
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var line = lines.FirstOrDefault(l => l.Section == section && l.Key == key);
            if (line != null)
                return new ConfigEntry<T>((T)Convert.ChangeType(line.Value, typeof(T), CultureInfo.InvariantCulture));
            lines.Add(new Line { Section = section, Key = key, Description = description, Value = Convert.ToString(defaultValue, CultureInfo.InvariantCulture) });
            Save();
            return new ConfigEntry<T>(defaultValue);
        }

        void Save()
        {
            var text = new StringBuilder();
            foreach (var section in lines.GroupBy(l => l.Section))
            {
                text.AppendLine("[" + section.Key + "]");
                foreach (var line in section)
                {
                    text.AppendLine();
                    if (line.Description != null) text.AppendLine("## " + line.Description);
                    text.AppendLine(line.Key + " = " + line.Value);
                }
                text.AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        /// <summary>
        /// Only LogInfo exists here, and it writes straight to the console. BepInEx's
        /// ManualLogSource hands each log level to its log listeners.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine("[Info   :" + SourceName + "] " + data);
    }
}
