/*
 * Sticky-note windows are queued by a postfix on InfoWindow setup and are due 0.2 s later. A
 * postfix on the session update then calls Tick every frame. Tick restyles each due window whose
 * text IsOurs accepts. Once a second in desktop mode, it also restyles the labels of matching
 * pinned cards. Nothing changes while Enabled is false or the clear-mode font cannot be read, and
 * IsOurs rejects every note until the plugin replaces it.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace SoDNoMoreSidejobHassle;

// Puts the game's clear document font on the mod's own notes: in the open note
// window and on the note's card on the board.
internal static class ClearNotes
{
    internal static Func<string, bool> IsOurs = _ => false;
    internal static Func<bool> Enabled = () => true;

    // note windows waiting a moment for their input field to be filled
    static readonly List<(InfoWindow window, float due)> pending = new List<(InfoWindow window, float due)>();
    static float next;

    static TMP_FontAsset Font
    {
        get
        {
            // Null when the controls instance or its font is missing. An error while reading also
            // gives null, which makes Tick return at once and leave queued windows in place.
            try { return DDSControls.Instance?.clearModeFont; }
            catch { return null; }
        }
    }

    internal static string NoteText(Evidence ev)
    {
        var parts = new List<string>();
        try
        {
            var notes = ev.notes;
            if (notes != null)
            {
                var en = notes.GetEnumerator();
                while (en.MoveNext())
                {
                    var kv = en.Current;
                    // Empty values are dropped, so entries "Cheat: x", "" and "y" give "Cheat:
                    // x\ny". An error midway keeps what was already gathered.
                    if (!string.IsNullOrEmpty(kv.Value)) parts.Add(kv.Value);
                }
            }
        }
        catch { }
        return string.Join("\n", parts);
    }

    internal static void Opened(InfoWindow w, Evidence ev)
    {
        if (!Enabled() || ev == null || ev.TryCast<EvidenceStickyNote>() == null) return;
        // Unscaled time keeps the wait running while the time scale is zero.
        pending.Add((w, Time.unscaledTime + 0.2f));
    }

    internal static void Tick()
    {
        if (!Enabled()) return;
        var font = Font;
        if (font == null) return;

        // Walks backwards so RemoveAt never shifts an entry not yet visited.
        for (int i = pending.Count - 1; i >= 0; i--)
        {
            var (window, due) = pending[i];
            // A destroyed window compares equal to null under Unity's equality, so its entry is
            // simply dropped.
            if (window == null)
            {
                pending.RemoveAt(i);
                continue;
            }
            if (Time.unscaledTime < due) continue;
            // The entry is removed before any check, so a window whose note is missing or not ours
            // is tried once only.
            pending.RemoveAt(i);
            try
            {
                var note = window.GetComponentInChildren<StickyNoteController>(true);
                if (note == null || note.input == null || !IsOurs(note.input.text ?? "")) continue;
                note.input.fontAsset = font;
                if (note.input.textComponent != null)
                    note.input.textComponent.font = font;
            }
            catch { }
        }

        // the board cards are checked once a second
        if (Time.unscaledTime < next) return;
        next = Time.unscaledTime + 1f;
        try
        {
            if (InterfaceController.Instance == null || !InterfaceController.Instance.desktopMode) return;
        }
        catch { return; }

        try
        {
            foreach (var pinned in UnityEngine.Object.FindObjectsOfType<PinnedItemController>())
            {
                var ev = pinned?.evidence;
                if (ev == null || ev.TryCast<EvidenceStickyNote>() == null || !IsOurs(NoteText(ev))) continue;
                foreach (var label in pinned.GetComponentsInChildren<TextMeshProUGUI>(true))
                {
                    // Labels already in the clear font are skipped, so the rescan each second does
                    // not reread a font size that auto-sizing has since changed.
                    if (label == null || label.font == font) continue;
                    float size = label.fontSize;
                    label.font = font;
                    label.lineSpacing = 0f;
                    label.characterSpacing = 0f;
                    label.wordSpacing = 0f;
                    label.enableWordWrapping = true;
                    label.enableAutoSizing = true;
                    label.fontSizeMin = 4f;
                    // The old size caps auto-sizing but never below 8: size 6 gives a range of 4
                    // to 8, and size 14 gives 4 to 14.
                    label.fontSizeMax = Mathf.Max(size, 8f);
                }
            }
        }
        catch { }
    }
}

[HarmonyPatch]
internal static class ClearNotesHooks
{
    [HarmonyPostfix]
    [HarmonyPatch(typeof(InfoWindow), "Setup")]
    static void Opened(InfoWindow __instance, Evidence newEv)
    {
        // Errors are swallowed so the game's own setup and update always finish.
        try { ClearNotes.Opened(__instance, newEv); } catch { }
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(SessionData), "Update")]
    static void Tick()
    {
        try { ClearNotes.Tick(); } catch { }
    }
}
