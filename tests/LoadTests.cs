/*
 * Loads the plugin once for every test in the "plugin" collection and checks what loading
 * produces. It also provides the Game helpers the other test files build on. Loaded captures
 * console output while Plugin.Load runs, then sets the font, desktop mode and SessionData object
 * that the other tests read. LoadTests counts config entries, job types and patch classes by
 * reflection and matches log lines. Game builds jobs with chosen intro blocks, flips a setting for
 * the span of an action, finds pinned cards, and steps every behaviour's Update in 0.1-second
 * ticks.
 */
using System;
using System.IO;
using System.Reflection;
using HarmonyLib;
using BepInEx.Configuration;
using TMPro;

namespace SoDNoMoreSidejobHassle.Tests;

// Loads the plug-in once, the way the loader does: its Harmony patches are process-wide.
public class Loaded
{
    /// <summary>
    /// Everything written to the console during Load, kept so tests can search it.
    /// </summary>
    public readonly string Log;

    public Loaded()
    {
        var console = Console.Out;
        var log = new StringWriter();
        // Output goes to a StringWriter only while Load runs; finally restores the console even if
        // Load throws.
        Console.SetOut(log);
        try { new Plugin().Load(); }
        finally { Console.SetOut(console); }
        Log = log.ToString();
        // These are set after Load, so they are in place before any test in the collection runs.
        DDSControls.Instance.clearModeFont = new TMP_FontAsset { name = "clear" };
        InterfaceController.Instance.desktopMode = true;
        new GameObject().AddComponent<SessionData>();
    }
}

/// <summary>
/// xUnit shares one Loaded instance across all classes marked with this collection, and it never
/// runs their tests in parallel with each other.
/// </summary>
[CollectionDefinition("plugin")]
public class PluginCollection : ICollectionFixture<Loaded> { }

[Collection("plugin")]
public class LoadTests(Loaded plugin)
{
    [Fact]
    public void LoadBindsEverySettingPatchesTheGameAndAddsTheCheatBehaviour()
    {
        // Fields are matched by generic type name because the T of ConfigEntry<T> varies; all 18
        // must exist and be bound.
        var entries = typeof(Plugin).GetFields(BindingFlags.Static | BindingFlags.NonPublic).Where(f => f.FieldType.Name == "ConfigEntry`1");
        Assert.Equal(18, entries.Count());
        Assert.All(entries, f => Assert.NotNull(f.GetValue(null)));
        Assert.Equal(7, Plugin.JobTypes.Count);
        // Every class with a Harmony patch attribute has its patch on the game method it names.
        var applied = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo).SelectMany(i => i.Prefixes.Concat(i.Postfixes))
            .Select(p => p.PatchMethod.DeclaringType).ToHashSet();
        // A class counts if it carries HarmonyPatch itself or on one of its static non-public
        // methods.
        var patchClasses = typeof(Plugin).Assembly.GetTypes().Where(t => t.IsDefined(typeof(HarmonyPatch))
            || t.GetMethods(BindingFlags.Static | BindingFlags.NonPublic).Any(m => m.IsDefined(typeof(HarmonyPatch)))).ToHashSet();
        Assert.Equal(17, patchClasses.Count);
        // Every patch class must appear among the applied ones; other applied classes are allowed.
        Assert.Subset(applied, patchClasses);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<CheatNoteBehaviour>());
        Assert.Contains("=== SoDNoMoreSidejobHassle 1.4.4 starting cheatLoc=True cheatBind=LeftAlt plus C skipPhone=True", plugin.Log);
        Assert.Contains("[HASSLE] effective phone=skip meet=skip briefcase=skip", plugin.Log);
        Assert.Contains("[HASSLE] Skip-only build. Reduce flags are ignored.", plugin.Log);
    }
}

// The game's side: jobs, frames and windows, as the example builds them.
static class Game
{
    /// <summary>
    /// Builds an intro preset named after T, with one block per element type in the given order.
    /// Poster and purp share one home, and jobInfo gets three entries. Every call makes new
    /// objects, so jobs never share state.
    /// </summary>
    internal static T Job<T>(params SideMissionIntroPreset.SideMissionElementType[] blocks) where T : SideJob, new()
    {
        var intro = new SideMissionIntroPreset { name = typeof(T).Name };
        intro.blocks.AddRange(blocks.Select(b => new SideMissionIntroPreset.Block { elementType = b }));
        var home = new NewAddress { name = "Elm 12", evidenceEntry = new Evidence() };
        return new T
        {
            preset = new JobPreset { name = typeof(T).Name }, chosenIntro = new SideMissionIntro { preset = intro }, reward = 100,
            poster = new Human { home = home }, jobInfo = { new Evidence(), new Evidence(), new Evidence() },
            purp = new Human { citizenName = "Ada", home = home, evidenceEntry = new Evidence(), job = new Occupation { title = "Clerk", workplace = new NewAddress { name = "Dock" } } },
        };
    }

    internal static void With<T>(ConfigEntry<T> entry, T value, Action body)
    {
        // The old value is restored in finally, so a failing assertion inside body still leaves
        // the setting as it was.
        var old = entry.Value;
        entry.Value = value;
        try { body(); }
        finally { entry.Value = old; }
    }

    /// <summary>
    /// Returns every pinned card that shows the given evidence.
    /// </summary>
    internal static PinnedItemController[] Cards(Evidence ev) => UnityEngine.Object.FindObjectsOfType<PinnedItemController>().Where(c => c.evidence == ev).ToArray();

    // Each behaviour's Update, the way Unity calls it.
    internal static void Frames(float seconds)
    {
        // Each tick advances unscaledTime by 0.1 and calls the non-public Update of every
        // behaviour found, skipping those without one; ticks run while t stays below seconds, so 1
        // second gives roughly ten ticks.
        for (var t = 0f; t < seconds; t += 0.1f)
        {
            Time.unscaledTime += 0.1f;
            foreach (var b in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
                b.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(b, null);
            // Pressed keys are cleared after each tick so a press counts for one frame only.
            Input.pressed.Clear();
        }
    }
}
