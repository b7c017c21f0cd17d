using System;
using HarmonyLib;

namespace SoDNoMoreSidejobHassle;

// Extra perp facts on every side job, never the name, home or workplace.
[HarmonyPatch(typeof(SideJob), "PickPoolLead")]
internal static class PickPoolLeadPatch
{
    static void Postfix(SideJob __instance)
    {
        try
        {
            if (Plugin.UseVanillaLeads.Value || Plugin.SideStreetLoaded()) return;
            var pool = __instance.leadPool;
            for (int i = 0, added = 0; i < pool.Count && added < Plugin.ExtraTraitCount.Value;)
            {
                var lead = pool[i];
                if (lead == JobPreset.LeadEvidence.purpsName || lead == JobPreset.LeadEvidence.purpsHome
                    || lead == JobPreset.LeadEvidence.purpsWork)
                {
                    i++;
                    continue;
                }
                pool.RemoveAt(i);
                __instance.appliedLeads.Add(lead);
                added++;
            }
        }
        catch (Exception e) { Plugin.L.LogError("[HASSLE] PickPoolLeadPatch failed: " + e); }
    }
}

// The leads, listed below the game's own job details.
[HarmonyPatch(typeof(ObjectivesContentController), "UpdateJobDetails")]
internal static class JobDetailsPatch
{
    static void Postfix(ObjectivesContentController __instance)
    {
        try
        {
            var job = __instance.job;
            if (job == null || Plugin.LeadHintsActive() || job.accepted && !Plugin.LeadsAfterAccept.Value) return;
            __instance.detailsText.text += "\n\nLeads:\n" + string.Join("\n", job.appliedLeads);
        }
        catch (Exception e) { Plugin.L.LogError("[HASSLE] JobDetailsPatch failed: " + e); }
    }
}

// The game fills a posting's Details tab only later; filled on opening, it shows the leads before accept.
[HarmonyPatch(typeof(InfoWindow), "Setup")]
internal static class InfoWindowSetupPatch
{
    static void Postfix(InfoWindow __instance)
    {
        try { __instance.GetComponentInChildren<ObjectivesContentController>(true)?.UpdateJobDetails(); }
        catch (Exception e) { Plugin.L.LogError("[HASSLE] InfoWindowSetupPatch failed: " + e); }
    }
}

// The open Details tabs follow the case: a new active case or a resolved one.
[HarmonyPatch(typeof(CasePanelController), "SetActiveCase")]
internal static class SetActiveCaseHudPatch
{
    internal static void Postfix()
    {
        try
        {
            foreach (var details in UnityEngine.Object.FindObjectsOfType<ObjectivesContentController>())
                details.UpdateJobDetails();
        }
        catch (Exception e) { Plugin.L.LogError("[HASSLE] Details update failed: " + e); }
    }
}

[HarmonyPatch(typeof(Case), "Resolve")]
internal static class ResolveHudPatch
{
    static void Postfix() { SetActiveCaseHudPatch.Postfix(); }
}
