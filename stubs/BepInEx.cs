// Stand-in for the BepInEx plug-in loader: only what is called. The host fills PluginInfos and adds the plug-in.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BepInEx {
    /// <summary>
    /// Keeps only the name, dropping guid and version, which the real attribute exposes as GUID and
    /// Version.
    /// </summary>
    public class BepInPlugin : Attribute {
        public string Name { get; }
        public BepInPlugin(string guid, string name, string version) { Name = name; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        /// <summary>
        /// Both arguments are discarded here, while the real attribute keeps them as DependencyGUID
        /// and Flags.
        /// </summary>
        public BepInDependency(string guid, DependencyFlags flags) { }
    }

    public class PluginInfo { public string Location; }

    public class ManualLogSource {
        readonly string source;
        public ManualLogSource(string source) { this.source = source; }
        public void LogInfo(object data) { Console.WriteLine("[Info   :" + source + "] " + data); }
        public void LogWarning(object data) { Console.WriteLine("[Warning:" + source + "] " + data); }
        public void LogError(object data) { Console.WriteLine("[Error  :" + source + "] " + data); }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour {
        protected ManualLogSource Logger { get; }
        protected PluginInfo Info { get; }
        protected BaseUnityPlugin() {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
            Info = new PluginInfo { Location = GetType().Assembly.Location };
        }
    }
}

namespace BepInEx.Bootstrap {
    public static class Chainloader {
        public static readonly Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();
    }
}
