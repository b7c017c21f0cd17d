/*
 * Load binds every config setting and applies the Harmony patch classes. It also wires the
 * readable-note helper to its setting and to the note prefixes, adds the cheat note component and
 * logs the chosen options. The remaining members are static predicates over a side job. They read
 * the chosen intro preset's blocks, the job's runtime type, its preset names and the config flags.
 * From these they decide whether an intro stays vanilla, which intro blocks are dropped and
 * whether a camera is handed out. ShouldSkipBlock is where most of these checks meet.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine;

namespace SoDNoMoreSidejobHassle;

[BepInPlugin(GUID, "SoD No More Sidejob Hassle", VER)]
public class Plugin : BasePlugin
{
    /// <summary>
    /// The note font hooks name their Harmony instance GUID + ".clearnotes".
    /// </summary>
    public const string GUID = "alnotra.sod.nomoresidejobhassle";
    public const string VER = "1.4.4";
    /// <summary>
    /// Set at the start of Load so the static helpers below can log.
    /// </summary>
    internal static ManualLogSource L;

    // Mode per kind of intro hassle.
    // Only Skip is used in this version. Reduce is bound but ignored.
    internal static ConfigEntry<bool> SkipPayphone;
    internal static ConfigEntry<bool> SkipMeetups;
    internal static ConfigEntry<bool> SkipPhotoBriefcase;
    internal static ConfigEntry<bool> ReducePayphone;
    internal static ConfigEntry<bool> ReduceMeetups;
    internal static ConfigEntry<bool> ReducePhotoBriefcase;

    internal static ConfigEntry<bool> DebugLog;
    internal static ConfigEntry<bool> UseVanillaLeads;
    internal static ConfigEntry<int> ExtraTraitCount;
    internal static ConfigEntry<bool> LeadsAfterAccept;
    internal static ConfigEntry<bool> GiveCameraForPhotoJobs;
    internal static ConfigEntry<bool> CheatRevealItemLocation;
    internal static ConfigEntry<bool> ReadableNotes;
    internal static ConfigEntry<bool> CheatMurders;
    internal static ConfigEntry<bool> StolenItemNote;

    // which job types get their intro shortened
    internal static readonly Dictionary<string, ConfigEntry<bool>> JobTypes = new Dictionary<string, ConfigEntry<bool>>();
    internal static ConfigEntry<InterfaceControls.EvidenceColours> AnswerPinColour;
    internal static ConfigEntry<KeyCode> CheatKey;
    internal static ConfigEntry<KeyCode> CheatModifier;

    public override void Load()
    {
        L = Log;
        // All three Skip flags default to on. ShouldSkipBlock reads them only through the SkipWins
        // helpers, so a fresh config drops those intro blocks for every job type whose toggle is
        // on.
        SkipPayphone = Config.Bind("Skip", "PayphoneChase", true, "Skip the timed payphone goose chase and the call-this-number intro. If this is on, Reduce.PayphoneChase is ignored.");
        SkipMeetups = Config.Bind("Skip", "Meetups", true, "Skip intro meet-ups: ask staff / Worthing, sit-down meetings, home meetings, dossier handoffs. If this is on, Reduce.Meetups is ignored.");
        SkipPhotoBriefcase = Config.Bind("Skip", "PhotoBriefcaseHunt", true, "Skip finding and opening the briefing briefcase or dossier. Job details, dump clues, and the hand-in call land on the board without that hunt. If this is on, Reduce.PhotoBriefcaseHunt is ignored.");
        ReducePayphone = Config.Bind("Reduce", "PayphoneChase", false, "Unused in this version. Only Skip flags change hassle. Reduce comes back later.");
        ReduceMeetups = Config.Bind("Reduce", "Meetups", false, "Unused in this version. Only Skip flags change hassle. Reduce comes back later.");
        ReducePhotoBriefcase = Config.Bind("Reduce", "PhotoBriefcaseHunt", false, "Unused in this version. Only Skip flags change hassle. Reduce comes back later.");
        DebugLog = Config.Bind("Debug", "LogIntroBlocks", false, "Off for normal play. On writes each accepted job's intro name and steps to BepInEx LogOutput.log so a tester can see skip and camera.");
        UseVanillaLeads = Config.Bind("Leads", "UseVanillaLeads", false, "True = vanilla clue amount only. False = also apply ExtraTraitCount extra perp facts (additional notes / traits). Ignored when SideStreet is loaded, so SideStreet's one-person clue set is left alone.");
        ExtraTraitCount = Config.Bind("Leads", "ExtraTraitCount", 3, "How many extra perp facts to add on every sidejob when UseVanillaLeads is false. 3 is the default. 0 is the same as vanilla. Does not pin name, home, or workplace. Unused while SideStreet is loaded.");
        // Looked up by key name in JobTypeOn.
        string[][] jobTypeList =
        {
            new[] { "Affair", "affair (tail a cheating partner)" },
            new[] { "MissingPerson", "missing person" },
            new[] { "Revenge", "revenge" },
            new[] { "Sabotage", "sabotage" },
            new[] { "StealBriefcase", "steal a briefcase" },
            new[] { "StolenItem", "stolen item" },
            new[] { "Other", "all other" }
        };
        // One toggle per row, each defaulting to true and stored under the row's first entry, for
        // example section "Job types", key "Affair".
        foreach (var jt in jobTypeList)
            JobTypes[jt[0]] = Config.Bind("Job types", jt[0], true, "On: this mod shortens the intro of " + jt[1] + " jobs. Off: those jobs play fully vanilla.");
        // Kept as KeyCode values, and DescribeBind turns the pair into text for the startup log.
        CheatKey = Config.Bind("Cheat", "CheatKey", KeyCode.C, "Press this with a board sticky open and focused to write cheat facts. Default is C.");
        CheatModifier = Config.Bind("Cheat", "CheatModifier", KeyCode.LeftAlt, "Key held with CheatKey. Default is LeftAlt, so the bind is Alt plus C. Set to None for a single key (for example F9). Left and right Shift, Control and Alt count as the same modifier. Control plus C is the copy shortcut, so with LeftControl the cheat replaces copy while a sticky is focused.");
        GiveCameraForPhotoJobs = Config.Bind("Gear", "GiveCameraForPhotoJobs", true, "For Tail and Acquire, and intros that require a camera as a timed step, put a camera in the player's hands if they do not already have one. Untimed photo-by-staff / hidden-dossier intros do not get one.");
        LeadsAfterAccept = Config.Bind("Leads", "ShowLeadsAfterAccept", true, "The Details tab keeps the game's own job details and lists the leads below them. Off: once the job is accepted, Details shows only the game's text again.");
        CheatRevealItemLocation = Config.Bind("Cheat", "RevealHiddenItemLocation", true, "On: click into a case sticky and press CheatKey (with CheatModifier) to write target name, home, job, and item addresses into that note. Same idea as Black Market Passwords. Off: the bind does nothing.");
        AnswerPinColour = Config.Bind("Cheat", "AnswerPinColour", InterfaceControls.EvidenceColours.green, "Pin colour for the cards Pin case answers puts on the board: red, blue, yellow, green, purple (the game's usual), white or black.");

        // Each patch class gets its own Harmony instance. Only the note hooks below are given a
        // named instance id.
        foreach (var t in new Type[]
        {
            typeof(AcceptJobPatch),
            typeof(ObjectiveLoopPatch),
            typeof(BriefcaseSpawnPatch),
            typeof(AcquireInfoPatch),
            typeof(RevengeHomeFix),
            typeof(AcquireInfoDialogPatch),
            typeof(PickPoolLeadPatch),
            typeof(CreateCallIntPatch),
            typeof(CreateCallPhonePatch),
            typeof(JobDetailsPatch),
            typeof(InfoWindowSetupPatch),
            typeof(TriggerFailPatch),
        })
            Harmony.CreateAndPatchAll(t);
        Harmony.CreateAndPatchAll(typeof(AnswerPayGuard), null);
        Harmony.CreateAndPatchAll(typeof(AnswerRecolour), null);
        // CheatMurders, StolenItemNote and ReadableNotes are bound after the patch classes above
        // are applied. The ReadableNotes delegate is set before the note hooks are patched.
        CheatMurders = Config.Bind("Cheat", "RevealMurderSolution", true, "On: the cheat bind on a murder case board (murders, kidnappings, sniper killings) writes the killer, their home and work, each victim, weapon, crime scene and ransom or meeting places. Off: murder cases get nothing.");
        StolenItemNote = Config.Bind("Notes", "StolenItemNote", true, "On: after the client of a stolen item job tells you what happened, a note with the item, the room and the time of the theft is put on that case board. Off: no note.");
        // Cheat notes come out in the game's clear document font instead of handwriting
        ReadableNotes = Config.Bind("Cheat", "ReadableNotes", true, "Cheat notes use the game's clear, readable font (the one the Aa button switches documents to) instead of handwriting, in the note and on its card on the board. Your own notes are left alone.");
        // Read through a delegate, so a changed ReadableNotes value is seen on the next Tick.
        ClearNotes.Enabled = () => ReadableNotes.Value;
        ClearNotes.IsOurs = text =>
        {
            // Leading whitespace is ignored and the match is case sensitive: "  Cheat: x" counts,
            // "cheat: x" does not.
            var t = text.TrimStart();
            return t.StartsWith("Cheat:") || t.StartsWith("Stolen:");
        };
        // Instance id is "alnotra.sod.nomoresidejobhassle.clearnotes".
        Harmony.CreateAndPatchAll(typeof(ClearNotesHooks), GUID + ".clearnotes");
        Harmony.CreateAndPatchAll(typeof(ResolveHudPatch), null);
        Harmony.CreateAndPatchAll(typeof(SetActiveCaseHudPatch), null);

        AddComponent<CheatNoteBehaviour>();
        // One startup line listing the settings that were read.
        L.LogInfo("=== SoDNoMoreSidejobHassle "+VER+" starting" +
            " cheatLoc=" + CheatRevealItemLocation.Value +
            " cheatBind=" + DescribeBind(CheatModifier.Value, CheatKey.Value) +
            " skipPhone=" + SkipPayphone.Value +
            " skipMeet=" + SkipMeetups.Value +
            " skipCase=" + SkipPhotoBriefcase.Value +
            " reducePhone=" + ReducePayphone.Value +
            " reduceMeet=" + ReduceMeetups.Value +
            " reduceCase=" + ReducePhotoBriefcase.Value +
            " vanillaLeads=" + UseVanillaLeads.Value +
            " extraTraits=" + ExtraTraitCount.Value +
            " giveCamera=" + GiveCameraForPhotoJobs.Value +
            " sideStreet=" + SideStreetLoaded() +
            " ===");
        WarnIfReduceMaskedBySkip();
    }

    // "LeftAlt plus C", or just "C" without a modifier
    static string DescribeBind(KeyCode modifier, KeyCode key)
    {
        // KeyCode.None means no modifier: (LeftAlt, C) gives "LeftAlt plus C", and (None, F9)
        // gives "F9".
        return modifier == KeyCode.None ? key.ToString() : modifier + " plus " + key;
    }

    static string ModeLabel(bool skip, bool reduce)
    {
        if (skip) return "skip";
        if (reduce) return "reduce";
        return "vanilla";
    }

    // Log only. Reduce flags are not used in this build.
    static void WarnIfReduceMaskedBySkip()
    {
        L.LogInfo("[HASSLE] effective phone=" + (SkipPayphone.Value ? "skip" : "vanilla") +
            " meet=" + (SkipMeetups.Value ? "skip" : "vanilla") +
            " briefcase=" + (SkipPhotoBriefcase.Value ? "skip" : "vanilla"));
        L.LogInfo("[HASSLE] Skip-only build. Reduce flags are ignored.");
        if (ReducePayphone.Value || ReduceMeetups.Value || ReducePhotoBriefcase.Value)
            L.LogInfo("[HASSLE] Reduce.* is on in cfg but unused. Turn Skip.* true for Skip mode, or all Skip false for vanilla intros");
    }

    internal static bool SideStreetLoaded()
    {
        try
        {
            var ic = IL2CPPChainloader.Instance;
            if (ic == null || ic.Plugins == null) return false;
            // Looks that GUID up among the chainloader's loaded plugins. A missing chainloader or
            // any error counts as not loaded.
            return ic.Plugins.ContainsKey("Sclamy.SideStreet");
        }
        catch { return false; }
    }

    // Cached: whether the LeadHints mod has a prefix on the job details update.
    static int leadHints = -1;

    /// <summary>
    /// The first call fixes the answer for the session: -1 means not yet looked up, 0 means no, 1
    /// means yes.
    /// </summary>
    internal static bool LeadHintsActive()
    {
        if (leadHints >= 0) return leadHints == 1;
        // Set to 0 before the lookup, so a failed lookup caches false and the log line below is
        // written once only.
        leadHints = 0;
        try
        {
            var m = AccessTools.Method(typeof(ObjectivesContentController), "UpdateJobDetails");
            // A method that cannot be found gives no patch info and so false.
            var info = m != null ? Harmony.GetPatchInfo(m) : null;
            if (info != null)
                foreach (var p in info.Prefixes)
                    if (p.owner == "LeadHints") leadHints = 1;
        }
        catch { }
        L.LogInfo("[HASSLE] Lead Hints on the Details tab: " + (leadHints == 1));
        return leadHints == 1;
    }

    /// <summary>
    /// Each intro group is skipped exactly when its own Skip flag is on.
    /// </summary>
    internal static bool SkipWinsPayphone() { return SkipPayphone.Value; }

    internal static bool SkipWinsMeet() { return SkipMeetups.Value; }

    internal static bool SkipWinsBriefcase() { return SkipPhotoBriefcase.Value; }

    internal static bool WantLongPayphoneRing() { return false; }

    /// <summary>
    /// The hidden briefcase redirect and the photo hunt block both follow the briefcase Skip flag.
    /// </summary>
    internal static bool RedirectHiddenBriefcase() { return SkipWinsBriefcase(); }

    internal static bool WantReduceBriefcase() { return false; }

    internal static bool SkipPhotoHuntBlock() { return SkipWinsBriefcase(); }

    // True when the chosen intro preset holds a block of this element type.
    internal static bool HasIntroBlock(SideJob job, SideMissionIntroPreset.SideMissionElementType t)
    {
        try
        {
            // Any null link among job, chosen intro and preset gives null blocks and so false.
            var blocks = job != null && job.chosenIntro != null && job.chosenIntro.preset != null
                ? job.chosenIntro.preset.blocks : null;
            if (blocks == null) return false;
            // Linear scan that returns at the first block of the wanted type and passes over null
            // entries.
            for (int i = 0; i < blocks.Count; i++)
                if (blocks[i] != null && blocks[i].elementType == t) return true;
        }
        catch (Exception e) { L.LogError("[HASSLE] HasIntroBlock failed: " + e); }
        // Errors are logged and then read as block absent.
        return false;
    }

    // Leave the intro alone so the full vanilla story plays. Causes: chosen Job types toggle off,
    // or Tail and Acquire kind.
    internal static bool LeaveVanillaIntro(SideJob job)
    {
        if (job == null) return false;
        // Tail and Acquire is checked first, so it stays vanilla even when its job type toggle is
        // on. A null job is not left vanilla.
        if (IsTailAndAcquire(job)) return true;
        return !JobTypeOn(job);
    }

    // One bool per job type. Casts map to configured type keys; unknown types share "Other".
    internal static bool JobTypeOn(SideJob job)
    {
        var type = "Other";
        try
        {
            // The first matching cast wins. A job matching none, or a cast that throws, falls back
            // to Other.
            if (job.TryCast<SideJobAffair>() != null) type = "Affair";
            else if (job.TryCast<SideJobMissingPerson>() != null) type = "MissingPerson";
            else if (job.TryCast<SideJobRevenge>() != null) type = "Revenge";
            else if (job.TryCast<SideJobSabotage>() != null) type = "Sabotage";
            else if (job.TryCast<SideJobStealBriefcase>() != null) type = "StealBriefcase";
            else if (job.TryCast<SideJobStolenItem>() != null) type = "StolenItem";
        }
        catch { }
        // A key missing from JobTypes counts as on, so such a type is shortened.
        return !JobTypes.TryGetValue(type, out var e) || e.Value;
    }

    // Stolen item jobs keep their home meeting.
    internal static bool KeepsHomeMeeting(SideJob job)
    {
        if (job == null) return false;
        try
        {
            return job.TryCast<SideJobStolenItem>() != null;
        }
        catch
        {
            return false;
        }
    }

    // Tail and Acquire is not a skip mode. It stays vanilla in full.
    internal static bool IsTailAndAcquire(SideJob job)
    {
        if (job == null) return false;
        // Any one of three tests is enough: the intro has a car trip block, the job is a
        // steal-briefcase job, or the intro preset name contains tail or stealbriefcase.
        if (HasIntroBlock(job, SideMissionIntroPreset.SideMissionElementType.DDSCarTrigger)) return true;
        try { if (job.TryCast<SideJobStealBriefcase>() != null) return true; } catch { }
        try
        {
            var name = job.chosenIntro != null && job.chosenIntro.preset != null
                ? job.chosenIntro.preset.name : null;
            if (name != null)
            {
                var ln = name.ToLowerInvariant();
                // Invariant lower-casing lets Tail, TAIL or tail anywhere in the name match.
                if (ln.Contains("tail") || ln.Contains("stealbriefcase")) return true;
            }
        }
        catch { }
        return false;
    }

    // ---- camera gear (Gear.GiveCameraForPhotoJobs) ----
    // True when the preset name or job type is the sabotage job family.
    internal static bool IsSabotageJob(SideJob job)
    {
        if (job == null) return false;
        // Each test sits in its own try, so a failing cast or name read still lets the later tests
        // run.
        try { if (job.TryCast<SideJobSabotage>() != null) return true; } catch { }
        try
        {
            var name = job.chosenIntro != null && job.chosenIntro.preset != null
                ? job.chosenIntro.preset.name : null;
            // Lower-cased substring match, first on the intro preset name and then on the job
            // preset name. Sabotage, vandal or demolition anywhere in either name counts.
            if (name != null && (name.ToLowerInvariant().Contains("sabotage")
                || name.ToLowerInvariant().Contains("vandal")
                || name.ToLowerInvariant().Contains("demolition"))) return true;
        }
        catch { }
        try
        {
            var pn = job.preset != null ? job.preset.name : null;
            if (pn != null && (pn.ToLowerInvariant().Contains("sabotage")
                || pn.ToLowerInvariant().Contains("vandal")
                || pn.ToLowerInvariant().Contains("demolition"))) return true;
        }
        catch { }
        return false;
    }

    // True when the preset name or job type is the affair family.
    internal static bool IsAffairJob(SideJob job)
    {
        if (job == null) return false;
        try { if (job.TryCast<SideJobAffair>() != null) return true; } catch { }
        try
        {
            var name = job.chosenIntro != null && job.chosenIntro.preset != null
                ? job.chosenIntro.preset.name : null;
            // Same pattern as IsSabotageJob, with affair as the only word.
            if (name != null && name.ToLowerInvariant().Contains("affair")) return true;
        }
        catch { }
        try
        {
            var pn = job.preset != null ? job.preset.name : null;
            if (pn != null && pn.ToLowerInvariant().Contains("affair")) return true;
        }
        catch { }
        return false;
    }

    // Tail and acquire always counts. Other intros that carry a photo step count too,
    // except the hidden briefcase photo hunt.
    internal static bool NeedsCamera(SideJob job)
    {
        if (job == null) return false;
        // Order matters here. A Tail and Acquire job needs a camera even if its intro also holds
        // the letter and discover-items pair that marks the hidden briefcase hunt.
        if (IsTailAndAcquire(job)) return true;
        if (IsHiddenBriefcasePhotoHunt(job)) return false;
        // Otherwise the photo-the-evidence block alone decides.
        return HasIntroBlock(job, SideMissionIntroPreset.SideMissionElementType.DDSPhotoTheEvidence);
    }

    // Whether this intro block is dropped for this job.
    internal static bool ShouldSkipBlock(SideJob job, SideMissionIntroPreset.SideMissionElementType t)
    {
        // Jobs left vanilla keep every block, whatever the Skip flags say.
        if (LeaveVanillaIntro(job)) return false;
        // The car trip block always stays.
        if (t == SideMissionIntroPreset.SideMissionElementType.DDSCarTrigger) return false;
        // Payphone group: player-triggered call, pay it forward and call-a-stranger intros.
        if (t == SideMissionIntroPreset.SideMissionElementType.DDSPhoneCallTriggeredByPlayer
            || t == SideMissionIntroPreset.SideMissionElementType.DDSPayItForward
            || t == SideMissionIntroPreset.SideMissionElementType.DDSCallStrangerIntro)
            return SkipWinsPayphone();
        if (t == SideMissionIntroPreset.SideMissionElementType.SideMissionInitialNpcMeeting
            || t == SideMissionIntroPreset.SideMissionElementType.SideMissionSitDownMeeting
            || t == SideMissionIntroPreset.SideMissionElementType.DDSMeetNpcInBar
            || t == SideMissionIntroPreset.SideMissionElementType.DDSSalarymanMeetup)
            return SkipWinsMeet() && (t != SideMissionIntroPreset.SideMissionElementType.DDSMeetNpcInBar
                && t != SideMissionIntroPreset.SideMissionElementType.SideMissionSitDownMeeting
                || !KeepsHomeMeeting(job));
        // Letter and discover-items blocks follow the briefcase flag.
        if (t == SideMissionIntroPreset.SideMissionElementType.IncomingLetterDDS)
            return SkipPhotoHuntBlock() && !IsTailAndAcquire(job);
        if (t == SideMissionIntroPreset.SideMissionElementType.DDSDiscoverItems)
            return SkipWinsBriefcase() && !IsTailAndAcquire(job);
        // Any other element type is kept.
        return false;
    }

    internal static bool HasPhoneIntro(SideJob job)
    {
        // Checks the same three payphone types that ShouldSkipBlock groups together.
        return HasIntroBlock(job, SideMissionIntroPreset.SideMissionElementType.DDSPhoneCallTriggeredByPlayer)
            || HasIntroBlock(job, SideMissionIntroPreset.SideMissionElementType.DDSPayItForward)
            || HasIntroBlock(job, SideMissionIntroPreset.SideMissionElementType.DDSCallStrangerIntro);
    }

    internal static bool HasMeetIntro(SideJob job)
    {
        // Mirrors the meeting rule in ShouldSkipBlock: bar and sit-down blocks count only for jobs
        // that do not keep their home meeting.
        return HasIntroBlock(job, SideMissionIntroPreset.SideMissionElementType.SideMissionInitialNpcMeeting)
            || (HasIntroBlock(job, SideMissionIntroPreset.SideMissionElementType.SideMissionSitDownMeeting) && !KeepsHomeMeeting(job))
            || (HasIntroBlock(job, SideMissionIntroPreset.SideMissionElementType.DDSMeetNpcInBar) && !KeepsHomeMeeting(job))
            || HasIntroBlock(job, SideMissionIntroPreset.SideMissionElementType.DDSSalarymanMeetup);
    }

    internal static bool HasBriefcaseIntro(SideJob job)
    {
        // Either block alone is enough here.
        return HasIntroBlock(job, SideMissionIntroPreset.SideMissionElementType.DDSDiscoverItems)
            || HasIntroBlock(job, SideMissionIntroPreset.SideMissionElementType.IncomingLetterDDS);
    }

    internal static bool IsHiddenBriefcasePhotoHunt(SideJob job)
    {
        // Needs both the letter and the discover-items block, so either one alone gives false.
        return HasIntroBlock(job, SideMissionIntroPreset.SideMissionElementType.IncomingLetterDDS)
            && HasIntroBlock(job, SideMissionIntroPreset.SideMissionElementType.DDSDiscoverItems);
    }

}
