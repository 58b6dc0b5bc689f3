// Stand-in for the other mod's video camera: it gives its camera a new render texture when it wakes.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Evaisa.PeakThings.MonoBehaviours;

public class VideoCamera : MonoBehaviour
{
    public Camera m_camera;

    void Awake() => CreateRenderTexture();

    // Not inlined, so the Harmony postfix runs on every call.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void CreateRenderTexture() => m_camera.targetTexture = new RenderTexture();
}
