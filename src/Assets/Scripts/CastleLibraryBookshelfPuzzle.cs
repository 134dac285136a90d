/*
 * Runs a four-book ordering puzzle. Clicking a book when none is selected marks it and pulses its
 * brightness. Clicking a second book swaps the two books' positions and then checks their
 * left-to-right order. Update waits until all four book entities are visible, then hides
 * "BooksArea" and sets the "PuzzleEnabled" meta property; from then on PuzzleUpdate shows the
 * puzzle UI and drives the pulse. A matching order calls Skip, which records "PuzzleFinished",
 * plays the reward sound and closes the puzzle, while Reset, run by the constructor and Activate,
 * returns the books to their start positions.
 */
using FlatFramework;
using HOGFramework.Constants;
using HOGFramework.model;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

public class CastleLibraryBookshelfPuzzle : PuzzleScript
{
    /// <summary>
    /// Set once the puzzle UI has been enabled; Deactivate clears it so the UI is enabled again on
    /// the next activation.
    /// </summary>
    bool puzzleUIShown;
    string selectedBook = String.Empty;
    Entity selectedBookEntity;
    /// <summary>
    /// Brightness envelope for the selected book: 1 at time 0, 0.5 at time 0.5 and back to 1 at
    /// time 1. SelectBook restarts it, and PuzzleUpdate samples it as a grey level each frame.
    /// </summary>
    CyralinPuzzle.FloatEnv colorEnv = new CyralinPuzzle.FloatEnv(0, true,
        new[] { new CyralinPuzzle.FloatEnv.EnvPoint() { value = 1 }, new CyralinPuzzle.FloatEnv.EnvPoint() { time = 0.5f, value = 0.5f }, new CyralinPuzzle.FloatEnv.EnvPoint() { time = 1, value = 1f } });


    /// <summary>
    /// Solved order, left to right by each book's left edge.
    /// </summary>
    string[] rightSequence = { "BookRiches", "BookPoor", "BookLove", "BookWar" };
    /// <summary>
    /// startPosNames[i] is placed at startPos[i]. By x the books start as Riches, Love, Poor, War,
    /// so swapping BookLove and BookPoor alone gives rightSequence.
    /// </summary>
    string[] startPosNames = { "BookRiches", "BookWar", "BookLove", "BookPoor" };
    Vector2[] startPos = new Vector2[4]{new Vector2(353, 241),
                                        new Vector2(571, 241),
                                        new Vector2(426, 239),
                                        new Vector2(499, 241)};
    /// <summary>
    /// Scratch list that CheckBooks refills and sorts on every check.
    /// </summary>
    List<string> books = new List<string>();

    public CastleLibraryBookshelfPuzzle(Location location) : base(location)
    {
        Reset();
    }

    public override void Deactivate()
    {
        base.Deactivate();
        puzzleUIShown = false;
    }

    public override void Close()
    {
        (LocationVC as PuzzleVC).DisablePuzzleUI();
        base.Close();
    }

    /// <summary>
    /// Only each book's origin changes; every book keeps its current size.
    /// </summary>
    public override void Reset()
    {
        for (int i = 0; i < startPosNames.Length; i++)
        {
            Entity book = Location.Entities[startPosNames[i]];
            Vector2 size = book.LocationAppearence.Bounds.Size;
            book.LocationAppearence.Bounds = FlatBounds.OriginSize(startPos[i], size);
        }
    }

    public override void Skip()
    {
        base.Skip();
        // Once "PuzzleFinished" is "1", PuzzleUpdate also stops pulsing.
        Location.MetaProperties["PuzzleFinished"] = "1";
        AudioManager.Instance.PlaySound(Sound.ItemReward);
        Close();
    }

    public override Hint Hint()
    {
        // The puzzle-specific hint applies only after Update has enabled the puzzle.
        if (Location.MetaProperties.ContainsKey("PuzzleEnabled") && Location.MetaProperties["PuzzleEnabled"] == "1") {
            return new Hint("$Each book acts like a notch in a key. I must put them in the correct order to open the secret passage.$");
        }
        return base.Hint();
    }

    public override void Activate()
    {
        base.Activate();
        Reset();
    }

    public override void Awake()
    {
        base.Awake();
        // Restores the puzzle UI on wake when the puzzle was already enabled.
        if (Location.MetaProperties.ContainsKey("PuzzleEnabled") && Location.MetaProperties["PuzzleEnabled"] == "1") {
            (LocationVC as PuzzleVC).EnablePuzzleUI();
        }
    }

    void SelectBook(Entity book)
    {
        // A non-empty selectedBook is what makes the next book click swap instead of select.
        selectedBook = book.ID;
        selectedBookEntity = book;
        colorEnv.ResetTime();
    }

    /// <summary>
    /// Orders books by the x of their bounds' minimum corner; it only ever returns -1 or 1.
    /// </summary>
    int CompareBooks(string a, string b)
    {
        return Location.Entities[a].LocationAppearence.Bounds.Min.x < Location.Entities[b].LocationAppearence.Bounds.Min.x ? -1 : 1;
    }

