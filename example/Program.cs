// The host's part, in the game's order: the loader, then one side job or a murder case, then a
// cheat note on the board, printing what the game would show.
// Usage: dotnet run --project example -- <job type> [intro block...]
using System;
using System.Linq;
using System.Reflection;
using SoDNoMoreSidejobHassle;
using TMPro;
using UnityEngine;
using static SideMissionIntroPreset;

// Runs the plug-in against the stub game from the command line. The first argument picks a
// side-job type or the murder board, and the rest name intro blocks in order. A side job is posted
// and accepted, then walked through its intro one block per tick until its info is acquired, then
// pinned and resolved. A murder run only sets up two murders and the case. Both paths end by
// opening a focused sticky note, pressing the configured cheat keys and printing the note, while
// Frames drives time, the job's tick and every behaviour's Update.
string[] jobTypes = { "Affair", "MissingPerson", "Revenge", "Sabotage", "StealBriefcase", "StolenItem", "Other", "Murder" };
var blockNames = Enum.GetNames<SideMissionElementType>();
// Only the first argument is checked against the job types, and the rest against the block names.
// Except is a set difference, so "Affair Foo Foo" reports Foo only once.
var unknown = args.Take(1).Except(jobTypes).Concat(args.Skip(1).Except(blockNames));
// Running with no arguments also lands here, with an empty Unknown list.
if (args.Length == 0 || unknown.Any())
{
    Console.WriteLine("Unknown: " + string.Join(", ", unknown) + "\nJob types: " + string.Join(", ", jobTypes) + "\nIntro blocks: " + string.Join(", ", blockNames));
    return 1;
}

Console.WriteLine("== Loader: BepInEx/config/" + Plugin.GUID + ".cfg, Load");
var plugin = new Plugin();
plugin.Load();
InterfaceController.Instance.desktopMode = true;
// The font is named clear so that the printed input and card font names show whether this font
// replaced the default handwriting one.
DDSControls.Instance.clearModeFont = new TMP_FontAsset { name = "clear" };
// A live SessionData, so that Frames calls its Update on every tick.
new GameObject { name = "SessionData" }.AddComponent<SessionData>();
var board = CasePanelController.Instance;
// This stays null on the murder path, and Frames then skips the objective tick.
SideJob job = null;

