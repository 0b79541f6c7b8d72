/*
 * Harmony patches that give the game's loading UI the hub's own look. When the level being
 * generated is the hub, the animation start shows Repo64LoadingScreen and relabels the level
 * texts; otherwise it hides that screen, and StopLoading always hides it. While
 * Repo64LoadingScreen reports that it owns the current load, the turn, rev-up and crash prefixes
 * return false, so Harmony skips those original methods.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Alranix.REPO.Repo64;

[HarmonyPatch(typeof(LoadingUI), "LevelAnimationStart")]
internal static class Repo64PatchLoadingUi
{
    private static void Postfix(LoadingUI __instance)
    {
        // The level comes from LevelGenerator, not RunManager, so a missing generator counts as
        // not the hub and the custom screen is hidden.
        bool hubActive = Repo64Plugin.IsHubLevel(LevelGenerator.Instance ? LevelGenerator.Instance.Level : null);
        if (!hubActive)
        {
            Repo64LoadingScreen.Hide(__instance);
            return;
        }
        Repo64LoadingScreen.Show(__instance);
        if (__instance.levelNumberText != null)
        {
            __instance.levelNumberText.text = "HUB";
            __instance.levelNumberText.color = new Color(0.95f, 0.82f, 0.35f);
            __instance.levelNumberText.gameObject.SetActive(true);
            // Moving the text to last sibling draws it after, and so above, the other children of
            // its parent.
            __instance.levelNumberText.transform.SetAsLastSibling();
        }
        if (__instance.levelNameText != null)
        {
            __instance.levelNameText.text = Repo64Plugin.DisplayName;
            __instance.levelNameText.color = new Color(0.95f, 0.9f, 0.7f);
            __instance.levelNameText.gameObject.SetActive(true);
            __instance.levelNameText.transform.SetAsLastSibling();
        }
    }
}

[HarmonyPatch(typeof(LoadingUI), "StopLoading")]
internal static class Repo64PatchLoadingUiStopLoading
{
    private static void Prefix(LoadingUI __instance)
    {
        Repo64LoadingScreen.Hide(__instance);
    }
}

[HarmonyPatch(typeof(LoadingUI), "PlayTurn")]
internal static class Repo64PatchLoadingUiPlayTurn
{
    /// <summary>
    /// Priority.First orders this prefix ahead of other prefixes on the same method.
    /// </summary>
    [HarmonyPriority(Priority.First)]
    private static bool Prefix()
    {
        return !Repo64LoadingScreen.OwnsCurrentLoading();
    }
}

[HarmonyPatch(typeof(LoadingUI), "PlayRevUp")]
internal static class Repo64PatchLoadingUiPlayRevUp
{
    [HarmonyPriority(Priority.First)]
    private static bool Prefix()
    {
        return !Repo64LoadingScreen.OwnsCurrentLoading();
    }
}

[HarmonyPatch(typeof(LoadingUI), "PlayCrash")]
internal static class Repo64PatchLoadingUiPlayCrash
{
    [HarmonyPriority(Priority.First)]
    private static bool Prefix()
    {
        return !Repo64LoadingScreen.OwnsCurrentLoading();
    }
}