    void CheckBooks()
    {
        books.Clear();
        books.Add("BookRiches");
        books.Add("BookWar");
        books.Add("BookLove");
        books.Add("BookPoor");

        // Example: after swapping Love (x 426) and Poor (x 499) from the start layout, the sort
        // gives Riches 353, Poor 426, Love 499, War 571, which equals rightSequence.
        books.Sort(CompareBooks);

        bool check = true;
        for (int i = 0; i < books.Count; i++)
        {
            // All four positions must match; a single mismatch keeps check false.
            check &= books[i] == rightSequence[i];
        }

        if (check)
        {
            Skip();
        }
    }
    void SwapBooks(Entity bookA, Entity bookB)
    {
        // The book is restored to full white before its reference is dropped, because PuzzleUpdate
        // only recolours the selected book and would otherwise leave it at the last pulse grey.
        // The selection is also cleared before CheckBooks, so a solve leaves nothing selected.
        selectedBookEntity.LocationAppearence.Color = new Color(1f, 1f, 1f, 1f);
        selectedBookEntity = null;
        selectedBook = String.Empty;

        var minA = bookA.LocationAppearence.Bounds.Min;
        var sizeA = bookA.LocationAppearence.Bounds.Size;
        var minB = bookB.LocationAppearence.Bounds.Min;
        var sizeB = bookB.LocationAppearence.Bounds.Size;
        // Each book takes the other's origin but keeps its own size. Clicking the selected book a
        // second time swaps it with itself, which leaves its bounds unchanged and simply deselects
        // it.
        bookA.LocationAppearence.Bounds = FlatBounds.OriginSize(minB, sizeA);
        bookB.LocationAppearence.Bounds = FlatBounds.OriginSize(minA, sizeB);

        CheckBooks();
    }

    /// <summary>
    /// The four click handlers differ only in the entity key: a first click selects, and the next
    /// click swaps with the selection.
    /// </summary>
    public void BookRiches_MouseDown()
    {
        if (string.IsNullOrEmpty(selectedBook))
        {
            SelectBook(Location.Entities["BookRiches"]);
        } else
        {
            SwapBooks(selectedBookEntity, Location.Entities["BookRiches"]);
        }

    }

    public void BookWar_MouseDown()
    {
        if (string.IsNullOrEmpty(selectedBook))
        {
            SelectBook(Location.Entities["BookWar"]);
        }
        else
        {
            SwapBooks(selectedBookEntity, Location.Entities["BookWar"]);
        }
    }

    public void BookLove_MouseDown()
    {
        if (string.IsNullOrEmpty(selectedBook))
        {
            SelectBook(Location.Entities["BookLove"]);
        }
        else
        {
            SwapBooks(selectedBookEntity, Location.Entities["BookLove"]);
        }
    }

    public void BookPoor_MouseDown()
    {
        if (string.IsNullOrEmpty(selectedBook))
        {
            SelectBook(Location.Entities["BookPoor"]);
        }
        else
        {
            SwapBooks(selectedBookEntity, Location.Entities["BookPoor"]);
        }
    }
    void PuzzleUpdate()
    {
        if (LocationVC != null && !puzzleUIShown)
        {
            puzzleUIShown = true;
            (LocationVC as PuzzleVC).EnablePuzzleUI();
        }


        // The pulse stops once "PuzzleFinished" is "1".
        if (!Location.MetaProperties.ContainsKey("PuzzleFinished") || Location.MetaProperties["PuzzleFinished"] != "1")
        {
            if (selectedBookEntity != null)
            {
                float currValue = colorEnv.GetCurrValue();
                selectedBookEntity.LocationAppearence.Color = new Color(currValue, currValue, currValue, 1f);

                // The value is read before the envelope advances, so the first frame after a
                // selection uses the envelope's start value.
                colorEnv.Update(Time.deltaTime);
            }
        }
    }

    public override void Update()
    {
        base.Update();
        // The absent "PuzzleEnabled" key limits this block to one run. It fires on the first frame
        // all four books are visible and then sets the key.
        if (!Location.MetaProperties.ContainsKey("PuzzleEnabled") &&
            Location.Entities["BookRiches"].LocationAppearence.Enabled && Location.Entities["BookWar"].LocationAppearence.Enabled &&
            Location.Entities["BookLove"].LocationAppearence.Enabled && Location.Entities["BookPoor"].LocationAppearence.Enabled) {
            Location.Entities["BooksArea"].LocationAppearence.Performance.Enabled = false;
            Location.Entities["BooksArea"].LocationAppearence.Enabled = false;
            Location.MetaProperties["PuzzleEnabled"] = "1";
        }

        if (Location.MetaProperties.ContainsKey("PuzzleEnabled") && Location.MetaProperties["PuzzleEnabled"] == "1") {
            PuzzleUpdate();
        }

    }
}
