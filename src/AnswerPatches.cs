using System;
using HarmonyLib;

namespace SoDNoMoreSidejobHassle;

// The cards Pin case answers puts up take the chosen colour instead of the game's purple.
[HarmonyPatch(typeof(CasePanelController), "PinCaseAnswers")]
internal static class AnswerRecolour
{
    static void Postfix(Case forCase)
    {
        try
        {
            foreach (var card in UnityEngine.Object.FindObjectsOfType<PinnedItemController>())
                if (forCase.answers.Contains(card.evidence)) card.colour = Plugin.AnswerPinColour.Value;
        }
        catch (Exception e) { Plugin.L.LogError("[HASSLE] AnswerRecolour failed: " + e); }
    }
}

// The game withholds the reward of a case whose answers were pinned for the player; it is paid anyway.
[HarmonyPatch(typeof(Case), "Resolve")]
internal static class AnswerPayGuard
{
    static void Prefix(Case __instance)
    {
        try { __instance.answersPinned = false; }
        catch (Exception e) { Plugin.L.LogError("[HASSLE] AnswerPayGuard failed: " + e); }
    }
}
