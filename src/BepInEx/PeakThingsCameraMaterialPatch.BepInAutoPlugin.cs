/*
 * Declares a class-only marker attribute with optional id, name and version;
 * Conditional("CodeGeneration") keeps its uses out of compiled output.
 */
#pragma warning disable CS0436

namespace BepInEx
{
    [global::System.AttributeUsage(global::System.AttributeTargets.Class, Inherited = false, AllowMultiple = false), global::System.Diagnostics.Conditional("CodeGeneration")]
    sealed class BepInAutoPluginAttribute : global::System.Attribute
    {
        public BepInAutoPluginAttribute(string id = null, string name = null, string version = null) { }
    }
}
