using System;
using HarmonyLib;
using static SideMissionIntroPreset;

namespace SoDNoMoreSidejobHassle;

// No briefing briefcase is hidden when its hunt is dropped; AcquireInfoPatch pins what it held.
[HarmonyPatch(typeof(SideJob), "SpawnBriefcase")]
internal static class BriefcaseSpawnPatch
{
    internal static bool Redirected(SideJob job)
    {
        return Plugin.RedirectHiddenBriefcase() && Plugin.HasIntroBlock(job, SideMissionElementType.DDSDiscoverItems)
            && Plugin.ShouldSkipBlock(job, SideMissionElementType.DDSDiscoverItems);
    }

    static bool Prefix(SideJob __instance)
    {
        try { return !Redirected(__instance); }
        catch (Exception e)
        {
            Plugin.L.LogError("[HASSLE] BriefcaseSpawnPatch failed: " + e);
            return true;
        }
    }
}

// Job details, dump clues and the hand-in call go straight onto the job's board.
[HarmonyPatch(typeof(SideJob), "AcquireInfo")]
internal static class AcquireInfoPatch
{
    static void Postfix(SideJob __instance)
    {
        try
        {
            if (!BriefcaseSpawnPatch.Redirected(__instance)) return;
            foreach (var ev in __instance.jobInfo)
                CasePanelController.Instance.PinToCasePanel(__instance.thisCase, ev);
        }
        catch (Exception e) { Plugin.L.LogError("[HASSLE] AcquireInfoPatch failed: " + e); }
    }
}

// A revenge client names the target's home at the meet-up; when that is dropped, the home is pinned.
[HarmonyPatch(typeof(SideJob), "AcquireInfo")]
internal static class RevengeHomeFix
{
    static void Postfix(SideJob __instance)
    {
        try
        {
            if (__instance.TryCast<SideJobRevenge>() == null || !TriggerFailPatch.MeetDropped(__instance)) return;
            CasePanelController.Instance.PinToCasePanel(__instance.thisCase, __instance.purp.home.evidenceEntry);
        }
        catch (Exception e) { Plugin.L.LogError("[HASSLE] RevengeHomeFix failed: " + e); }
    }
}

// Once the client has told what was stolen, where and when, it goes on the board as a note.
[HarmonyPatch(typeof(DialogController), "AcquireJobInfo")]
internal static class AcquireInfoDialogPatch
{
    static void Postfix(SideJob job)
    {
        try
        {
            var stolen = job?.TryCast<SideJobStolenItem>();
            if (!Plugin.StolenItemNote.Value || stolen == null) return;
            var note = new EvidenceStickyNote();
            note.notes["text"] = "Stolen: " + stolen.stolenItem?.name + ", " + stolen.theftRoom + ", "
                + TimeSpan.FromHours(stolen.theftTime % 24).ToString(@"hh\:mm");
            CasePanelController.Instance.PinToCasePanel(stolen.thisCase, note);
        }
        catch (Exception e) { Plugin.L.LogError("[HASSLE] AcquireInfoDialogPatch failed: " + e); }
    }
}
