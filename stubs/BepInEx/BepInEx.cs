// Stand-in for BepInEx, the game's mod loader: the plug-in attributes, BaseUnityPlugin with its Logger,
// Config and Info, a log source writing BepInEx's lines to standard output, and a config file reader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        /// <summary>
        /// This stub drops DependencyGUID; BepInEx uses it to load the dependency first and to skip
        /// a plug-in whose hard dependency is missing.
        /// </summary>
        public BepInDependency(string DependencyGUID)
        {
        }
    }

    public sealed class PluginInfo
    {
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var plugin = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Location = GetType().Assembly.Location };
            Logger = new ManualLogSource(plugin.Name);
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", plugin.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string bron;

        public ManualLogSource(string sourceName) => bron = sourceName;

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string niveau, object data) => System.Console.WriteLine("[" + niveau.PadRight(7) + ":" + bron + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    // Reads BepInEx's "[Section]" and "Key = Value" lines, when the file is there
    public sealed class ConfigFile
    {
        private readonly Dictionary<(string, string), string> waarden = new Dictionary<(string, string), string>();

        public ConfigFile(string configPath)
        {
            if (!File.Exists(configPath)) return;
            var sectie = "";
            foreach (var ruw in File.ReadAllLines(configPath))
            {
                var regel = ruw.Trim();
                if (regel.StartsWith("[") && regel.EndsWith("]"))
                    sectie = regel.Substring(1, regel.Length - 2).Trim();
                else if (!regel.StartsWith("#") && regel.Contains("="))
                    waarden[(sectie, regel.Substring(0, regel.IndexOf('=')).Trim())] = regel.Substring(regel.IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>
        /// Here description is ignored and nothing is written; BepInEx saves a missing key with its
        /// default and description to the file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var waarde = waarden.TryGetValue((section, key), out var tekst)
                ? (T)Convert.ChangeType(tekst, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
            return new ConfigEntry<T> { Value = waarde };
        }
    }
}
