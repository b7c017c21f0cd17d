/*
 * Checks how the plug-in changes the way job info arrives for different intros: the
 * briefing-briefcase hunt, Revenge's meet-up and the stolen-item note. Each test builds a job with
 * Game.Job from the given blocks and turns settings off with Game.With.
 */
namespace SoDNoMoreSidejobHassle.Tests;

[Collection("plugin")]
public class InfoTests
{
    [Fact]
    public void DroppedHuntHidesNoBriefcaseAndPinsItsContents()
    {
        var job = Game.Job<SideJobMissingPerson>(IncomingLetterDDS, DDSDiscoverItems);
        job.AcceptJob();
        // The stub's AcceptJob would add the briefcase here, because a DDSDiscoverItems block is
        // present.
        Assert.Empty(job.activeJobItems);
        // introStage is 0 of 2 blocks, so the stub's tick alone would not acquire the info.
        job.ObjectiveStateLoop();
        Assert.All(job.jobInfo, ev => Assert.Single(Game.Cards(ev)));
    }

    [Fact]
    public void KeptHuntHidesTheBriefcaseAndPinsNothingExtra()
    {
        var job = Game.Job<SideJobMissingPerson>(DDSDiscoverItems);
        Game.With(Plugin.SkipPhotoBriefcase, false, () =>
        {
            job.AcceptJob();
            // 1 equals the one block, so the stub's tick calls AcquireInfo.
            job.introStage = 1;
            job.ObjectiveStateLoop();
        });
        Assert.Single(job.activeJobItems);
        Assert.True(job.infoAcquired);
        Assert.All(job.jobInfo, ev => Assert.Empty(Game.Cards(ev)));
    }

    [Fact]
    public void RevengeWithoutItsMeetupGetsTheTargetsHome()
    {
        var job = Game.Job<SideJobRevenge>(SideMissionInitialNpcMeeting);
        job.AcceptJob();
        job.ObjectiveStateLoop();
        Assert.Single(Game.Cards(job.purp.home.evidenceEntry));
        var met = Game.Job<SideJobRevenge>(SideMissionInitialNpcMeeting);
        // The second job is never accepted. With SkipMeetups off, its AcquireInfo pins no home.
        Game.With(Plugin.SkipMeetups, false, () => met.AcquireInfo());
        Assert.Empty(Game.Cards(met.purp.home.evidenceEntry));
    }

    [Fact]
    public void StolenItemStoryPinsAStolenNote()
    {
        var job = Game.Job<SideJobStolenItem>(SideMissionSitDownMeeting);
        (job.stolenItem, job.theftRoom, job.theftTime) = (new Interactable { name = "Watch" }, "Bedroom", 46.25f);
        // A method group, so each call queries the live list again.
        var cards = UnityEngine.Object.FindObjectsOfType<PinnedItemController>;
        var before = cards().Length;
        Game.With(Plugin.StolenItemNote, false, () => DialogController.Instance.AcquireJobInfo(job));
        Assert.Equal(before, cards().Length);
        DialogController.Instance.AcquireJobInfo(job);
        var card = cards().Last();
        Assert.IsType<EvidenceStickyNote>(card.evidence);
        // 46.25 hours less 24 leaves 22.25, which is 22:15.
        Assert.Equal("Stolen: Watch, Bedroom, 22:15", ClearNotes.NoteText(card.evidence));
    }
}
