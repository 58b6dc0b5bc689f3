// Stand-in for the other mod's plug-in: it registers a "CamcorderItem" prefab, built from its (empty placeholder)
// bundle with its children at the indices and names that the comments in Plugin.cs and CameraPatcher.cs give.
using BepInEx;
using Evaisa.PeakThings.MonoBehaviours;
using PEAKLib.Core;
using UnityEngine;

namespace Evaisa.PeakThings;

[BepInPlugin("evaisa.PeakThings", "PeakThings", "1.0.0")]
public class PeakThings : BaseUnityPlugin
{
    public static PeakThings Instance { get; private set; }

    public Dictionary<string, GameObject> prefabs = new();

    void Awake()
    {
        Instance = this;
        BundleLoader.LoadBundleWithName(this, "peakthings.peakbundle", bundle => prefabs["CamcorderItem"] = BuildCamcorder(bundle));
    }

    static GameObject BuildCamcorder(PeakBundle bundle)
    {
        GameObject Node(GameObject parent, string name, string material = null)
        {
            var node = new GameObject(name);
            node.transform.SetParent(parent?.transform);
            if (material == null) return node;
            Renderer renderer = name == "Hand" ? node.AddComponent<SkinnedMeshRenderer>() : node.AddComponent<MeshRenderer>();
            renderer.SetMaterials(new List<Material> { bundle.LoadAsset<Material>(material + ".mat") });
            return node;
        }

        var root = Node(null, "CamcorderItem");
        root.SetActive(false); // a prefab: no messages run on it
        Node(root, "Hand", "Skin");
        var cameraObject = Node(root, "Camera");
        Node(root, "Strap", "Mat.4");
        var bottom = Node(root, "Sphere - Camera - Bottom", "Mat.3");
        Node(bottom, "Strap Ring", "Mat.2");
        var body = Node(bottom, "Body", "Mat.2");
        var lightBlips = Node(body, "Light Blips");
        Node(Node(lightBlips, "Blip Container", "Mat.5"), "Blip");
        Node(Node(Node(lightBlips, "Findme"), "Container", "FindMeLight"), "Blip").AddComponent<Light>();
        Node(body, "Lens", "Mat");
        Node(body, "Flash", "Mat.4");
        Node(body, "Button", "Mat.2");
        var displayRing = Node(body, "Display Ring", "Mat.3");
        Node(Node(Node(displayRing, "Vinettes"), "Item Parent (Container)", "Mat.5"), "Record Lamp");
        Node(displayRing, "Frame", "Mat.2");
        Node(displayRing, "Camera Screen", "Mat");

        root.AddComponent<Item>().mainRenderer = bottom.GetComponent<Renderer>();
        root.AddComponent<VideoCamera>().m_camera = cameraObject.AddComponent<Camera>();
        return root;
    }
}
