/*
 * Checks the cheat bind and the pinned answers through the stub's static input sets. OpenNote puts
 * a focused note on a case, Press holds modifiers and presses a key across some ticks, and the
 * asserts read the note's input. Being in the plugin collection keeps these tests from running in
 * parallel with the others there. They share static state: the live component list, Input and
 * MurderController.
 */
using TMPro;

namespace SoDNoMoreSidejobHassle.Tests;

[Collection("plugin")]
public class CheatTests
{
    // A board note, opened and focused, on the given case; returns the note's input.
    static TMP_InputField OpenNote(Case onBoard)
    {
        // Earlier notes are unfocused because the cheat writes into the first focused note it
        // finds, and older notes come first in the live list.
        foreach (var open in UnityEngine.Object.FindObjectsOfType<StickyNoteController>()) open.input.isFocused = false;
        CasePanelController.Instance.SetActiveCase(onBoard);
        var window = new GameObject();
        var sticky = window.AddComponent<StickyNoteController>();
        sticky.input = window.AddComponent<TMP_InputField>();
        // "mine" is the baseline text that later asserts expect to survive a press that must not
        // write.
        window.AddComponent<InfoWindow>().Setup(new EvidenceStickyNote { notes = { ["text"] = "mine" } });
        sticky.input.isFocused = true;
        Game.Frames(0.5f);
        return sticky.input;
    }

    static void Press(KeyCode key, params KeyCode[] held)
    {
        Input.held.UnionWith(held);
        Input.pressed.Add(key);
        Game.Frames(0.5f);
        // Clearing held keeps the modifiers of one press out of the next.
        Input.held.Clear();
    }

    static Case JobCase()
    {
        var job = Game.Job<SideJobStealBriefcase>();
        // The item is added before AcceptJob, so it is among the items the cheat lists.
        job.activeJobItems.Add(new Interactable { name = "Briefcase", location = new NewAddress { name = "Pier 9" } });
        job.AcceptJob();
        return job.thisCase;
    }

    [Fact]
    public void CheatBindWritesTheTargetAndItemsInTheClearFont()
    {
        var input = OpenNote(JobCase());
        Press(KeyCode.C, KeyCode.LeftAlt);
        // The expected layout is the target's name, home and job lines, then one line per active
        // job item.
        Assert.Equal("Cheat:\nTarget: Ada\nHome: Elm 12\nJob: Clerk at Dock\nBriefcase: Pier 9", input.text);
        // Last() picks this test's note, the newest one. Its evidence must match the input too.
        Assert.Equal(input.text, ClearNotes.NoteText(UnityEngine.Object.FindObjectsOfType<StickyNoteController>().Last().evidence));
        Assert.Same(DDSControls.Instance.clearModeFont, input.fontAsset);
    }

    [Fact]
    public void CheatBindOnAMurderBoardWritesTheSolution()
    {
        MurderController.Instance.currentMurderer = new Human { citizenName = "Vic" };
        MurderController.Instance.activeMurders.Add(new Murder { victim = new Human { citizenName = "Cy" }, weapon = new InteractablePreset { name = "Rope" },
            location = new NewAddress { name = "Mill" }, meetingPlace = new NewAddress { name = "Pier" } });
        var murder = new Case { caseType = Case.CaseType.murder };
        var input = OpenNote(murder);
        // With CheatMurders off, CheatText gives null and the note keeps "mine".
        Game.With(Plugin.CheatMurders, false, () => Press(KeyCode.C, KeyCode.LeftAlt));
        Assert.Equal("mine", input.text);
        Press(KeyCode.C, KeyCode.LeftAlt);
        Assert.StartsWith("Cheat:\nKiller: Vic\n", input.text);
        Assert.EndsWith("\nVictim: Cy, weapon Rope, scene Mill, ransom or meeting at Pier", input.text);
        // The murder list is static, so it is emptied for later tests.
        MurderController.Instance.activeMurders.Clear();
    }

    [Fact]
    public void OnlyTheBindOnAFocusedNoteWithTheSettingOnWrites()
    {
        var input = OpenNote(JobCase());
        // None of the presses from here down to the unfocused one may write: no modifier, the
        // wrong modifier, the setting off, or no focus.
        Press(KeyCode.C);
        Press(KeyCode.C, KeyCode.LeftShift);
        Game.With(Plugin.CheatRevealItemLocation, false, () => Press(KeyCode.C, KeyCode.LeftAlt));
        input.isFocused = false;
        Press(KeyCode.C, KeyCode.LeftAlt);
        Assert.Equal("mine", input.text);
        input.isFocused = true;
        // RightAlt counts as the twin of the default LeftAlt.
        Press(KeyCode.C, KeyCode.RightAlt);
        Assert.StartsWith("Cheat:", input.text);
        input.text = "mine";
        // With the modifier set to None, the bare key works.
        Game.With(Plugin.CheatModifier, KeyCode.None, () => Press(KeyCode.C));
        Assert.StartsWith("Cheat:", input.text);
    }

    [Fact]
    public void PinnedAnswersTakeTheChosenColourAndStillPay()
    {
        var answered = JobCase();
        CasePanelController.Instance.PinCaseAnswers(answered);
        // The test expects green cards and 100 more money. The stub's bodies alone give purple
        // cards and no pay once answersPinned is set.
        Assert.All(answered.answers, ev => Assert.Equal(InterfaceControls.EvidenceColours.green, Assert.Single(Game.Cards(ev)).colour));
        var money = GameplayController.Instance.money;
        answered.Resolve();
        Assert.Equal(money + 100, GameplayController.Instance.money);
    }
}
