/*
 * Checks how the plugin treats a side job's intro blocks. It covers which blocks ShouldSkipBlock
 * drops for each setting and job type, how the objective loop and failure handling step past
 * dropped blocks, and that phone calls are held back for a dropped phone step. Each job comes from
 * Game.Job with only the block types listed. Settings are flipped through Game.With, so each one
 * returns to its prior value afterwards.
 */
namespace SoDNoMoreSidejobHassle.Tests;

[Collection("plugin")]
public class IntroTests
{
    [Fact]
    public void AcceptedJobGetsOneCameraForItsPhotoStep()
    {
        // The item list belongs to the shared controller, so it is cleared first to count only
        // what these accepts add.
        var hands = FirstPersonItemController.Instance.items;
        hands.Clear();
        Game.Job<SideJobSabotage>(DDSPhotoTheEvidence).AcceptJob();
        // Two separate jobs are accepted here, yet Assert.Single below requires exactly one item
        // in the hands, and it must be a Camera.
        Game.Job<SideJobSabotage>(DDSPhotoTheEvidence).AcceptJob();
        Assert.Equal("Camera", Assert.Single(hands).preset.name);
        hands.Clear();
        // With GiveCameraForPhotoJobs off, accepting a photo job adds nothing.
        Game.With(Plugin.GiveCameraForPhotoJobs, false, () => Game.Job<SideJobSabotage>(DDSPhotoTheEvidence).AcceptJob());
        Assert.Empty(hands);
    }

    [Fact]
    public void ObjectiveLoopStepsPastDroppedBlocksToTheInfo()
    {
        // The loop is expected to leave introStage at 2, the photo block, after passing the phone
        // and meetup blocks before it.
        var job = Game.Job<SideJobSabotage>(DDSPhoneCallTriggeredByPlayer, SideMissionInitialNpcMeeting, DDSPhotoTheEvidence, SideMissionSitDownMeeting);
        job.ObjectiveStateLoop();
        Assert.Equal(2, job.introStage);
        // Moving on to the sit-down block and looping again must end the intro with infoAcquired
        // set.
        job.introStage = 3;
        job.ObjectiveStateLoop();
        Assert.True(job.infoAcquired);
    }

    [Fact]
    public void IntroCallsWaitUntilTheInfoWhenThePhoneStepIsDropped()
    {
        var calls = TelephoneController.Instance.activeCalls;
        var phone = Game.Job<SideJobAffair>(DDSPayItForward);
        var other = Game.Job<SideJobAffair>(SideMissionInitialNpcMeeting);
        // Both CreateNewCall overloads, by number and by Telephone, add nothing for the job with a
        // dropped phone step while infoAcquired is false; the job without that step gets its call.
        TelephoneController.Instance.CreateNewCall(1, 2, null, null, phone);
        TelephoneController.Instance.CreateNewCall(new Telephone(), new Telephone(), null, null, phone);
        TelephoneController.Instance.CreateNewCall(1, 2, null, null, other);
        Assert.Equal([other], calls);
        phone.infoAcquired = true;
        // Once infoAcquired is set, the held job's call is added after the other one.
        TelephoneController.Instance.CreateNewCall(new Telephone(), new Telephone(), null, null, phone);
        Assert.Equal([other, phone], calls);
        // activeCalls belongs to the shared controller, so it is emptied for later tests.
        calls.Clear();
    }

    [Fact]
    public void EarlyFailIsIgnoredOnlyForADroppedPhoneOrMeetup()
    {
        // A phone-intro job and a meetup-intro job both ignore TriggerFail until infoAcquired is
        // set, after which the failure sticks.
        foreach (var dropped in new[] { Game.Job<SideJobAffair>(DDSCallStrangerIntro), Game.Job<SideJobAffair>(DDSSalarymanMeetup) })
        {
            dropped.TriggerFail("late");
            Assert.False(dropped.failed);
            dropped.infoAcquired = true;
            dropped.TriggerFail("late");
            Assert.True(dropped.failed);
        }
        // The sit-down block of a stolen-item job is kept, so its early fail applies at once.
        var kept = Game.Job<SideJobStolenItem>(SideMissionSitDownMeeting);
        kept.TriggerFail("late");
        Assert.True(kept.failed);
    }

    [Fact]
    public void ShouldSkipBlockLeavesVanillaWhatTheSettingsAndJobsKeep()
    {
        var affair = Game.Job<SideJobAffair>();
        // The phone block of an affair job is skipped by default.
        Assert.True(Plugin.ShouldSkipBlock(affair, DDSPhoneCallTriggeredByPlayer));
        // Turning off the "Affair" job type leaves that job's blocks alone.
        Game.With(Plugin.JobTypes["Affair"], false, () => Assert.False(Plugin.ShouldSkipBlock(affair, DDSPhoneCallTriggeredByPlayer)));
        // An affair job whose intro has a car trigger keeps its initial meeting.
        Assert.False(Plugin.ShouldSkipBlock(Game.Job<SideJobAffair>(DDSCarTrigger), SideMissionInitialNpcMeeting));
        Assert.False(Plugin.ShouldSkipBlock(Game.Job<SideJobStealBriefcase>(), DDSDiscoverItems));
        Assert.False(Plugin.ShouldSkipBlock(Game.Job<SideJobStolenItem>(), SideMissionSitDownMeeting));
        Assert.True(Plugin.ShouldSkipBlock(Game.Job<SideJobStolenItem>(), SideMissionInitialNpcMeeting));
        // The sit-down block of an affair job is dropped, though a stolen-item job keeps it.
        Assert.True(Plugin.ShouldSkipBlock(affair, SideMissionSitDownMeeting));
        // Each skip setting governs its own group: the payphone, bar meetups, and the photo and
        // briefcase group, which includes the incoming letter.
        Game.With(Plugin.SkipPayphone, false, () => Assert.False(Plugin.ShouldSkipBlock(affair, DDSPayItForward)));
        Game.With(Plugin.SkipMeetups, false, () => Assert.False(Plugin.ShouldSkipBlock(affair, DDSMeetNpcInBar)));
        Game.With(Plugin.SkipPhotoBriefcase, false, () => Assert.False(Plugin.ShouldSkipBlock(affair, IncomingLetterDDS)));
    }
}
