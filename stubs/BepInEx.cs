// Stand-in for the BepInEx plug-in loader, which can't be had here: the plug-in attribute, the base
// class with its settings file and log, and the UnpatchSelf that the loader's Harmony has.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The Version argument is dropped in this stub, while the BepInEx attribute keeps it as a
        /// Version property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), string> _fileValues = new Dictionary<(string, string), string>();
        private readonly Dictionary<(string, string), object> _entries = new Dictionary<(string, string), object>();

        // Reads "[Section]" and "Key = Value" lines; "#" lines are comments.
        public ConfigFile(string path)
        {
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (!line.StartsWith("#") && eq > 0) _fileValues[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        // Binding a setting again returns the same entry, so a host reaches the plug-in's setting.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (_entries.TryGetValue((section, key), out object bound)) return (ConfigEntry<T>)bound;
            ConfigEntry<T> entry = new ConfigEntry<T>();
            // This stub never writes the .cfg file, whereas BepInEx by default saves the file when
            // a setting is bound or changed.
            entry.Value = _fileValues.TryGetValue((section, key), out string text) ? (T)Convert.ChangeType(text, typeof(T)) : defaultValue;
            _entries[(section, key)] = entry;
            return entry;
        }
    }

    public class ConfigEntry<T>
    {
        private T _value;

        public event EventHandler SettingChanged;

        public T Value
        {
            get { return _value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string name)
    {
        public void LogInfo(object data) => Console.WriteLine("[Info   :" + name + "] " + data);
        public void LogWarning(object data) => Console.WriteLine("[Warning:" + name + "] " + data);
    }
}

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
