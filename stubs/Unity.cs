// Stand-in for the Unity engine (UnityEngine), not the engine: only the members that the plug-in, the other
// stand-ins and the host call, behaving as Unity does where a job can see it.
using System.Collections;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal static readonly List<Object> Live = new();

    public Object() => Live.Add(this);

    public virtual string name { get; set; }

    public static T Instantiate<T>(T original) where T : Object => (T)original.Copy();

    /// <summary>
    /// Only GameObject and Material override this; Unity can instantiate any object.
    /// </summary>
    internal virtual Object Copy() => throw new NotSupportedException(GetType().Name);
}

public static class Resources
{
    /// <summary>
    /// Returns every object ever constructed, since nothing here is destroyed or unloaded.
    /// </summary>
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
}

public sealed class GameObject : Object
{
    readonly List<Component> components = new();

    public GameObject(string name)
    {
        this.name = name;
        AddComponent<Transform>();
    }

    public Transform transform => (Transform)components[0];

    public int layer { get; set; }

    public bool activeSelf { get; private set; } = true;

    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        if (value == activeSelf) return;
        if (!value) BroadcastMessage("OnDisable");
        activeSelf = value;
        if (value) Wake();
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        if (activeInHierarchy && component is MonoBehaviour behaviour) behaviour.Wake();
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    /// <summary>
    /// Includes components on inactive objects, where Unity's parameterless overload leaves
    /// inactive children out.
    /// </summary>
    public T[] GetComponentsInChildren<T>() => Tree().SelectMany(g => g.components.OfType<T>()).ToArray();

    // Calls the named method, private too, on every enabled behaviour of the active objects from here down.
    public void BroadcastMessage(string methodName)
    {
        foreach (var behaviour in GetComponentsInChildren<MonoBehaviour>())
            if (behaviour.enabled && behaviour.gameObject.activeInHierarchy) behaviour.Call(methodName);
    }

    IEnumerable<GameObject> Tree() => transform.Cast<Transform>().SelectMany(t => t.gameObject.Tree()).Prepend(this);

    void Wake()
    {
        foreach (var behaviour in GetComponentsInChildren<MonoBehaviour>())
            if (behaviour.gameObject.activeInHierarchy) behaviour.Wake();
    }

    // Copies the hierarchy; references into the original point at the copy's counterparts, as Unity does.
    internal override Object Copy()
    {
        var map = new Dictionary<Object, Object>();
        var copy = CopyTree(null, map);
        copy.name = name + "(Clone)";
        foreach (var component in map.Values)
            if (component is Component and not Transform) Remap(component, map);
        copy.Wake();
        return copy;
    }

    GameObject CopyTree(Transform parent, Dictionary<Object, Object> map)
    {
        var copy = new GameObject(name) { layer = layer, activeSelf = activeSelf };
        copy.transform.SetParent(parent);
        map[this] = copy;
        map[transform] = copy.transform;
        foreach (var component in components.Skip(1))
            copy.components.Add((Component)(map[component] = component.Clone()));
        foreach (Transform child in transform)
            child.gameObject.CopyTree(copy.transform, map);
        return copy;
    }

    static void Remap(Object target, Dictionary<Object, Object> map)
    {
        for (var type = target.GetType(); type != typeof(Object); type = type.BaseType)
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var value = field.GetValue(target);
                // Only Object fields and Object arrays are remapped; a List field stays shared
                // with the original, where Unity copies serialized lists.
                if (value is Object reference && map.TryGetValue(reference, out var counterpart))
                    field.SetValue(target, counterpart);
                else if (value is Object[] array)
                {
                    array = (Object[])array.Clone();
                    for (int i = 0; i < array.Length; i++)
                        if (array[i] != null && map.TryGetValue(array[i], out var element)) array[i] = element;
                    field.SetValue(target, array);
                }
            }
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }

    public Transform transform => gameObject.transform;

    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    internal Component Clone()
    {
        var copy = (Component)MemberwiseClone();
        Live.Add(copy);
        if (copy is MonoBehaviour behaviour) behaviour.awoken = false;
        return copy;
    }
}

