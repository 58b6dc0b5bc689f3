/*
 * Declares a class-only patcher marker attribute with optional id, name and version, which
 * compiles away unless the CodeGeneration symbol is defined.
 */
#pragma warning disable CS0436

namespace BepInEx.Preloader.Core.Patching
{
    [global::System.AttributeUsage(global::System.AttributeTargets.Class, Inherited = false, AllowMultiple = false), global::System.Diagnostics.Conditional("CodeGeneration")]
    sealed class PatcherAutoPluginAttribute : global::System.Attribute
    {
        public PatcherAutoPluginAttribute(string id = null, string name = null, string version = null) { }
    }
}
