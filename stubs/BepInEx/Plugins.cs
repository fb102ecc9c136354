// Stand-in for the BepInEx mod loader's plug-in side: attributes, BaseUnityPlugin, PluginInfo, Paths.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            System.Version parsed;
            this.Version = System.Version.TryParse(Version, out parsed) ? parsed : null;
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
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

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public class PluginInfo
    {
        internal PluginInfo(BepInPlugin metadata, Type type)
        {
            Metadata = metadata;
            Type = type;
            Dependencies = type.GetCustomAttributes(typeof(BepInDependency), true).Cast<BepInDependency>().ToList();
        }

        public BepInPlugin Metadata { get; }
        public IEnumerable<BepInDependency> Dependencies { get; }
        internal Type Type { get; }

        public override string ToString() { return Metadata.Name + " " + Metadata.Version; }
    }

    public static class Paths
    {
        private static string configPath;

        // Where plug-ins' .cfg files go; by default BepInEx/config under the current directory.
        public static string ConfigPath
        {
            get { return configPath ?? Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"); }
            // Any code may set the path here; in BepInEx the setter is private and the loader
            // fills it in.
            set { configPath = value; }
        }
    }

    // A plug-in's main class. Its Config and Logger exist before its Awake runs.
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin), false);
            // A plug-in class without a BepInPlugin attribute fails here with a
            // NullReferenceException; BepInEx checks for the attribute and throws an
            // InvalidOperationException instead.
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}