if (args[0] != "Murder")
{
    var target = Person("Ada Finch", "12 Elm Street", "Clerk", "Harbour Office");
    var client = Person("Ben Cole", "4 Dock Road", "Porter", "Central Station");
    // Other builds the base SideJob. Every other type is looked up in the game's assembly as
    // SideJob plus its name, so Revenge gives SideJobRevenge.
    job = (SideJob)Activator.CreateInstance(args[0] == "Other" ? typeof(SideJob) : typeof(SideJob).Assembly.GetType("SideJob" + args[0]));
    job.preset = new JobPreset { name = args[0] };
    var intro = new SideMissionIntroPreset { name = args[0] + "Intro" };
    // The blocks follow the argument order and may repeat.
    intro.blocks.AddRange(args.Skip(1).Select(a => new Block { elementType = Enum.Parse<SideMissionElementType>(a) }));
    job.chosenIntro = new SideMissionIntro { preset = intro };
    (job.poster, job.purp, job.reward) = (client, target, 500);
    // All nine lead kinds are added in declared order. The stub's PickPoolLead moves only the
    // first one, purpsName, to appliedLeads.
    job.leadPool.AddRange(Enum.GetValues<JobPreset.LeadEvidence>());
    job.jobInfo.AddRange(new[] { Note("Job details"), Note("Dump clues"), Note("Hand-in call") });
    if (job is SideJobStealBriefcase)
        job.activeJobItems.Add(new Interactable { name = "Briefcase", location = target.job.workplace });
    if (job is SideJobStolenItem stolen)
    {
        (stolen.stolenItem, stolen.theftRoom, stolen.theftTime) = (new Interactable { name = "Gold watch", location = target.home }, "Bedroom", 22.5f);
        job.activeJobItems.Add(stolen.stolenItem);
    }
    job.PickPoolLead();
    Console.WriteLine("== Posted " + args[0] + " job, leads: " + string.Join(", ", job.appliedLeads));

    var window = new GameObject { name = "Posting" };
    var details = window.AddComponent<ObjectivesContentController>();
    details.job = job;
    details.detailsText = window.AddComponent<TextMeshProUGUI>();
    // This window has no StickyNoteController, so the stub's Setup returns at once. Any Details
    // text printed below was put there by other code.
    window.AddComponent<InfoWindow>().Setup(Note("Job posting"));
    Console.WriteLine("Posting window, Details:\n" + details.detailsText.text);

    // AcceptJob makes thisCase, with the target's evidence and their home's evidence as its
    // answers, and makes it the board's case. When a DDSDiscoverItems block is present, it also
    // adds a briefing briefcase at the client's home.
    job.AcceptJob();
    Console.WriteLine("== Accepted. Items in the world: " + string.Join(", ", job.activeJobItems.Select(i => i.name + " at " + i.location?.name)));
    // The list is held by reference, so the count printed below includes both calls placed just
    // after.
    var calls = TelephoneController.Instance.activeCalls;
    TelephoneController.Instance.CreateNewCall(5550100, 5550142, client, null, job);
    TelephoneController.Instance.CreateNewCall(new Telephone(), new Telephone(), client, null, job);
    Console.WriteLine("Intro call rung by number and by telephone: " + calls.Count + " of 2 placed");
    // The stub sets failed, so the print shows whether that still happened.
    job.TriggerFail("missed the timed intro step");
    Console.WriteLine("Timed fail: " + (job.failed ? "job failed" : "ignored"));

    // Each pass ticks once, reports any blocks the job jumped past, then finishes the next block;
    // the loop step sets introStage to the following index. With blocks A and B and no jumps, A
    // finishes, then B, then introStage 2 reaches the count and the stub's tick acquires the info.
    // With no blocks, the first tick does so.
    for (var stage = 0; ; job.introStage = ++stage)
    {
        Frames(0.1f);
        // When a tick pushed introStage ahead, the blocks in between are printed as skipped and
        // stage catches up, capped at the block count.
        for (; stage < Math.Min(job.introStage, intro.blocks.Count); stage++) Console.WriteLine("Intro step skipped: " + intro.blocks[stage].elementType);
        if (job.infoAcquired) break;
        var block = intro.blocks[stage].elementType;
        Console.WriteLine("Player finishes: " + block);
        // At a meet-up (every such block has "Meet" in its name), the client tells the job.
        if (block.ToString().Contains("Meet")) DialogController.Instance.AcquireJobInfo(job);
    }
    Frames(1.5f);
    Console.WriteLine("Job info acquired. Board:");
    Board();
    Console.WriteLine("Details:\n" + details.detailsText.text);
    // The host never calls PickUpItem, so this lists only items the plug-in gave the player.
    Console.WriteLine("Held items: " + string.Join(", ", FirstPersonItemController.Instance.items.Select(i => i.name)));
    // The stub pins the answers purple and sets answersPinned, after which its Resolve pays
    // nothing. The printed money therefore shows whether the 500 reward still arrived.
    board.PinCaseAnswers(job.thisCase);
    Console.WriteLine("== Pin case answers. Board:");
    Board();
    job.thisCase.Resolve();
    Console.WriteLine("== Resolved. Money: " + GameplayController.Instance.money);
}
else
{
    var murders = MurderController.Instance;
    murders.currentMurderer = Person("Vic Crane", "9 Mill Lane", "Butcher", "Crane Meats");
    murders.activeMurders.Add(new Murder { victim = Person("Cy Hale", "3 Hill Road", "Teacher", "North School"),
        weapon = new InteractablePreset { name = "Revolver" }, location = Place("3 Hill Road") });
    // Only this second murder has a meeting place, so only it gets a ransom or meeting line in the
    // cheat text.
    murders.activeMurders.Add(new Murder { victim = Person("Dee Rowe", "7 Bay Court", "Nurse", "City Clinic"),
        weapon = new InteractablePreset { name = "Rope" }, location = Place("Old Warehouse"), meetingPlace = Place("Pier 9") });
    board.SetActiveCase(new Case { caseType = Case.CaseType.murder });
    Console.WriteLine("== Murder case on the board, killer Vic Crane, 2 victims");
}

