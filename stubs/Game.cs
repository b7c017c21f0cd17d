// Stand-in for the game's own classes: plain fields, and plain bodies for the methods the plug-in
// patches, never inlined so a patch is always reached. No game rules beyond these.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes;
using TMPro;
using UnityEngine;

public class SideMissionIntroPreset : Il2CppObjectBase
{
    public enum SideMissionElementType
    {
        DDSCarTrigger, DDSPhoneCallTriggeredByPlayer, DDSPayItForward, DDSCallStrangerIntro, SideMissionInitialNpcMeeting,
        SideMissionSitDownMeeting, DDSMeetNpcInBar, DDSSalarymanMeetup, IncomingLetterDDS, DDSDiscoverItems, DDSPhotoTheEvidence
    }

    public class Block : Il2CppObjectBase { public SideMissionElementType elementType; }

    public string name;
    public List<Block> blocks = new();
}

public class SideMissionIntro : Il2CppObjectBase { public SideMissionIntroPreset preset; }

public class JobPreset : Il2CppObjectBase
{
    public enum LeadEvidence { purpsName, purpsHome, purpsWork, purpsHair, purpsEyes, purpsBuild, purpsHeight, purpsShoeSize, purpsFingerprint }

    public string name;
}

public class SideJob : Il2CppObjectBase
{
    public JobPreset preset;
    public SideMissionIntro chosenIntro;
    public Human poster, purp;
    public Case thisCase;
    public bool accepted, infoAcquired, failed;
    public int introStage, reward;
    public List<JobPreset.LeadEvidence> leadPool = new(), appliedLeads = new();
    public List<Evidence> jobInfo = new();
    public List<Interactable> activeJobItems = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AcceptJob()
    {
        accepted = true;
        thisCase = new Case { caseType = Case.CaseType.sideJob, job = this, answers = { purp.evidenceEntry, purp.home.evidenceEntry } };
        CasePanelController.Instance.SetActiveCase(thisCase);
        if (chosenIntro.preset.blocks.Exists(b => b.elementType == SideMissionIntroPreset.SideMissionElementType.DDSDiscoverItems))
            SpawnBriefcase();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ObjectiveStateLoop()
    {
        if (!infoAcquired && introStage >= chosenIntro.preset.blocks.Count) AcquireInfo();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AcquireInfo() => infoAcquired = true;

    // The briefing briefcase, holding jobInfo, hidden at the client's home.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnBriefcase() =>
        activeJobItems.Add(new Interactable { name = "Briefing briefcase", preset = new() { name = "Briefcase" }, location = poster.home });

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PickPoolLead()
    {
        if (leadPool.Count == 0) return;
        appliedLeads.Add(leadPool[0]);
        leadPool.RemoveAt(0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TriggerFail(string reason) => failed = true;
}

public class SideJobAffair : SideJob { }
public class SideJobMissingPerson : SideJob { }
public class SideJobRevenge : SideJob { }
public class SideJobSabotage : SideJob { }
public class SideJobStealBriefcase : SideJob { }

public class SideJobStolenItem : SideJob { public Interactable stolenItem; public string theftRoom; public float theftTime; }

public class Human : Il2CppObjectBase { public string citizenName; public NewAddress home; public Occupation job; public Evidence evidenceEntry; }

public class Occupation : Il2CppObjectBase { public string title; public NewAddress workplace; }

public class NewAddress : Il2CppObjectBase { public string name; public Evidence evidenceEntry; }

public class InteractablePreset : Il2CppObjectBase { public string name; }

public class Interactable : Il2CppObjectBase { public string name; public InteractablePreset preset; public NewAddress location; }

public class InteractableCreator : Il2CppObjectBase
{
    public static readonly InteractableCreator Instance = new();

    public Interactable CreateItem(string presetName) => new() { name = presetName, preset = new() { name = presetName } };
}

public class FirstPersonItemController : Il2CppObjectBase
{
    public static readonly FirstPersonItemController Instance = new();
    public readonly List<Interactable> items = new();

    public void PickUpItem(Interactable item) => items.Add(item);
}

public class Evidence : Il2CppObjectBase { public Dictionary<string, string> notes = new(); }

public class EvidenceStickyNote : Evidence { }

public class GameplayController : Il2CppObjectBase
{
    public static readonly GameplayController Instance = new();
    public int money;
}

public class Case : Il2CppObjectBase
{
    public enum CaseType { sideJob, murder }

    public CaseType caseType;
    public SideJob job;
    public List<Evidence> answers = new();
    public bool answersPinned;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Resolve()
    {
        if (!answersPinned && job != null) GameplayController.Instance.money += job.reward;
    }
}

public class InterfaceControls : Il2CppObjectBase
{
    public enum EvidenceColours { red, blue, yellow, green, purple, white, black }
}

public class PinnedItemController : MonoBehaviour { public Evidence evidence; public InterfaceControls.EvidenceColours colour; }

public class CasePanelController : Il2CppObjectBase
{
    public static readonly CasePanelController Instance = new();
    public Case activeCase;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetActiveCase(Case newCase) => activeCase = newCase;

    // A card on the board, its label showing the evidence's notes.
    public PinnedItemController PinToCasePanel(Case forCase, Evidence ev)
    {
        var card = new GameObject { name = "Pinned" };
        var label = new GameObject { name = "Label" };
        card.children.Add(label);
        label.AddComponent<TextMeshProUGUI>().text = string.Join("\n", ev.notes.Values);
        var pinned = card.AddComponent<PinnedItemController>();
        pinned.evidence = ev;
        return pinned;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PinCaseAnswers(Case forCase)
    {
        foreach (var ev in forCase.answers)
            PinToCasePanel(forCase, ev).colour = InterfaceControls.EvidenceColours.purple;
        forCase.answersPinned = true;
    }
}

public class StickyNoteController : MonoBehaviour { public TMP_InputField input; public Evidence evidence; }

public class ObjectivesContentController : MonoBehaviour
{
    public SideJob job;
    public TextMeshProUGUI detailsText;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateJobDetails() =>
        detailsText.text = job.preset.name + " for " + job.poster.citizenName + ", reward " + job.reward + (job.accepted ? ", accepted" : "");
}

public class InfoWindow : MonoBehaviour
{
    // A note window shows the note's text.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Evidence newEv)
    {
        var note = GetComponentInChildren<StickyNoteController>(true);
        if (note == null) return;
        note.evidence = newEv;
        note.input.text = string.Join("\n", newEv.notes.Values);
    }
}

public class InterfaceController : Il2CppObjectBase
{
    public static readonly InterfaceController Instance = new();
    public bool desktopMode;
}

public class DDSControls : Il2CppObjectBase
{
    public static readonly DDSControls Instance = new();
    public TMP_FontAsset clearModeFont;
}

public class SessionData : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update() { }
}

public class Murder : Il2CppObjectBase { public Human victim; public InteractablePreset weapon; public NewAddress location, meetingPlace; }

public class MurderController : Il2CppObjectBase
{
    public static readonly MurderController Instance = new();
    public Human currentMurderer;
    public readonly List<Murder> activeMurders = new();
}

public class DialogController : Il2CppObjectBase
{
    public static readonly DialogController Instance = new();

    // The client tells the player about the job.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AcquireJobInfo(SideJob job) { }
}

public class Telephone : Il2CppObjectBase { }

public class TelephoneController : Il2CppObjectBase
{
    public static readonly TelephoneController Instance = new();
    public readonly List<SideJob> activeCalls = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateNewCall(int fromNumber, int toNumber, Human caller, Human receiver, SideJob job) => activeCalls.Add(job);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateNewCall(Telephone from, Telephone to, Human caller, Human receiver, SideJob job) => activeCalls.Add(job);
}