public class Transform : Component, IEnumerable
{
    readonly List<Transform> children = new();

    public Transform parent { get; private set; }

    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform newParent)
    {
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
    }

    public IEnumerator GetEnumerator() => children.GetEnumerator();
}

public class Behaviour : Component
{
    /// <summary>
    /// Setting this sends no OnEnable or OnDisable, which Unity sends on an active object.
    /// </summary>
    public bool enabled { get; set; } = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken;

    internal void Wake()
    {
        if (!awoken)
        {
            awoken = true;
            Call("Awake");
        }
        // No Start message is ever sent, and Update runs only when it is broadcast, where Unity
        // runs both itself.
        if (enabled) Call("OnEnable");
    }

    internal void Call(string methodName) =>
        GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
}

public class Renderer : Component
{
    Material[] sharedMaterials = { };

    public Material material { get => Own(0); set => sharedMaterials[0] = value; }

    public Material[] materials => Enumerable.Range(0, sharedMaterials.Length).Select(Own).ToArray();

    public void SetMaterials(List<Material> materials) => sharedMaterials = materials.ToArray();

    // Reading a material gives this renderer its own copy, once, as Unity does.
    Material Own(int index) => sharedMaterials[index].owner == this
        ? sharedMaterials[index]
        : sharedMaterials[index] = new Material(sharedMaterials[index], " (Instance)") { owner = this };
}

public class MeshRenderer : Renderer { }

public class SkinnedMeshRenderer : Renderer { }

public class Material : Object
{
    readonly Dictionary<int, object> properties = new();
    internal Renderer owner;

    internal Material(string name, Shader shader)
    {
        this.name = name;
        this.shader = shader;
    }

    internal Material(Material source, string suffix) : this(source.name + suffix, source.shader) => properties = new(source.properties);

    public Shader shader { get; set; }

    public void SetColor(string propertyName, Color value) => properties[Shader.PropertyToID(propertyName)] = value;

    public Color GetColor(string propertyName) => (Color)properties[Shader.PropertyToID(propertyName)];

    public void SetTexture(int nameID, Texture value) => properties[nameID] = value;

    public Texture GetTexture(string propertyName) => properties.GetValueOrDefault(Shader.PropertyToID(propertyName)) as Texture;

    internal override Object Copy() => new Material(this, "(Clone)");
}

public sealed class Shader : Object
{
    static readonly Dictionary<string, Shader> Loaded = new();
    static readonly Dictionary<string, int> Ids = new();

    /// <summary>
    /// Find below never gives null: an unknown name gets a new shader, where Unity returns null.
    /// </summary>
    internal Shader(string name) => this.name = name;

    // The game's loaded shader of that name: one instance per name.
    public static Shader Find(string name) => Loaded.TryGetValue(name, out var shader) ? shader : Loaded[name] = new Shader(name);

    public static int PropertyToID(string name) => Ids.TryGetValue(name, out var id) ? id : Ids[name] = Ids.Count;
}

public record struct Color(float r, float g, float b, float a)
{
    public static Color white => new(1, 1, 1, 1);

    public static Color operator *(Color color, float factor) => new(color.r * factor, color.g * factor, color.b * factor, color.a * factor);
}

public struct LayerMask
{
    int value;

    public static implicit operator int(LayerMask mask) => mask.value;

    public static implicit operator LayerMask(int value) => new() { value = value };
}

public class Light : Behaviour { }

public class Camera : Behaviour
{
    public RenderTexture targetTexture { get; set; }
}

public class Texture : Object { }

public class RenderTexture : Texture { }

public class ScriptableObject : Object { }

public class AssetBundle : Object
{
    // The bundle's own shader object, not the game's loaded one.
    readonly Shader shader = new("Standard");

    /// <summary>
    /// Any existing file loads as a bundle; Unity returns null for a file that is not one.
    /// </summary>
    public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? new AssetBundle { name = Path.GetFileName(path) } : null;

    // The bundles here are empty placeholders: an asset is a blank material named after its file.
    public T LoadAsset<T>(string name) where T : Object => (T)(Object)new Material(Path.GetFileNameWithoutExtension(name), shader);
}
