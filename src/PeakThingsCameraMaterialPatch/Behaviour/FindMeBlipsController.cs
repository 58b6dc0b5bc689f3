/*
 * Polls a Light every frame and sets a renderer's _Tint to ten times the base color while the
 * light is on, or the base color otherwise.
 */
using UnityEngine;

namespace PeakThingsCameraMaterialPatch.Behaviour;

public class FindMeBlipsController : MonoBehaviour
{
    public Light lightToCheck;
    public Renderer RendererToLightUp;
    public Color color = Color.white;
    /// <summary>
    /// Starts false, so an enabled light changes the tint on the first Update, while a disabled
    /// light leaves it untouched.
    /// </summary>
    private bool isActive;
    
    void Update()
    {
        if (lightToCheck.enabled != isActive)
        {
            RendererToLightUp.material.SetColor("_Tint", color * (lightToCheck.enabled ? 10f : 1f));
            isActive = lightToCheck.enabled;
        }
    }
}
