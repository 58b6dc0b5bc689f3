using Evaisa.PeakThings;
using Evaisa.PeakThings.MonoBehaviours;
using HarmonyLib;
using Peak;
using PEAKLib.Core;
using PeakThingsCameraMaterialPatch.Behaviour;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Xunit;

namespace PeakThingsCameraMaterialPatch.Tests;

// The host's part, once per process (the plug-in fills its material list once): the plug-in starts before the
// other mod's, so its bundle loads first and it patches the prefab when the other mod's bundle loads.
public class Host
{
    public readonly StringWriter Log = new();
    public readonly GameObject Loader = new("BepInEx");

    public Host()
    {
        // Set before the plug-ins are added, so lines they log while being added and updated land
        // in Log.
        Console.SetOut(Log);
        Loader.AddComponent<CorePlugin>();
        Loader.AddComponent<Plugin>();
        Loader.AddComponent<PeakThings>();
        Loader.BroadcastMessage("Update");
    }
}

/// <summary>
/// xUnit builds a new PluginTests for each test but passes every one of them the same Host.
/// </summary>
public class PluginTests(Host host) : IClassFixture<Host>
{
    /// <summary>
    /// The entry exists only after the Host's Update has loaded PeakThings' bundle.
    /// </summary>
    static GameObject Prefab => PeakThings.Instance.prefabs["CamcorderItem"];

    /// <summary>
    /// Follows child indices from the root: (3, 1, 4, 2) goes Sphere - Camera - Bottom, Body,
    /// Display Ring, Camera Screen.
    /// </summary>
    static GameObject Child(GameObject root, params int[] path) => path.Aggregate(root.transform, (t, i) => t.GetChild(i)).gameObject;

    static GameObject Spawn()
    {
        var camera = UnityEngine.Object.Instantiate(Prefab);
        camera.SetActive(true);
        return camera;
    }

    static Color Tint(GameObject blip) => blip.transform.parent.GetComponent<Renderer>().material.GetColor("_Tint");