var note = new EvidenceStickyNote { notes = { ["text"] = "my note" } };
// The note is pinned to whichever case is active: the job's thisCase or the murder case.
var card = board.PinToCasePanel(board.activeCase, note);
var noteWindow = new GameObject { name = "Note" };
var sticky = noteWindow.AddComponent<StickyNoteController>();
sticky.input = noteWindow.AddComponent<TMP_InputField>();
sticky.input.textComponent = noteWindow.AddComponent<TextMeshProUGUI>();
// Setup finds the StickyNoteController on this same object, gives it the note and fills the input
// with "my note". Focus is set afterwards, because the cheat writes only into a focused input.
noteWindow.AddComponent<InfoWindow>().Setup(note);
sticky.input.isFocused = true;
Frames(1f);
// Binding the same section and key returns the entry that is already bound, so this reads the
// plug-in's value from the cfg or the plug-in's default. The defaults given here apply only if
// that key was never bound.
var key = plugin.Config.Bind("Cheat", "CheatKey", KeyCode.C, "").Value;
var modifier = plugin.Config.Bind("Cheat", "CheatModifier", KeyCode.LeftAlt, "").Value;
Console.WriteLine("== Sticky note open and focused; pressing " + (modifier == KeyCode.None ? "" : modifier + " + ") + key);
if (modifier != KeyCode.None) Input.held.Add(modifier);
// Frames clears pressed after its first tick, so the key is down for one tick, while the modifier
// stays held until the Clear below.
Input.pressed.Add(key);
Frames(1.5f);
Input.held.Clear();
Console.WriteLine("Note [input font " + sticky.input.fontAsset.name + ", card font " + card.GetComponentInChildren<TextMeshProUGUI>(true).font.name + "]:\n" + sticky.input.text);
return 0;

// One frame each 0.1 s: the job's objective tick, then every behaviour's Update, as Unity calls it.
void Frames(float seconds)
{
    // Ten ticks per simulated second; Frames(0.1f) runs exactly one tick.
    for (var t = 0f; t < seconds; t += 0.1f)
    {
        Time.unscaledTime += 0.1f;
        job?.ObjectiveStateLoop();
        // The array is taken before the loop, so a behaviour added during an Update first runs on
        // the next tick. Private Update methods are found too, and behaviours without an Update
        // are skipped.
        foreach (var b in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
            b.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null);
        // Pressed is cleared only after every behaviour has run, so GetKeyDown reports a press for
        // just one tick.
        Input.pressed.Clear();
    }
}

void Board()
{
    // Prints every card ever pinned, answers and notes alike, with its colour and label font.
    foreach (var c in UnityEngine.Object.FindObjectsOfType<PinnedItemController>())
        Console.WriteLine("  [" + c.colour + ", " + c.GetComponentInChildren<TextMeshProUGUI>(true).font.name + "] " + string.Join(" / ", c.evidence.notes.Values));
}

static Evidence Note(string text) => new() { notes = { ["text"] = text } };

static NewAddress Place(string name) => new() { name = name, evidenceEntry = Note(name) };

// Each person and place gets its own evidence entry, which AcceptJob uses for the case answers.
// Two people given the same address name still get separate NewAddress objects.
static Human Person(string name, string home, string title, string work) =>
    new() { citizenName = name, home = Place(home), job = new Occupation { title = title, workplace = Place(work) }, evidenceEntry = Note(name) };
