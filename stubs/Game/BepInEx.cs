// Stand-in for BepInEx: plugin attributes, the plugin base class and a plain chainloader that
// finds plugins in a folder, orders them by BepInDependency and refuses those missing a hard one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public IEnumerable<BepInDependency> Dependencies { get; internal set; }
        public string Location { get; internal set; }
        internal Type type;
    }

    /// <summary>
    /// Unlike BepInEx's BaseUnityPlugin, this one gives plugins no Logger or Config.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>Set by the chainloader before the plugin is added (and so before Awake).</summary>
        public PluginInfo Info => Bootstrap.Chainloader.Loading ?? info;
        internal PluginInfo info;
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        internal static PluginInfo Loading;
        private static GameObject manager;

        /// <summary>
        /// Finds every plugin class in the folder's DLLs, orders them by their dependencies, refuses
        /// those whose hard dependency is missing, and adds each to the manager object (Awake runs).
        /// </summary>
        public static void LoadPlugins(string folder)
        {
            PluginInfos.Clear();
            var found = new Dictionary<string, PluginInfo>();
            // Only DLLs directly in the folder are searched here, while BepInEx also searches its
            // subfolders.
            foreach (var path in Directory.GetFiles(folder, "*.dll").OrderBy(p => p, StringComparer.Ordinal))
            {
                foreach (var type in PluginTypes(path))
                {
                    var meta = type.GetCustomAttribute<BepInPlugin>();
                    // A GUID found twice keeps the type from the last file in ordinal order here,
                    // whereas BepInEx keeps the one with the highest version.
                    found[meta.GUID] = new PluginInfo
                    {
                        Metadata = meta,
                        Dependencies = type.GetCustomAttributes<BepInDependency>().ToList(),
                        Location = path,
                        type = type
                    };
                }
            }

            var order = new List<PluginInfo>();
            var refused = new HashSet<string>();
            foreach (var guid in found.Keys.OrderBy(g => g, StringComparer.Ordinal))
                Visit(guid, found, order, refused, new HashSet<string>());

            if (!manager)
            {
                manager = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(manager);
            }
            foreach (var info in order)
            {
                Loading = info;
                try
                {
                    ((BaseUnityPlugin)manager.AddComponent(info.type)).info = info;
                    // A plugin enters PluginInfos here only once its Awake has returned, so during
                    // Awake it cannot find itself there; BepInEx adds it before calling
                    // AddComponent.
                    PluginInfos[info.Metadata.GUID] = info;
                    Debug.Log($"Loaded plugin {info.Metadata.GUID} {info.Metadata.Version}");
                }
                catch (Exception e)
                {
                    Debug.LogError($"Plugin {info.Metadata.GUID} failed in Awake: {e.InnerException?.Message ?? e.Message}");
                }
                finally
                {
                    Loading = null;
                }
            }
        }

        private static bool Visit(string guid, Dictionary<string, PluginInfo> found, List<PluginInfo> order,
            HashSet<string> refused, HashSet<string> visiting)
        {
            if (!found.TryGetValue(guid, out var info) || refused.Contains(guid))
                return false;
            if (order.Contains(info) || PluginInfos.ContainsKey(guid))
                return true;
            if (!visiting.Add(guid))
                return false;
            foreach (var dep in info.Dependencies)
            {
                bool ok = PluginInfos.ContainsKey(dep.DependencyGUID) || Visit(dep.DependencyGUID, found, order, refused, visiting);
                if (!ok && (dep.Flags & BepInDependency.DependencyFlags.HardDependency) != 0)
                {
                    refused.Add(guid);
                    Debug.LogError($"Refused plugin {guid}: missing hard dependency {dep.DependencyGUID}");
                    return false;
                }
            }
            order.Add(info);
            return true;
        }

        private static IEnumerable<Type> PluginTypes(string path)
        {
            Assembly assembly;
            try
            {
                var name = AssemblyName.GetAssemblyName(path);
                assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name)
                           ?? Assembly.LoadFrom(path);
            }
            catch (BadImageFormatException)
            {
                return Enumerable.Empty<Type>();
            }
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            return types.Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t)
                                    && t.GetCustomAttribute<BepInPlugin>() != null);
        }
    }
}
