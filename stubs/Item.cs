// Stand-ins for the game's item and its optimizer: only the fields that the plug-in sets.
using UnityEngine;

public class Item : MonoBehaviour
{
    public Renderer mainRenderer;
    public Renderer[] addtlRenderers;
}

public class ItemOptimizer : MonoBehaviour
{
    public Item item;
}
