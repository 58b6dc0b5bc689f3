/*
 * Wires the camera mod together on Awake: an asset bundle callback fills a static dictionary with
 * seven materials, Harmony applies the CameraPatcher postfix, and each scene load adds layer 28 to
 * every URP renderer's masks. Once the materials exist, the CamcorderItem prefab is patched,
 * either at once or from a bundle-load handler that waits for it. Patching swaps each material by
 * its cleaned name, rebuilds the item's extra renderer list, adds helper components and attaches
 * blip controllers found by fixed child indices. The postfix reads the same dictionary through
 * GetScreenMaterial, so it depends on the bundle having loaded.
 */
using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using PEAKLib.Core;
using Peak;
using pworld.Scripts.Extensions;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

namespace PeakThingsCameraMaterialPatch;

[BepInDependency("com.github.PEAKModding.PEAKLib.Core")]
[BepInDependency("evaisa.PeakThings")]
[BepInPlugin(Id, "PeakThingsCameraMaterialPatch", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Serves both as the BepInPlugin id and as the Harmony instance id.
    /// </summary>
    public const string Id = $"com.github.BrivoZa.PeakThingsCameraMaterialPatch";

    public static string Name => "PeakThingsCameraMaterialPatch";
    public static string Version => "1.0.0";

    /// <summary>
    /// Stays null until Awake runs, so logging from static code before then would throw.
    /// </summary>
    internal static ManualLogSource Log { get; private set; } = null;

    /// <summary>
    /// Throws KeyNotFoundException until LoadCameraFixMaterials has added "_ScreenMat"; the
    /// CameraPatcher postfix reads it for each new render texture.
    /// </summary>
    public static Material GetScreenMaterial => _newCameraMaterialList["_ScreenMat"];
    
    /// <summary>
    /// Keys are material names as they appear on the prefab renderers once CleanedName is applied,
    /// plus "_ScreenMat", which the viewfinder code reads by direct lookup.
    /// </summary>
    private static Dictionary<string, Material> _newCameraMaterialList = new Dictionary<string, Material>();

    void Awake()
    {
        Log = Logger;
        // The callback may run after Awake returns, so the dictionary can still be empty when the
        // next lines execute.
        BundleLoader.LoadBundleWithName(this, "camerafix.peakbundle", LoadCameraFixMaterials);
        // Applies only the patches declared on CameraPatcher, not every patch in the assembly.
        new Harmony(Id).PatchAll(typeof(PeakThingsCameraMaterialPatch.Patchers.CameraPatcher));
        // Subscribed for the plugin's lifetime, so the mask update repeats after every scene load.
        SceneManager.sceneLoaded += UpdateLayers;
        Log.LogInfo($"Plugin {Name} is loaded!");
    }

    void UpdateLayers(Scene scene, LoadSceneMode mode)
    {
        // Also returns loaded assets that are not in any scene, which covers renderer data
        // referenced only by pipeline assets.
        var renderers = Resources.FindObjectsOfTypeAll<UniversalRendererData>();
        foreach (var r in renderers)
        {
            // Each mask gains bit 28 only when it is missing, so repeated scene loads change
            // nothing; a mask of 0 becomes 1 << 28 = 268435456.
            if ((r.opaqueLayerMask & (1<<28)) == 0)
            {
                r.opaqueLayerMask = r.opaqueLayerMask | (1 << 28);
            }
            if ((r.transparentLayerMask & (1<<28)) == 0)
            {
                r.transparentLayerMask = r.transparentLayerMask | (1 << 28);
            }
            
            // The prepass mask gets the same bit, so objects on layer 28 are included there as
            // well as in the opaque and transparent passes.
            if ((r.prepassLayerMask & (1<<28)) == 0)
            {
                r.prepassLayerMask = r.prepassLayerMask | (1 << 28);
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void SetLayerRecursively(Transform transform, int layer)
    {
        transform.gameObject.layer = layer;
        foreach (Transform child in transform) {
            SetLayerRecursively(child, layer);
        }
    }
    

    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so this callback must run only once per process.
    /// </summary>
    void LoadCameraFixMaterials(PeakBundle cameraFixBundle)
    {
        // Each key is a prefab material name after cleaning, and the value is the replacement
        // asset from the bundle.
        _newCameraMaterialList.Add("Mat.3", LoadMaterial(cameraFixBundle, "NewCameraBody.mat"));
        _newCameraMaterialList.Add("Mat.2", LoadMaterial(cameraFixBundle, "NewCameraFrame.mat"));
        _newCameraMaterialList.Add("Mat.5", LoadMaterial(cameraFixBundle, "NewCameraRecord.mat"));
        _newCameraMaterialList.Add("Mat", LoadMaterial(cameraFixBundle, "NewCameraLens.mat"));
        _newCameraMaterialList.Add("Mat.4", LoadMaterial(cameraFixBundle, "NewCameraFlash.mat"));
        _newCameraMaterialList.Add("FindMeLight", LoadMaterial(cameraFixBundle, "NewCameraFindMe.mat"));
        _newCameraMaterialList.Add("_ScreenMat", LoadMaterial(cameraFixBundle, "NewCameraViewfinder.mat"));
        
        // Reports 7 once every Add has succeeded.
        Log.LogInfo($"Loaded {_newCameraMaterialList.Count} materials.");

        // The prefab may not be registered yet when our bundle finishes; in that case retry on
        // every later bundle load until it is.
        if (Evaisa.PeakThings.PeakThings.Instance.prefabs.TryGetValue("CamcorderItem", out var prefab) && prefab is not null)
        {
            Log.LogInfo("Replacing the prefab's material RIGHT NOW!");
            ReplaceCameraMaterials(prefab);
        }
        else
        {
            Log.LogInfo("Waiting for the prefab to load...");
            // The handler removes itself once it has patched the prefab, so that runs only once.
            Action<PeakBundle> handler = null;
            // The variable is declared before the assignment so the delegate can capture itself
            // and unsubscribe; until the prefab appears, every bundle load re-runs the check.
            handler = delegate(PeakBundle bundle)
            {
                if (Evaisa.PeakThings.PeakThings.Instance.prefabs.TryGetValue("CamcorderItem", out prefab) && prefab is not null)
                {
                    Log.LogInfo("Replacing the prefab's material RIGHT NOW!");
                    ReplaceCameraMaterials(prefab);
                    BundleLoader.OnBundleLoaded -= handler;
                }
            };
            BundleLoader.OnBundleLoaded += handler;
        }
    }

    public static string CleanedName(string dirtyString)
    {
        // Removes every occurrence of each suffix, then trims, so "Mat.3 (Instance)" becomes
        // "Mat.3".
        return dirtyString.Replace("(Clone)", "").Replace("(Instanced)", "").Replace("(Instance)", "").Trim();
    }

    /// <summary>
    /// Requires an Item component on the root, since item is dereferenced inside the loop, and a
    /// hierarchy that matches each fixed child index used below.
    /// </summary>
    void ReplaceCameraMaterials(GameObject camera)
    {
        Item item = camera.GetComponent<Item>();
        HashSet<Renderer> addtlRenderers = new HashSet<Renderer>();
        // The default overload skips inactive children, so their renderers keep their original
        // materials.
        var renderers = camera.GetComponentsInChildren<Renderer>();

        foreach (var renderer in renderers)
        {
            // Unity's materials getter returns per-renderer instances whose names carry the
            // "(Instance)" suffix, which CleanedName strips; the changes only apply when the array
            // is written back.
            var materials = renderer.materials;

            for (int i = 0, len = materials.Length; i < len; i++)
            {
                var material = materials[i];

                var cleanedString = CleanedName(material.name);
                if (_newCameraMaterialList.TryGetValue(cleanedString, out var newMat))
                {
                    // Each slot gets its own copy, so the shared dictionary asset is never edited
                    // through a renderer.
                    materials[i] = UnityEngine.Object.Instantiate(newMat);
                }
                else
                {
                    // The slot keeps its current material, and one warning is logged for each
                    // unmatched slot.
                    Log.LogWarning($"Can't find material '{cleanedString}' in camera materials list. Skipping...");
                }
            }

            // Copied into a List because SetMaterials takes that type.
            var materialList = new List<Material>(materials.Length);
            foreach (var mat in materials)
            {
                materialList.Add(mat);
            }

            renderer.SetMaterials(materialList);

            // Collects mesh and skinned renderers except the item's main renderer and any named
            // "Hand"; the HashSet ignores duplicates.
            if (item.mainRenderer != renderer && renderer.name != "Hand" && (renderer is MeshRenderer || renderer is SkinnedMeshRenderer))
            {
                addtlRenderers.Add(renderer);
            }
        }


        var addtlRendererArray = new Renderer[addtlRenderers.Count];
        int index = 0;
        foreach (var addtlRenderer in addtlRenderers)
        {
            addtlRendererArray[index] = addtlRenderer;
            index++;
        }
        // Replaces whatever the prefab's addtlRenderers array held before.
        item.addtlRenderers = addtlRendererArray;


        // AddComponent always adds a new instance, so running this twice on one prefab would give
        // two of each component.
        camera.AddComponent<PhotonCleanupHelper>();

        var optimizer = camera.AddComponent<ItemOptimizer>();
        optimizer.item = item;

        if (_newCameraMaterialList.TryGetValue("_ScreenMat", out var newScreenMat))
        {
            // GetChild throws if any index is out of range, so a changed prefab hierarchy stops
            // the method here.
            camera.transform.GetChild(3)   // Sphere - Camera - Bottom
                .GetChild(1)               // Sphere - Camera - Bottom - Body
                .GetChild(4)               // Sphere - Camera - Bottom - Body - Display Ring
                .GetChild(2)               // Sphere - Camera - Bottom - Body - Display Ring - Camera Screen
                .GetComponent<Renderer>()
                .material = UnityEngine.Object.Instantiate(newScreenMat);
        }

        // GetOrAddComponent reuses an existing controller instead of stacking another.
        var recordLightBlips = camera.transform.GetChild(3)   // Sphere - Camera - Bottom
            .GetChild(1)               // Sphere - Camera - Bottom - Body
            .GetChild(4)                     // Sphere - Camera - Bottom - Body - Display Ring
            .GetChild(0)                     // Sphere - Camera - Bottom - Body - Display Ring - Vinettes
            .GetChild(0)                     // Sphere - Camera - Bottom - Body - Display Ring - Vinettes - Item Parent (Container)
            .GetChild(0)                     // Sphere - Camera - Bottom - Body - Display Ring - Vinettes - Item Parent (Container) - Record Lamp
            .gameObject
            .GetOrAddComponent<PeakThingsCameraMaterialPatch.Behaviour.CameraBlipsController>();
        
        // The tinted renderer is the lamp's parent, so showing or hiding the lamp object fires
        // OnEnable or OnDisable and changes the parent's glow.
        recordLightBlips.RendererToLightUp = recordLightBlips.transform.parent.GetComponent<Renderer>();

        var batteryLightBlips = camera.transform.GetChild(3)   // Sphere - Camera - Bottom
            .GetChild(1)               // Sphere - Camera - Bottom - Body
            .GetChild(0)               // Sphere - Camera - Bottom - Light Blips
            .GetChild(0)               // Sphere - Camera - Bottom - Light Blips - Blip Container
            .GetChild(0)               // Sphere - Camera - Bottom - Light Blips - Blip Container - Blip 
            .gameObject
            .GetOrAddComponent<PeakThingsCameraMaterialPatch.Behaviour.CameraBlipsController>();
        
        // Same arrangement as the record lamp: the blip's parent renderer is tinted when the blip
        // object is enabled or disabled.
        batteryLightBlips.RendererToLightUp = batteryLightBlips.transform.parent.GetComponent<Renderer>();
        
        var findMeBlips = camera.transform.GetChild(3)   // Sphere - Camera - Bottom
            .GetChild(1)               // Sphere - Camera - Bottom - Body
            .GetChild(0)               // Sphere - Camera - Bottom - Light Blips
            .GetChild(1)               // Sphere - Camera - Bottom - Light Blips - Findme
            .GetChild(0)               // Sphere - Camera - Bottom - Light Blips - Findme - Container 
            .GetChild(0)               // Sphere - Camera - Bottom - Light Blips - Findme - Container - Blip
            .gameObject
            .GetOrAddComponent<PeakThingsCameraMaterialPatch.Behaviour.FindMeBlipsController>();
        
        findMeBlips.RendererToLightUp = findMeBlips.transform.parent.GetComponent<Renderer>();
        // The Light comes from the blip object itself; without one, lightToCheck is null and the
        // controller's Update would throw.
        findMeBlips.lightToCheck = findMeBlips.GetComponent<Light>();
    }

    Material LoadMaterial(PeakBundle bundle, string matName)
    {
        // The bundle asset is returned and stored as is; callers instantiate copies before putting
        // them on renderers.
        var mat = bundle.LoadAsset<Material>(matName);
        Log.LogInfo($"Loaded material {matName}.");
        // Reassigns the shader by looking up its name among the game's loaded shaders, so the
        // material uses that shader rather than the bundle's copy.
        mat.shader = Shader.Find(mat.shader.name);
        return mat;
    }

}
