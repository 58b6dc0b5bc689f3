// Stand-in for the Universal Render Pipeline's renderer asset: only its three layer masks.
namespace UnityEngine.Rendering.Universal;

public class UniversalRendererData : ScriptableObject
{
    public LayerMask opaqueLayerMask { get; set; }
    public LayerMask transparentLayerMask { get; set; }
    public LayerMask prepassLayerMask { get; set; }
}
