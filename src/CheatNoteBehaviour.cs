/*
 * Watches for the cheat key in every frame. When the key is pressed this frame with its modifier
 * held, it finds the first window whose sticky-note input is focused and builds a cheat text from
 * the board's active case. For side jobs it takes the job itself, and for murders it takes
 * MurderController. It writes that text into both the input and the note's evidence, then hands
 * the window to ClearNotes.Opened. Any exception is logged instead of leaving Update.
 */
using System;
using UnityEngine;

namespace SoDNoMoreSidejobHassle;

// Writes the case's hidden facts into the focused board note when the cheat bind is pressed.
internal class CheatNoteBehaviour : MonoBehaviour
{
    void Update()
    {
        try
        {
            // The key press is tested first, so the modifier is looked up only in the frame the
            // key goes down.
            if (!Input.GetKeyDown(Plugin.CheatKey.Value) || !ModifierHeld(Plugin.CheatModifier.Value)) return;
            foreach (var window in FindObjectsOfType<InfoWindow>())
            {
                var note = window.GetComponentInChildren<StickyNoteController>(true);
                // Windows without a note and unfocused inputs are passed over, and only the first
                // focused note gets written.
                if (note == null || note.input == null || !note.input.isFocused) continue;
                var text = CheatText(CasePanelController.Instance.activeCase);
                // A case that gets no cheat ends the search, so no later note is tried.
                if (text == null) return;
                note.input.text = text;
                // Clearing first leaves the cheat text as the evidence's only note, dropping any
                // other keys.
                note.evidence.notes.Clear();
                note.evidence.notes["text"] = text;
                // ClearNotes' one try at opening saw no cheat text yet.
                ClearNotes.Opened(window, note.evidence);
                return;
            }
        }
        catch (Exception e) { Plugin.L.LogError("[HASSLE] cheat note failed: " + e); }
    }

    // Left and right Shift, Control and Alt count as the same modifier.
    static bool ModifierHeld(KeyCode modifier)
    {
        // None asks for no modifier, so the bare key is enough.
        if (modifier == KeyCode.None) return true;
        var twin = modifier switch
        {
            KeyCode.LeftShift => KeyCode.RightShift,
            KeyCode.RightShift => KeyCode.LeftShift,
            KeyCode.LeftControl => KeyCode.RightControl,
            KeyCode.RightControl => KeyCode.LeftControl,
            KeyCode.LeftAlt => KeyCode.RightAlt,
            KeyCode.RightAlt => KeyCode.LeftAlt,
            _ => modifier
        };
        // A key without a twin is checked twice against itself. A LeftAlt setting also accepts
        // RightAlt.
        return Input.GetKey(modifier) || Input.GetKey(twin);
    }

    // Null when the board's case gets no cheat.
    static string CheatText(Case c)
    {
        if (c == null) return null;
        var text = "Cheat:";
        // A side-job case whose setting is off fails both branches and gets null, as does any
        // other case type.
        if (c.caseType == Case.CaseType.sideJob && c.job != null && Plugin.CheatRevealItemLocation.Value)
        {
            text += Facts("Target", c.job.purp);
            foreach (var item in c.job.activeJobItems)
                text += "\n" + item.name + ": " + item.location?.name;
        }
        else if (c.caseType == Case.CaseType.murder && Plugin.CheatMurders.Value)
        {
            text += Facts("Killer", MurderController.Instance.currentMurderer);
            foreach (var m in MurderController.Instance.activeMurders)
                text += "\nVictim: " + m.victim?.citizenName + ", weapon " + m.weapon?.name + ", scene " + m.location?.name
                    + (m.meetingPlace != null ? ", ransom or meeting at " + m.meetingPlace.name : "");
        }
        else return null;
        return text;
    }

    static string Facts(string role, Human h)
    {
        // A null person gives "Target: \nHome: \nJob:  at ".
        return "\n" + role + ": " + h?.citizenName + "\nHome: " + h?.home?.name + "\nJob: " + h?.job?.title + " at " + h?.job?.workplace?.name;
    }
}
