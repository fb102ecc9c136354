// Stand-in for the BepInEx mod loader's Chainloader: finds plug-ins, orders them by dependency and starts them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource log = new ManualLogSource("BepInEx");

        // Every started plug-in by GUID.
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        // Stand-in loader: starts every BepInPlugin class in the assemblies, dependencies first, each on its
        // own GameObject (named after the plug-in, DontDestroyOnLoad). Already loaded GUIDs are skipped.
        public static void Load(params Assembly[] assemblies)
        {
            var found = new Dictionary<string, PluginInfo>();
            foreach (var assembly in assemblies)
            {
                foreach (var type in TypesOf(assembly))
                {
                    if (!type.IsClass || type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) continue;
                    var metadata = (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin), false);
                    if (metadata == null) continue;
                    if (PluginInfos.ContainsKey(metadata.GUID)) continue;
                    found[metadata.GUID] = new PluginInfo(metadata, type);
                }
            }

            var order = new List<PluginInfo>();
            var visited = new HashSet<string>();
            foreach (var guid in found.Keys.OrderBy(g => g, StringComparer.Ordinal))
                Visit(guid, found, visited, order);

            foreach (var info in order)
                Start(info);
        }

        // Depth first: a plug-in's dependencies in the batch go before it (a cycle simply stops the walk).
        private static void Visit(string guid, Dictionary<string, PluginInfo> found, HashSet<string> visited, List<PluginInfo> order)
        {
            if (!visited.Add(guid)) return;
            var info = found[guid];
            foreach (var dependency in info.Dependencies)
                if (found.ContainsKey(dependency.DependencyGUID))
                    Visit(dependency.DependencyGUID, found, visited, order);
            order.Add(info);
        }

        private static void Start(PluginInfo info)
        {
            // A plug-in whose hard dependency isn't loaded is refused.
            var missing = info.Dependencies
                .Where(d => (d.Flags & BepInDependency.DependencyFlags.HardDependency) != 0 && !PluginInfos.ContainsKey(d.DependencyGUID))
                .Select(d => d.DependencyGUID).ToList();
            if (missing.Count > 0)
            {
                log.LogError("Could not load [" + info + "] because it has missing dependencies: " + string.Join(", ", missing));
                return;
            }
            log.LogInfo("Loading [" + info + "]");
            PluginInfos[info.Metadata.GUID] = info;
            GameObject holder = null;
            try
            {
                holder = new GameObject(info.Metadata.Name);
                UnityEngine.Object.DontDestroyOnLoad(holder);
                holder.AddComponent(info.Type);
            }
            catch (Exception e)
            {
                // A plug-in that fails to start counts as not loaded, so its dependents are refused too.
                PluginInfos.Remove(info.Metadata.GUID);
                if (holder) UnityEngine.Object.Destroy(holder);
                log.LogError("Error loading [" + info + "]: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e));
            }
        }

        private static IEnumerable<Type> TypesOf(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }
}
