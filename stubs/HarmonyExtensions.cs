// Lib.Harmony has no PatchAll(Type): this hands on to its class processor, which patches the class's annotated methods.
namespace HarmonyLib;

public static class HarmonyExtensions
{
    public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
}
