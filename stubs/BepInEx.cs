// Stand-in for the BepInEx 6 IL2CPP loader, its HarmonyX fork and Il2CppInterop: just the members
// the plug-in calls. The loader creates the plug-in, which then reads its cfg and calls Load.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string GUID { get; } = guid;
        public string Name { get; } = name;
    }
}

namespace BepInEx.Bootstrap
{
    public class IL2CPPChainloader
    {
        public static IL2CPPChainloader Instance { get; } = new();
        public Dictionary<string, object> Plugins { get; } = new();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        void Write(string level, object data) => Console.WriteLine("[" + level + ":" + sourceName + "] " + data);
        public void LogInfo(object data) => Write("Info   ", data);
        public void LogError(object data) => Write("Error  ", data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value raises no SettingChanged event here, unlike BepInEx.
        /// </summary>
        public T Value { get; set; }
    }

    // Reads "[Section]" and "Key = Value" lines; a bound key keeps its entry, as in BepInEx.
    public class ConfigFile
    {
        readonly Dictionary<string, string> values = new();
        readonly Dictionary<string, object> entries = new();

        public ConfigFile(string path)
        {
            if (!File.Exists(path)) return;
            var section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line[1..^1].Trim();
                else if (!line.StartsWith("#") && line.Contains('='))
                    values[section + "." + line[..line.IndexOf('=')].Trim()] = line[(line.IndexOf('=') + 1)..].Trim();
            }
        }

        /// <summary>
        /// The description is ignored and nothing is ever written back to the cfg, unlike BepInEx,
        /// which keeps descriptions and saves the file when a setting is bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var id = section + "." + key;
            if (entries.TryGetValue(id, out var bound)) return (ConfigEntry<T>)bound;
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (values.TryGetValue(id, out var text))
                entry.Value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true)
                    : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            entries[id] = entry;
            return entry;
        }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    using BepInEx.Configuration;
    using BepInEx.Logging;

    public abstract class BasePlugin
    {
        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        // What the loader does before Load: a log source and the cfg named by the plug-in's GUID.
        protected BasePlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public abstract void Load();

        public T AddComponent<T>() where T : Component, new() => new GameObject { name = typeof(T).Name }.AddComponent<T>();
    }
}

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace HarmonyLib
{
    // HarmonyX's static CreateAndPatchAll, which Lib.Harmony lacks.
    public static class HarmonyXExtensions
    {
        extension(Harmony)
        {
            public static Harmony CreateAndPatchAll(Type type, string id = null)
            {
                var harmony = new Harmony(id ?? "harmony-auto-" + Guid.NewGuid());
                harmony.CreateClassProcessor(type).Patch();
                return harmony;
            }
        }
    }
}
