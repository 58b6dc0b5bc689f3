using Evaisa.PeakThings.MonoBehaviours;
using HarmonyLib;
using UnityEngine;

namespace PeakThingsCameraMaterialPatch.Patchers;

public static class CameraPatcher
{
    [HarmonyPatch(typeof(VideoCamera), "CreateRenderTexture")]
    [HarmonyPostfix]
    public static void CreateRenderTexturePost(VideoCamera __instance)
    {
        // A fresh copy per camera so each viewfinder shows its own render texture instead of
        // sharing one material.
        var newMat = UnityEngine.Object.Instantiate(Plugin.GetScreenMaterial);
        // Postfix runs after CreateRenderTexture, so the camera's targetTexture is already
        // assigned here.
        newMat.SetTexture(MainTex, __instance.m_camera.targetTexture);
        
        __instance.transform.GetChild(3)   // Sphere - Camera - Bottom
            .GetChild(1)     // Sphere - Camera - Bottom - Body
            .GetChild(4)     // Sphere - Camera - Bottom - Body - Display Ring
            .GetChild(2)     // Sphere - Camera - Bottom - Body - Display Ring - Camera Screen
            .GetComponent<Renderer>()
            .material = newMat;
        
    }
    
    private static readonly int MainTex = Shader.PropertyToID("_MainTex");
}
