/*
 * Checks which leads a posted job applies and how the details tab shows them. Posted builds an
 * affair job, fills its lead pool and calls PickPoolLead. The tests then read appliedLeads and the
 * text written into a details window. Every changed setting, the chainloader's plugin table and
 * the patch cache are put back afterwards.
 */
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;
using TMPro;
using static JobPreset.LeadEvidence;

namespace SoDNoMoreSidejobHassle.Tests;

[Collection("plugin")]
public class LeadTests
{
    static SideJob Posted(params JobPreset.LeadEvidence[] pool)
    {
        var job = Game.Job<SideJobAffair>();
        job.leadPool.AddRange(pool);
        job.PickPoolLead();
        return job;
    }

    [Fact]
    public void PostedJobGetsExtraLeadsButNeverNameHomeOrWork()
    {
        // From seven pool leads, four are applied in pool order; home, work and height are left
        // out.
        Assert.Equal([purpsName, purpsHair, purpsEyes, purpsBuild], Posted(purpsName, purpsHome, purpsHair, purpsWork, purpsEyes, purpsBuild, purpsHeight).appliedLeads);
        // When only name, home and work are available, name alone is applied.
        Assert.Equal([purpsName], Posted(purpsName, purpsHome, purpsWork).appliedLeads);
        // UseVanillaLeads brings the count down to a single lead.
        Game.With(Plugin.UseVanillaLeads, true, () => Assert.Single(Posted(purpsName, purpsHair).appliedLeads));
        // Registering that plugin id in the chainloader also brings it down to one lead; the table
        // is cleared in finally so other tests never see the entry.
        IL2CPPChainloader.Instance.Plugins["Sclamy.SideStreet"] = null;
        try { Assert.Single(Posted(purpsName, purpsHair).appliedLeads); }
        finally { IL2CPPChainloader.Instance.Plugins.Clear(); }
    }

    [Fact]
    public void DetailsTabListsTheLeadsFromOpeningAndFollowsTheCase()
    {
        var job = Posted(purpsHair, purpsEyes);
        var window = new GameObject();
        var details = window.AddComponent<ObjectivesContentController>();
        details.job = job;
        details.detailsText = window.AddComponent<TextMeshProUGUI>();
        // Setting up the InfoWindow is what fills detailsText for the job.
        window.AddComponent<InfoWindow>().Setup(new Evidence());
        // The list follows a blank line, with one lead per line in applied order.
        Assert.EndsWith("\n\nLeads:\npurpsHair\npurpsEyes", details.detailsText.text);
        // With LeadsAfterAccept off, accepting the job takes the list out of the text.
        Game.With(Plugin.LeadsAfterAccept, false, () =>
        {
            job.AcceptJob();
            Assert.DoesNotContain("Leads:", details.detailsText.text);
        });
        // Resolving the case refreshes the text, which then shows the accepted state followed by
        // the leads.
        job.thisCase.Resolve();
        Assert.Contains("accepted\n\nLeads:", details.detailsText.text);

        // Left to LeadHints when its prefix is on the update; the lookup is cached, so reset it.
        var cache = typeof(Plugin).GetField("leadHints", BindingFlags.Static | BindingFlags.NonPublic);
        var harmony = new Harmony("LeadHints");
        // The prefix returns void, so the original still runs; only the presence of the patch
        // matters.
        harmony.Patch(AccessTools.Method(typeof(ObjectivesContentController), "UpdateJobDetails"), new HarmonyMethod(typeof(LeadTests), nameof(LeadHints)));
        // -1 clears the cached lookup so the plugin looks for the patch again.
        cache.SetValue(null, -1);
        try
        {
            details.UpdateJobDetails();
            Assert.DoesNotContain("Leads:", details.detailsText.text);
        }
        finally
        {
            harmony.UnpatchAll("LeadHints");
            // Reset once more so the lookup that found the patch does not carry over into later
            // tests.
            cache.SetValue(null, -1);
        }
    }

    static void LeadHints() { }
}
