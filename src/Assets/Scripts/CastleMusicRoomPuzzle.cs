/*
 * Runs a crank-organ puzzle that starts once the wheel, crank and keyboard entities are all
 * visible. Clicking the crank then swaps it for a rotating crank, and only after that do the
 * twelve keyboard buttons play notes. Mouse events record which button is held, and Update turns a
 * change of held button into a played note, a glow highlight and an entry in a four-note rolling
 * window. When the first letters of that window spell "FACE", Skip marks the puzzle solved, lets
 * the crank animation finish once and plays the emerald animation.
 */
using FlatFramework;
using HOGFramework.model;
using HOGFramework.model.scenario.reaction;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CastleMusicRoomPuzzle : PuzzleScript
{
    private bool puzzleStarted;
    private bool crankRotating;
    private bool solved;

    private readonly List<string> noteSequence = new List<string>();
    /// <summary>
    /// Glow entities Btn01Glow to Btn12Glow, indexed like notes, so index i lights the key that
    /// plays notes[i].
    /// </summary>
    private readonly Entity[] buttonHighlights;
    private readonly string[] notes;

    /// <summary>
    /// Together with pressedButtonIndex, this lets Update play a note only when the held button
    /// changes; -1 means no button is held.
    /// </summary>
    private int previousPressedButtonIndex = -1;
    private int pressedButtonIndex = -1;
    private AudioManager.AudioEntry currentSound;
    private AudioManager.AudioEntry crankLoopSound;

    public CastleMusicRoomPuzzle(Location location) : base(location)
    {
        buttonHighlights = new Entity[12];
        for (int i = 0; i < 12; i++)
        {
            buttonHighlights[i] = Location.Entities[string.Format("Btn{0:00}Glow", i + 1)];
        }

        notes = new string[12] { "F1", "G1", "A1", "B1", "C2", "D2", "E2", "F2", "G2", "A2", "B2", "C3" };
    }

    private bool AllItemsPresent()
    {
        return GetEntity("Wheel").LocationAppearence.Enabled &&
               GetEntity("Crank").LocationAppearence.Enabled &&
               GetEntity("Keyboard").LocationAppearence.Enabled;
    }

    private bool Check()
    {
        // Fewer than four notes can't match.
        if (noteSequence.Count != 4)
        {
            return false;
        }

        const string correctSequence = "FACE";
        for (int i = 0; i < 4; i++)
        {
            // Only the letter is compared, so any octave counts: F1 A1 C2 E2 and F2 A2 C3 E2 both
            // solve the puzzle.
            if (noteSequence[i].Substring(0, 1) != correctSequence.Substring(i, 1))
            {
                return false;
            }
        }

        return true;
    }

    private void StopCrankSound()
    {
        if (crankLoopSound != null)
        {
            crankLoopSound.AudioSource.Stop();
            crankLoopSound = null;
        }
    }

    private void AddNoteToSequence(string note)
    {
        // Keeps a window of the last four notes and drops the oldest, so a correct run can follow
        // wrong notes.
        if (noteSequence.Count == 4)
        {
            noteSequence.RemoveAt(0);
        }

        noteSequence.Add(note);

        if (Check())
        {
            Skip();
        }
    }

    private void EntityMouseEvent(Entity entity)
    {
        // Keys respond only after the puzzle has started, before it is solved and while the crank
        // is turning.
        if (!puzzleStarted || solved || !crankRotating)
        {
            return;
        }

        pressedButtonIndex = -1;
        if (Input.GetMouseButton(0))
        {
            if (entity.ID.StartsWith("Btn"))
            {
                // The two characters after "Btn" give a 1-based number, so "Btn07" yields index 6,
                // note "E2". Because this also runs on mouse enter, dragging across keys with the
                // button held plays each key.
                pressedButtonIndex = Convert.ToInt32(entity.ID.Substring(3, 2)) - 1;
            }
        }
    }

    private void HandleCrankSound()
    {
        // The loop plays while the rotating crank is shown and its animation runs, and stops once
        // the emerald is visible.
        var isRunning = GetEntity("CrankRotating").LocationAppearence.Enabled &&
                        (GetEntityComponent<EntityLocationAppearenceVC>("CrankRotating").Graphics as FlatAnimation).IsPlaying &&
                        !Location.Entities["Emerald"].LocationAppearence.Enabled;

        if (isRunning)
        {
            // A null AudioSource counts as finished, so a new looping sound is started.
            if (crankLoopSound == null || crankLoopSound.AudioSource == null)
            {
                crankLoopSound = AudioManager.Instance.PlaySound("Game/CastleMusicRoomPuzzle/Sounds/CrankLoop.ogg");
                crankLoopSound.AudioSource.loop = true;
            }
        }

        if (!isRunning && crankLoopSound != null)
        {
            crankLoopSound.AudioSource.Stop();
            crankLoopSound = null;
        }
    }

    public override bool ShowPuzzleUIAutomatically()
    {
        return false;
    }

    public override void Skip()
    {
        base.Skip();
        solved = true;

        if (GetEntity("CrankRotating").LocationAppearence.Enabled)
        {
            var animation = GetEntityComponent<EntityLocationAppearenceVC>("CrankRotating").Graphics as FlatAnimation;
            // Set to play once so the crank animation stops at the end of its current run instead
            // of looping.
            animation.animation.wrapMode = WrapMode.Once;
        }

        LocationVC.PlayAnimation("Emerald");
    }

    public override void Close()
    {
        base.Close();
        StopCrankSound();
        // Leaves the close-up through a scenario reaction after the crank sound has been stopped.
        ScenarioReactionVC.Invoke(new ExitCloseUp());
    }

    public override bool EntityMouseDown(Entity entity)
    {
        EntityMouseEvent(entity);

        return base.EntityMouseDown(entity);
    }

    public override void EntityMouseEnter(Entity entity)
    {
        base.EntityMouseEnter(entity);
        EntityMouseEvent(entity);
    }

    public override void EntityMouseLeave(Entity entity)
    {
        base.EntityMouseLeave(entity);
        // Leaving a key releases it; Update then stops its note.
        pressedButtonIndex = -1;
    }

    public void Crank_MouseDown()
    {
        if (!puzzleStarted || solved)
        {
            if (!puzzleStarted)
            {
                // Shown only before the puzzle starts; after solving, clicks are ignored silently.
                GameController.Instance.ShowTextHint("I can't wind it up until I add the rest of the missing parts...");
            }

            return;
        }

        crankRotating = true;
        GetEntity("Crank").LocationAppearence.Enabled = false;
        GetEntity("CrankRotating").LocationAppearence.Enabled = true;
    }

    public override void Activate()
    {
        base.Activate();
    }

    public override Hint Hint()
    {
        if (!puzzleStarted || solved)
        {
            return base.Hint();
        }

        return crankRotating ?
            new Hint("$I should enter the correct notes on the keyboard. What did the Parrot say?$") :
            new Hint("$I should turn the crank$", new Hint.EntityPosition(GetEntity("Crank")));
    }

    public override void Update()
    {
        base.Update();

        HandleCrankSound();

        var puzzleUiComponent = LocationVC as PuzzleVC;
        // ShowPuzzleUIAutomatically returns false, so the UI is enabled here once the puzzle
        // starts, and the "ToMusicRoom" performance is turned off at the same time.
        if (puzzleStarted && !solved && puzzleUiComponent != null && !puzzleUiComponent.PuzzleUIEnabled)
        {
            Location.Entities["ToMusicRoom"].LocationAppearence.Performance.Enabled = false;
            puzzleUiComponent.EnablePuzzleUI();
        }

        if (solved && puzzleUiComponent != null && puzzleUiComponent.PuzzleUIEnabled)
        {
            puzzleUiComponent.DisablePuzzleUI();
        }

        // Start is checked after the UI block, so the UI appears on the frame after all items are
        // present.
        if (!puzzleStarted && AllItemsPresent())
        {
            puzzleStarted = true;
        }

        if (puzzleStarted && !solved && crankRotating)
        {
            // Releasing the mouse anywhere ends the held note.
            if (!Input.GetMouseButton(0))
            {
                pressedButtonIndex = -1;
            }

            if (previousPressedButtonIndex != pressedButtonIndex)
            {
                // Any previous note stops on a change, including a change to -1 on release.
                if (currentSound != null)
                {
                    if (currentSound.AudioSource != null)
                    {
                        currentSound.AudioSource.Stop();
                    }

                    currentSound = null;
                }

                if (pressedButtonIndex >= 0)
                {
                    var fileName = string.Format("Game/CastleMusicRoomPuzzle/Sounds/{0}.ogg", notes[pressedButtonIndex]);
                    currentSound = AudioManager.Instance.PlaySound(fileName);
                    AddNoteToSequence(notes[pressedButtonIndex]);
                }
            }

            previousPressedButtonIndex = pressedButtonIndex;
        }
        else
        {
            pressedButtonIndex = -1;
        }

        // Exactly one glow shows for a held key; -1 clears all twelve.
        for (int i = 0; i < 12; i++)
        {
            buttonHighlights[i].LocationAppearence.Enabled = i == pressedButtonIndex;
        }
    }

    public override void LoadFromJson(LitJson.JsonData data)
    {
        base.LoadFromJson(data);
        // Only the three flags are restored; the note window is not saved.
        crankRotating = data.AsBool("CrankRotating");
        puzzleStarted = data.AsBool("PuzzleStarted");
        solved = data.AsBool("Solved");
    }

    public override LitJson.JsonData SaveToJson()
    {
        var data = base.SaveToJson();
        data["CrankRotating"] = crankRotating;
        data["PuzzleStarted"] = puzzleStarted;
        data["Solved"] = solved;
        return data;
    }
}
