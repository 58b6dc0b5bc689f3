// The host's part, as BepInEx and the game play it, on the stand-ins of stubs/: start the plug-ins in their
// dependency order and run a frame, load a scene, spawn two camcorders and switch their blips.
using Evaisa.PeakThings;
using Evaisa.PeakThings.MonoBehaviours;
using PEAKLib.Core;
using PeakThingsCameraMaterialPatch;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

var loader = new GameObject("BepInEx");
// PeakThings queues its bundle in Awake as it is added here, before Plugin exists; the tests' Host
// adds the two the other way round.
loader.AddComponent<CorePlugin>();
loader.AddComponent<PeakThings>();
loader.AddComponent<Plugin>();
// CorePlugin loads every queued bundle in this one Update, in queue order, running each callback.
loader.BroadcastMessage("Update");

var rendererData = new UniversalRendererData { opaqueLayerMask = 1, transparentLayerMask = 1 << 4, prepassLayerMask = 1 };
// The tests expect layer 28 (0x10000000) to be added to each mask, which would print 0x10000001,
// 0x10000010 and 0x10000001.
SceneManager.LoadScene("Airport");
Console.WriteLine($"Masks after the scene load: opaque 0x{(int)rendererData.opaqueLayerMask:X8}, " +
    $"transparent 0x{(int)rendererData.transparentLayerMask:X8}, prepass 0x{(int)rendererData.prepassLayerMask:X8}");

var textures = new List<Texture>();
// Numbers the render textures by spawn order, so each screen should show its own: #1, then #2.
string Label(Texture texture) => textures.Contains(texture) ? $"texture #{textures.IndexOf(texture) + 1}" : "another texture";
// Blips have no renderer; the tint lives on the material of the blip's parent.
Color Tint(Component blip) => blip.transform.parent.GetComponent<Renderer>().material.GetColor("_Tint");
for (int number = 1; number <= 2; number++)
{
    var camera = UnityEngine.Object.Instantiate(PeakThings.Instance.prefabs["CamcorderItem"]);
    // The copy is inactive like the prefab, so Awake and OnEnable run only here.
    camera.SetActive(true);
    Console.WriteLine($"Camcorder {number}:");
    foreach (var renderer in camera.GetComponentsInChildren<Renderer>())
        Console.WriteLine($"  {renderer.name}: {string.Join(", ", renderer.materials.Select(m => m.name))}");

    // Child 3 is Sphere - Camera - Bottom, and its child 1 is Body.
    var body = camera.transform.GetChild(3).GetChild(1);
    var shown = body.GetChild(4).GetChild(2).GetComponent<Renderer>().material.GetTexture("_MainTex");
    var target = camera.GetComponent<VideoCamera>().m_camera.targetTexture;
    textures.Add(target);
    Console.WriteLine($"  Camera Screen shows {Label(shown)}; its camera renders to {Label(target)}");

    var lamp = body.GetChild(4).GetChild(0).GetChild(0).GetChild(0).gameObject;
    // The tests expect white while the lamp is off and white times 20 while it is on.
    lamp.SetActive(false);
    Console.WriteLine($"  Record Lamp off: tint {Tint(lamp.transform)}");
    lamp.SetActive(true);
    Console.WriteLine($"  Record Lamp on: tint {Tint(lamp.transform)}");

    var findMe = body.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetComponent<Light>();
    foreach (var on in new[] { true, false })
    {
        // Toggling enabled sends no message; the tint follows at the next Update broadcast.
        findMe.enabled = on;
        camera.BroadcastMessage("Update");
        Console.WriteLine($"  Findme light {(on ? "on" : "off")}: tint {Tint(findMe)}");
    }
}