    [Fact]
    public void StartLogsAndPatchesTheVideoCamera()
    {
        Assert.Contains("[Info   :PeakThingsCameraMaterialPatch] Plugin PeakThingsCameraMaterialPatch is loaded!", host.Log.ToString());
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(VideoCamera), "CreateRenderTexture")).Postfixes);
    }

    [Fact]
    public void BundleMaterialsAreBoundToTheLoadedShaders()
    {
        Assert.Contains("Loaded 7 materials.", host.Log.ToString());
        Assert.Equal("NewCameraViewfinder", Plugin.GetScreenMaterial.name);
        // Shader.Find gives the game's one instance per name, not the bundle's own shader object,
        // so this shows that the material was rebound.
        Assert.Same(Shader.Find("Standard"), Plugin.GetScreenMaterial.shader);
    }

    [Fact]
    public void PrefabGetsBundleMaterialsExtraRenderersAndControllers()
    {
        var renderers = Prefab.GetComponentsInChildren<Renderer>();
        // Reading material gives an instance with a suffix on its name, which CleanedName drops.
        string Shown(string name) => Plugin.CleanedName(renderers.Single(r => r.name == name).material.name);
        Assert.Equal("NewCameraBody", Shown("Sphere - Camera - Bottom"));
        Assert.Equal("NewCameraFindMe", Shown("Container"));
        Assert.Equal("NewCameraViewfinder", Shown("Camera Screen"));
        Assert.All(renderers.Where(r => r.name != "Hand"), r => Assert.Same(Shader.Find("Standard"), r.material.shader));
        // An unknown material is warned about and kept.
        Assert.Equal("Skin", Shown("Hand"));
        Assert.Contains("[Warning:PeakThingsCameraMaterialPatch] Can't find material 'Skin'", host.Log.ToString());

        var item = Prefab.GetComponent<Item>();
        // Every renderer but the hand and the main one, in hierarchy order, since Assert.Equal
        // compares sequences item by item.
        Assert.Equal(renderers.Where(r => r.name is not ("Hand" or "Sphere - Camera - Bottom")), item.addtlRenderers);
        Assert.Single(Prefab.GetComponentsInChildren<PhotonCleanupHelper>());
        Assert.Same(item, Prefab.GetComponent<ItemOptimizer>().item);

        // The child paths lead to Record Lamp here, the plain Blip next and the Findme Blip after.
        Assert.Equal("Item Parent (Container)", Child(Prefab, 3, 1, 4, 0, 0, 0).GetComponent<CameraBlipsController>().RendererToLightUp.name);
        Assert.Equal("Blip Container", Child(Prefab, 3, 1, 0, 0, 0).GetComponent<CameraBlipsController>().RendererToLightUp.name);
        var findMe = Child(Prefab, 3, 1, 0, 1, 0, 0).GetComponent<FindMeBlipsController>();
        Assert.Equal("Container", findMe.RendererToLightUp.name);
        Assert.Same(findMe.GetComponent<Light>(), findMe.lightToCheck);
    }

    [Fact]
    public void EachSpawnedScreenShowsItsOwnCamerasTexture()
    {
        // Two copies, so one shared texture would fail the second screen.
        var cameras = new[] { Spawn(), Spawn() };
        foreach (var camera in cameras)
        {
            var screen = Child(camera, 3, 1, 4, 2).GetComponent<Renderer>().material;
            Assert.Equal("NewCameraViewfinder", Plugin.CleanedName(screen.name));
            Assert.Same(camera.GetComponent<VideoCamera>().m_camera.targetTexture, screen.GetTexture("_MainTex"));
        }
    }

    [Fact]
    public void SceneLoadAddsLayer28ToEveryMask()
    {
        var data = new UniversalRendererData { opaqueLayerMask = 1, transparentLayerMask = 2, prepassLayerMask = 1 << 28 };
        SceneManager.LoadScene("Level_1");
        // OR-ing keeps an existing bit: the prepass mask already had 1 << 28 and stays 0x10000000,
        // while 2 becomes 0x10000002.
        Assert.Equal(new[] { 1 | 1 << 28, 2 | 1 << 28, 1 << 28 }, new int[] { data.opaqueLayerMask, data.transparentLayerMask, data.prepassLayerMask });
    }

    [Fact]
    public void RecordLampTintFollowsItsActiveState()
    {
        var lamp = Child(Spawn(), 3, 1, 4, 0, 0, 0);
        Assert.Equal(Color.white * 20f, Tint(lamp));
        lamp.SetActive(false);
        Assert.Equal(Color.white, Tint(lamp));
    }

    [Fact]
    public void FindMeTintChangesOnlyWhenTheLightDoes()
    {
        var camera = Spawn();
        var blip = Child(camera, 3, 1, 0, 1, 0, 0);
        // The first Update after spawning sees the light on and sets ten times white.
        camera.BroadcastMessage("Update");
        Assert.Equal(Color.white * 10f, Tint(blip));
        // Overwriting the tint, then updating with the light unchanged, must leave three times
        // white.
        blip.transform.parent.GetComponent<Renderer>().material.SetColor("_Tint", Color.white * 3f);
        camera.BroadcastMessage("Update");
        Assert.Equal(Color.white * 3f, Tint(blip));
        // Disabling sends no message; the next Update sees the change.
        blip.GetComponent<Light>().enabled = false;
        camera.BroadcastMessage("Update");
        Assert.Equal(Color.white, Tint(blip));
    }

    [Fact]
    public void CleanedNameDropsUnitySuffixes() =>
        Assert.Equal("Mat.3", Plugin.CleanedName(" Mat.3(Clone)(Instanced) (Instance) "));

    [Fact]
    public void LaterBundleLoadsLeaveThePatchedPrefabAlone()
    {
        var before = host.Log.ToString().Length;
        // Loaded on the next Update if such a file exists; OnBundleLoaded is raised for it as for
        // any bundle.
        BundleLoader.LoadBundleWithName(PeakThings.Instance, "camerafix.peakbundle", _ => { });
        host.Loader.BroadcastMessage("Update");
        Assert.DoesNotContain("Can't find material", host.Log.ToString()[before..]);
        Assert.Single(Prefab.GetComponentsInChildren<PhotonCleanupHelper>());
        Assert.Single(Prefab.GetComponentsInChildren<ItemOptimizer>());
    }
}
