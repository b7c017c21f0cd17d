using System;
using System.Linq;
using HarmonyLib;
using static SideMissionIntroPreset;

namespace SoDNoMoreSidejobHassle;

// Logs the accepted intro for testers, and hands out the camera a photo step needs.
[HarmonyPatch(typeof(SideJob), "AcceptJob")]
internal static class AcceptJobPatch
{
    static void Postfix(SideJob __instance)
    {
        try
        {
            var camera = Plugin.GiveCameraForPhotoJobs.Value && Plugin.NeedsCamera(__instance);
            if (Plugin.DebugLog.Value)
                Plugin.L.LogInfo("[HASSLE] accepted " + __instance.preset?.name + " intro=" + __instance.chosenIntro.preset.name +
                    " blocks=" + string.Join(",", __instance.chosenIntro.preset.blocks.Select(b =>
                        b.elementType + (Plugin.ShouldSkipBlock(__instance, b.elementType) ? ":skip" : ":keep"))) +
                    " camera=" + camera);
            var hands = FirstPersonItemController.Instance;
            if (camera && !hands.items.Exists(i => i?.preset?.name == "Camera"))
                hands.PickUpItem(InteractableCreator.Instance.CreateItem("Camera"));
        }
        catch (Exception e) { Plugin.L.LogError("[HASSLE] AcceptJobPatch failed: " + e); }
    }
}

// Steps past the dropped blocks, so the next kept one plays, or the job info comes when none is left.
[HarmonyPatch(typeof(SideJob), "ObjectiveStateLoop")]
internal static class ObjectiveLoopPatch
{
    static void Prefix(SideJob __instance)
    {
        try
        {
            var blocks = __instance.chosenIntro?.preset?.blocks;
            while (blocks != null && !__instance.infoAcquired && __instance.introStage < blocks.Count
                && Plugin.ShouldSkipBlock(__instance, blocks[__instance.introStage].elementType))
                __instance.introStage++;
        }
        catch (Exception e) { Plugin.L.LogError("[HASSLE] ObjectiveLoopPatch failed: " + e); }
    }
}

// The intro's call is not placed when its phone step is dropped. The hand-in call, made once the
// info is acquired, still rings.
[HarmonyPatch(typeof(TelephoneController), "CreateNewCall", typeof(int), typeof(int), typeof(Human), typeof(Human), typeof(SideJob))]
internal static class CreateCallIntPatch
{
    // Every phone block kind is dropped under the same rule, so one stands for all.
    internal static bool PhoneDropped(SideJob job)
    {
        return Plugin.HasPhoneIntro(job) && Plugin.ShouldSkipBlock(job, SideMissionElementType.DDSPhoneCallTriggeredByPlayer);
    }

    internal static bool Prefix(SideJob job)
    {
        try { return job == null || job.infoAcquired || !PhoneDropped(job); }
        catch (Exception e)
        {
            Plugin.L.LogError("[HASSLE] CreateNewCall patch failed: " + e);
            return true;
        }
    }
}

[HarmonyPatch(typeof(TelephoneController), "CreateNewCall", typeof(Telephone), typeof(Telephone), typeof(Human), typeof(Human), typeof(SideJob))]
internal static class CreateCallPhonePatch
{
    static bool Prefix(SideJob job) { return CreateCallIntPatch.Prefix(job); }
}

// A fail before the info punishes a timed phone or meet-up step; a dropped one never ran.
[HarmonyPatch(typeof(SideJob), "TriggerFail")]
internal static class TriggerFailPatch
{
    // As with the phone, every meet-up kind that HasMeetIntro counts is dropped under one rule.
    internal static bool MeetDropped(SideJob job)
    {
        return Plugin.HasMeetIntro(job) && Plugin.ShouldSkipBlock(job, SideMissionElementType.SideMissionInitialNpcMeeting);
    }

    static bool Prefix(SideJob __instance, string reason)
    {
        try
        {
            if (__instance.infoAcquired) return true;
            var dropped = CreateCallIntPatch.PhoneDropped(__instance) || MeetDropped(__instance);
            if (dropped) Plugin.L.LogInfo("[HASSLE] fail ignored, its intro step was skipped: " + reason);
            return !dropped;
        }
        catch (Exception e)
        {
            Plugin.L.LogError("[HASSLE] TriggerFailPatch failed: " + e);
            return true;
        }
    }
}
