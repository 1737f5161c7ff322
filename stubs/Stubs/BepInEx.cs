// Stand-in for the BepInEx loader (BepInEx, BepInEx.Unity.IL2CPP): the plug-in attribute, the
// plug-in folder that the host sets, and BasePlugin with Load and AddComponent.
using System;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    public static class Paths
    {
        public static string PluginPath = "";
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public abstract void Load();

        /// <summary>A new GameObject, kept alive, with T added; T must be registered with ClassInjector.</summary>
        public T AddComponent<T>() where T : Component
        {
            if (!ClassInjector.Registered.Contains(typeof(T)))
                throw new InvalidOperationException(typeof(T).Name + " is not registered in Il2Cpp");
            return new GameObject(typeof(T).Name) { hideFlags = HideFlags.DontSave }.AddComponent<T>();
        }
    }
}
