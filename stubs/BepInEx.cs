// Stand-in for the BepInEx mod loader's plug-in base and attributes, not the loader.
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    /// <summary>
    /// Ignores the GUID and version, which BepInEx's attribute also exposes.
    /// </summary>
    public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;

    public string Name { get; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency : Attribute
{
    public BepInDependency(string DependencyGUID) { }
}

public class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin() => Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);

    protected ManualLogSource Logger { get; }
}
