/*
 * Runs the twelve-piece reconstruction puzzle in the castle beast chamber, in two phases. During
 * the first phase, Update polls the scene until every required part entity is enabled; it then
 * locks the exits, sets allPartsPlaced and opens the puzzle UI. During the second phase,
 * InitPuzzleInfo supplies the target layout that the inherited puzzle logic drives, and
 * FinishPuzzle snaps every piece into place and triggers the story follow-ups. The allPartsPlaced
 * flag gates the UI, the hint text and whether actions are allowed. SaveToJson and LoadFromJson
 * persist the flag so that Activate can reopen the UI after a reload.
 */
using FlatFramework;
using HOGFramework;
using HOGFramework.Constants;
using HOGFramework.model;
using HOGFramework.model.entity;
using HOGFramework.model.scenario.action;
using LitJson;
using UnityEngine;

public class CastleBeastChamberPuzzle : CyralinPuzzle
{
    /// <summary>
    /// Holds the same twelve IDs as the pieces in InitPuzzleInfo, so Part02 and Part08 are not
    /// required here; add or remove IDs in both places together.
    /// </summary>
    static string[] neededEntitiesID = new string[] {
        "Part01", "Part03", "Part04", "Part05", "Part06", "Part07", "Part09", "Part10", "Part11", "Part12", "Part13", "Part14"
    };

    Entity[] neededEntities;
    /// <summary>
    /// Becomes true only once, in Update, or is restored by LoadFromJson; nothing in this class
    /// sets it back to false.
    /// </summary>
    bool allPartsPlaced;

    public CastleBeastChamberPuzzle(Location location) : base(location) { }

    /// <summary>
    /// Uses &amp;= instead of an early return, so every entity is checked; an empty array would
    /// return true.
    /// </summary>
    bool CheckNeededEntities()
    {
        bool allDepicted = true;
        foreach (Entity entity in neededEntities) {
            allDepicted &= entity.LocationAppearence.Enabled;
        }
        return allDepicted;
    }

    public override bool ShowPuzzleUIAutomatically()
    {
        return allPartsPlaced;
    }

    protected override bool IsActionAllowed()
    {
        return allPartsPlaced;
    }

    /// <summary>
    /// The entities are resolved before base.Activate so that neededEntities is ready before any
    /// Update call needs it.
    /// </summary>
    public override void Activate()
    {
        neededEntities = new Entity[neededEntitiesID.Length];
        for (int i = 0; i < neededEntities.Length; i++) {
            neededEntities[i] = Location.Entities[neededEntitiesID[i]];
        }
        base.Activate();
        // After a reload with all parts placed, this reopens the UI. The PuzzleFinished key, set
        // in FinishPuzzle, stops it from reopening once the puzzle is solved.
        if (allPartsPlaced && !Location.MetaProperties.ContainsKey("PuzzleFinished")) {
            (LocationVC as PuzzleVC).EnablePuzzleUI();
        }
    }

    public override Hint Hint()
    {
        if (!allPartsPlaced) {
            return base.Hint();
        }

        return new HOGFramework.model.Hint("$This looks like a good place to reconstruct a torn up letter$");
    }

    public override void Update()
    {
        base.Update();
        // The flag makes this block run once. Later frames skip the entity scan.
        if (!allPartsPlaced) {
            if (CheckNeededEntities()) {
                //disable Back button
                Location.Entities["Back"].LocationAppearence.Performance.Enabled = false;
                Location.Entities["ToBeastChamber"].LocationAppearence.Performance.Enabled = false;

                allPartsPlaced = true;
                (LocationVC as PuzzleVC).EnablePuzzleUI();
            }
        }
    }

    protected override PuzzleInfo InitPuzzleInfo()
    {
        PuzzleInfo pi = new PuzzleInfo();
        // Every target angle below is 0, so a piece must be rotated back to its starting
        // orientation in 45-degree steps.
        pi.RotationStep = RotationStep.Step45;
        // Each piece has exactly one correct position. FinishPuzzle relies on this when it reads
        // CorrectPositions[0].
        pi.PuzzlePieces = new PuzzlePiece[] {
            new PuzzlePiece(){ Entity = Location.Entities["Part01"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(338, 499), 0),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part03"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(545, 554), 0),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part04"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(344, 355), 0),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part05"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(413, 412), 0),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part06"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(538, 421), 0),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part07"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(616, 419), 0),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part09"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(518, 328), 0),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part10"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(438, 248), 0),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part11"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(375, 143), 0),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part12"], CorrectPositions = new PiecePosition[]{
                new PiecePosition (new Vector2(511, 157), 0),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part13"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(608, 171), 0),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part14"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(632, 193), 0),
            }},
        };
        pi.PositionRange = new FlatBounds(273, 108, 550, 600);
        pi.PositionCheckRange = 20;
        pi.AngleCheckRange = 20;
        pi.Rotator = Location.Entities["Rotator"];
        return pi;
    }

    protected override void FinishPuzzle()
    {
        // Snaps each piece to its solution. The position comes from the first correct position,
        // and the size is kept by doubling the half-size extents. For example, extents of (30, 20)
        // give a 60 by 40 box at (338, 499) for Part01.
        for (int i = 0; i < puzzleInfo.PuzzlePieces.Length; i++) {
            Entity entity = puzzleInfo.PuzzlePieces[i].Entity;
            entity.LocationAppearence.Rotation = 0;
            entity.LocationAppearence.Bounds = new FlatBounds(puzzleInfo.PuzzlePieces[i].CorrectPositions[0].Pos.x, puzzleInfo.PuzzlePieces[i].CorrectPositions[0].Pos.y, entity.LocationAppearence.Bounds.Extents.x * 2, entity.LocationAppearence.Bounds.Extents.y * 2);
        }

        // A piece still held when the puzzle completes is released before the UI is disabled.
        if (selectedPiece != null) {
            DeselectPiece();
        }
        (LocationVC as PuzzleVC).DisablePuzzleUI();

        // Besides marking the puzzle as done for Activate, this enables the tavern back-room
        // puzzle and queues the objective, the journal entry, the voice line and the Block entity,
        // in that order, on MainChannel.
        Location.MetaProperties["PuzzleFinished"] = "1";
        Player.currentPlayer.Locations["TownTavernBackRoomPuzzle"].MetaProperties["PuzzleEnabled"] = "1";
        MainChannel.AddCompleteObjective("ReturnToCastle");
        MainChannel.Enqueue(new AddJournalEntryState(Location, "Entry32", false));
        MainChannel.Enqueue(new PlaySoundState(Location, "JugglerVO", "Voice/CastleBeastChamber/Dana RoweBeastChamberLetterToPrinceVO.ogg"));
        MainChannel.AddEntityShowing("Block", true, true);

        AudioManager.Instance.PlaySound(Sound.ItemReward);
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        // Restores the phase after base.LoadFromJson, using the key that SaveToJson writes.
        allPartsPlaced = data.AsBool("AllPartsPlaced");
    }

    public override JsonData SaveToJson()
    {
        JsonData json = base.SaveToJson();
        json["AllPartsPlaced"] = allPartsPlaced;
        return json;
    }
}
