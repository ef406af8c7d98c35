// Stand-in for BepInEx, the game's plugin loader. It is not BepInEx: it holds only what the plugin
// and the game start call (the plugin attributes, BaseUnityPlugin, config files, log sources, the
// paths and a chainloader), written from those calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID) => this.DependencyGUID = DependencyGUID;
        public string DependencyGUID { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>
        /// The log source and config file are named from the plugin's own BepInPlugin attribute.
        /// </summary>
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }
    }

    public static class Paths
    {
        /// <summary>
        /// The game folder's BepInEx folder; the chainloader points it at the started game.
        /// </summary>
        public static string BepInExRootPath { get; internal set; } = Path.Combine(AppContext.BaseDirectory, "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
        public static string PluginPath => Path.Combine(BepInExRootPath, "plugins");
        internal static string LogPath => Path.Combine(BepInExRootPath, "LogOutput.log");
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

        /// <summary>
        /// Each line goes to the console and to BepInEx/LogOutput.log.
        /// </summary>
        private void Log(string level, object data)
        {
            string line = $"[{level,-7}:{SourceName}] {data}";
            Console.WriteLine(line);
            Directory.CreateDirectory(Paths.BepInExRootPath);
            File.AppendAllText(Paths.LogPath, line + Environment.NewLine);
        }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T>
    {
        internal ConfigEntry(T value) => Value = value;
        public T Value { get; }
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string, string), string> stored = new Dictionary<(string, string), string>();
        private readonly List<(string Section, string Key, string Description, string Default, string Value)> bound = new List<(string, string, string, string, string)>();

        /// <summary>
        /// Reads the "[Section]" and "Key = Value" lines of an existing file; '#' lines are comments.
        /// </summary>
        public ConfigFile(string configPath)
        {
            path = configPath;
            string section = "";
            if (!File.Exists(path)) return;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && equals > 0) stored[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }

        /// <summary>
        /// Takes the file's value when it parses (enums by name or number), else the default, and
        /// writes the file with every setting bound so far.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = defaultValue;
            if (stored.TryGetValue((section, key), out string text))
            {
                try { value = (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text, true) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)); }
                catch (Exception) { }
            }
            bound.Add((section, key, description, Convert.ToString(defaultValue, CultureInfo.InvariantCulture), Convert.ToString(value, CultureInfo.InvariantCulture)));
            var file = new StringBuilder();
            foreach (var group in bound.GroupBy(e => e.Section))
            {
                file.Append('[').Append(group.Key).AppendLine("]").AppendLine();
                foreach (var e in group)
                    file.AppendLine("## " + e.Description).AppendLine("# Default value: " + e.Default).AppendLine(e.Key + " = " + e.Value).AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, file.ToString());
            return new ConfigEntry<T>(value);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        /// <summary>
        /// The one object that holds every loaded plugin as a component.
        /// </summary>
        public static GameObject ManagerObject { get; private set; }

        /// <summary>
        /// Points the paths at the game folder's BepInEx folder and starts a fresh log there.
        /// </summary>
        public static void Initialize(string gameFolder)
        {
            Paths.BepInExRootPath = Path.Combine(gameFolder, "BepInEx");
            Directory.CreateDirectory(Paths.PluginPath);
            File.WriteAllText(Paths.LogPath, "");
        }

        /// <summary>
        /// Finds the plugin types here (Jotunn) and in each DLL under BepInEx/plugins, and adds each
        /// one whose dependencies are loaded; a plugin with a missing dependency is not loaded.
        /// </summary>
        public static void Start()
        {
            List<Type> pending = typeof(Chainloader).Assembly.GetTypes()
                .Concat(Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories).SelectMany(f => Assembly.LoadFrom(f).GetTypes()))
                .Where(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && t.GetCustomAttribute<BepInPlugin>() != null).ToList();
            ManagerObject = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            var loaded = new HashSet<string>();
            for (bool progress = true; progress;)
            {
                progress = false;
                foreach (Type type in pending.ToArray())
                {
                    if (!type.GetCustomAttributes<BepInDependency>().All(d => loaded.Contains(d.DependencyGUID))) continue;
                    BepInPlugin info = type.GetCustomAttribute<BepInPlugin>();
                    Log.LogInfo($"Loading [{info.Name} {info.Version}]");
                    ManagerObject.AddComponent(type);
                    loaded.Add(info.GUID);
                    pending.Remove(type);
                    progress = true;
                }
            }
            foreach (Type type in pending)
                Log.LogError($"Could not load [{type.GetCustomAttribute<BepInPlugin>().Name}]: missing dependency.");
            Log.LogInfo($"Chainloader startup complete; {loaded.Count} plugins loaded.");
        }
    }
}
