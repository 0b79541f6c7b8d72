/*
 * Runs after the game picks the next run level and swaps it for the registered hub when
 * HubTakeover or ForceLevel is on. It leaves the choice alone when the run is over or the hub is
 * already current.
 */
using HarmonyLib;

namespace Alranix.REPO.Repo64;

[HarmonyPatch(typeof(RunManager), "SetRunLevel")]
internal static class Repo64PatchSetRunLevel
{
    private static void Postfix(RunManager __instance)
    {
        if (Repo64Plugin.Settings == null || Repo64Plugin.HubLevel == null)
        {
            return;
        }
        if (!Repo64Plugin.Settings.HubTakeover.Value && !Repo64Plugin.Settings.ForceLevel.Value)
        {
            return;
        }
        if (Repo64Access.GetGameOver(__instance))
        {
            return;
        }
        if (__instance.levelCurrent == Repo64Plugin.HubLevel)
        {
            return;
        }
        // Only levels listed in RunManager.levels are replaced; any level outside that list stays
        // as chosen.
        if (__instance.levels != null && __instance.levels.Contains(__instance.levelCurrent))
        {
            __instance.levelCurrent = Repo64Plugin.HubLevel;
        }
    }
}
