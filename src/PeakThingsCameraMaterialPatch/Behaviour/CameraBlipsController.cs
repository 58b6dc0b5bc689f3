/*
 * Brightens a renderer's _Tint to twenty times the base color while this component is enabled, and
 * restores the base color when disabled.
 */
using UnityEngine;

namespace PeakThingsCameraMaterialPatch.Behaviour;

public class CameraBlipsController : MonoBehaviour
{
    public Renderer RendererToLightUp;
    public Color color = Color.white;
        
    void OnEnable()
    {
        RendererToLightUp.material.SetColor("_Tint", color * 20f);
    }

    void OnDisable()
    {
        RendererToLightUp.material.SetColor("_Tint", color);
    }
}
