// Small working replacement for PEAKLib.Core's bundle loading: bundles asked for are queued, and CorePlugin loads
// them in its Update, in the order asked, as the real library finishes its asynchronous loads.
using BepInEx;
using BepInEx.Logging;
using UnityEngine;

namespace PEAKLib.Core;

public static class BundleLoader
{
    static readonly Queue<(string Path, Action<PeakBundle> OnLoaded)> Pending = new();

    public static event Action<PeakBundle> OnBundleLoaded;

    // Queues every file of that name under the plug-in assembly's folder.
    public static void LoadBundleWithName(BaseUnityPlugin plugin, string fileName, Action<PeakBundle> onLoaded)
    {
        var folder = Path.GetDirectoryName(plugin.GetType().Assembly.Location);
        foreach (var path in Directory.GetFiles(folder, fileName, SearchOption.AllDirectories))
            Pending.Enqueue((path, onLoaded));
    }

    internal static void LoadPending(ManualLogSource log)
    {
        while (Pending.TryDequeue(out var next))
        {
            var assetBundle = AssetBundle.LoadFromFile(next.Path);
            if (assetBundle == null)
            {
                log.LogError($"Could not load bundle {next.Path}");
                continue;
            }
            var bundle = new PeakBundle(assetBundle);
            next.OnLoaded(bundle);
            OnBundleLoaded?.Invoke(bundle);
        }
    }
}

[BepInPlugin("com.github.PEAKModding.PEAKLib.Core", "PEAKLib.Core", "1.0.0")]
public class CorePlugin : BaseUnityPlugin
{
    void Update() => BundleLoader.LoadPending(Logger);
}

public class PeakBundle(AssetBundle bundle)
{
    public T LoadAsset<T>(string name) where T : UnityEngine.Object => bundle.LoadAsset<T>(name);
}
