/*
 * Takes over level generation, level-point nav mesh checks and environment setup whenever the hub
 * is the level in play, and lets the originals run otherwise. The generation prefix hands the game
 * the runtime's own coroutine and the nav mesh prefix hands back an empty one. The environment
 * prefix writes fog, ambient light and camera settings itself, then marks setup done.
 */
using System.Collections;
using HarmonyLib;
using UnityEngine;

namespace Alranix.REPO.Repo64;

[HarmonyPatch(typeof(LevelGenerator), "Generate")]
internal static class Repo64PatchGenerate
{
    private static bool Prefix(LevelGenerator __instance, ref IEnumerator __result)
    {
        if (!Repo64Plugin.IsHubLevel(RunManager.instance ? RunManager.instance.levelCurrent : null))
        {
            return true;
        }
        __result = Repo64Runtime.EnsureHost().GenerateLevel(__instance);
        return false;
    }
}

[HarmonyPatch(typeof(LevelPoint), "NavMeshCheck")]
internal static class Repo64PatchNavMeshCheck
{
    private static bool Prefix(ref IEnumerator __result)
    {
        if (!Repo64Plugin.IsHubLevel(RunManager.instance ? RunManager.instance.levelCurrent : null))
        {
            return true;
        }
        __result = Repo64Runtime.EmptyCoroutine();
        return false;
    }
}

[HarmonyPatch(typeof(EnvironmentDirector), "Setup")]
internal static class Repo64PatchEnvironmentSetup
{
    private static bool Prefix(EnvironmentDirector __instance)
    {
        if (!LevelGenerator.Instance)
        {
            return true;
        }
        var level = LevelGenerator.Instance.Level;
        if (!level || !Repo64Plugin.IsHubLevel(level))
        {
            return true;
        }
        var runtime = Repo64Runtime.Instance;
        // The runtime's current colours take priority over the level asset's, which are the
        // fallback only when no runtime exists. Fog distances always come from the asset.
        var fog = runtime != null ? runtime.CurrentFogColor : level.FogColor;
        var ambient = runtime != null ? runtime.CurrentAmbientColor : level.AmbientColor;
        Repo64Access.SetEnvironmentFog(__instance, fog, level.FogStartDistance, level.FogEndDistance);
        Repo64Access.SetEnvironmentAmbient(__instance, ambient, level.AmbientColorAdaptation);
        // Both the director's fields and RenderSettings are written, so the scene matches even
        // though the original Setup never runs.
        RenderSettings.fogColor = fog;
        RenderSettings.fogStartDistance = level.FogStartDistance;
        RenderSettings.fogEndDistance = level.FogEndDistance;
        RenderSettings.ambientLight = ambient;
        var camera = Repo64Access.GetEnvironmentMainCamera(__instance);
        if (!camera)
        {
            camera = Camera.main;
            Repo64Access.SetEnvironmentMainCamera(__instance, camera);
        }
        if (camera)
        {
            camera.backgroundColor = RenderSettings.fogColor;
            // The far clip sits 10 units past full fog: with a fog end of 40, the camera clips at
            // 50, where geometry is already hidden in fog matching the background colour.
            camera.farClipPlane = RenderSettings.fogEndDistance + 10f;
        }
        Repo64Access.SetEnvironmentDarkAdaptation(__instance, 0.5f);
        Repo64Access.SetEnvironmentSetupDone(__instance, true);
        return false;
    }
}
