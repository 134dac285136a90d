/*
 * Runs the chapel stained-glass puzzle, in which fourteen glass pieces are rotated and dropped
 * into slots. Slots are shared among pieces that have the same shape. Until Part01, Part02, Part03
 * and Part05 are all enabled, the puzzle is closed; once they are, Update disables the Back
 * button, writes AllPartsPlaced to the location's MetaProperties and opens the UI. The puzzle's
 * state is read back from those MetaProperties in every check, so the class keeps no phase field
 * of its own. On completion, FinishPuzzle marks the location as finished, closes the view and
 * moves the player back to the CastleChapel location.
 */
using FlatFramework;
using HOGFramework;
using HOGFramework.Constants;
using HOGFramework.model;
using HOGFramework.model.entity;
using HOGFramework.model.scenario.action;
using UnityEngine;

public class CastleChapelPuzzle : CyralinPuzzle
{
    /// <summary>
    /// Only four of the fourteen pieces must be enabled before the puzzle opens. The other pieces
    /// are not part of this check.
    /// </summary>
    string[] neededEntitiesID = new string[] {
        "Part01", "Part02", "Part03", "Part05"
    };

    Entity[] neededEntities;

    public CastleChapelPuzzle(Location location) : base(location) { }

    /// <summary>
    /// Unlike the beast chamber puzzle, this class resolves the entities after base.Activate.
    /// Update then depends on Activate having run before CheckNeededEntities is called.
    /// </summary>
    public override void Activate()
    {
        base.Activate();
        neededEntities = new Entity[neededEntitiesID.Length];
        for (int i = 0; i < neededEntities.Length; i++) {
            neededEntities[i] = Location.Entities[neededEntitiesID[i]];
        }
    }

    public override bool ShowPuzzleUIAutomatically()
    {
        // The puzzle counts as open only when the stored value is exactly "1".
        // ShowPuzzleUIAutomatically and IsActionAllowed share this test, so change them together.
        return Location.MetaProperties.ContainsKey("AllPartsPlaced") && Location.MetaProperties["AllPartsPlaced"] == "1";
    }

    bool CheckNeededEntities()
    {
        bool allDepicted = true;
        // &= visits every entity rather than stopping at the first disabled one; an empty list
        // would count as complete.
        foreach (Entity entity in neededEntities) {
            allDepicted &= entity.LocationAppearence.Enabled;
        }
        return allDepicted;
    }

    protected override bool IsActionAllowed()
    {
        return Location.MetaProperties.ContainsKey("AllPartsPlaced") && Location.MetaProperties["AllPartsPlaced"] == "1";
    }

    /// <summary>
    /// The base placement handling runs first, and the plaque sound is then added on top of it.
    /// </summary>
    protected override void PiecePlaced(Entity pieceEntity)
    {
        base.PiecePlaced(pieceEntity);
        AudioManager.Instance.PlaySound("Game/CastleChapelPuzzle/Sounds/InsertPlaque.ogg");
    }

    protected override void FinishPuzzle()
    {
        // The flag is written before Close, so it is already set when the view closes and the
        // chapel location is entered.
        Location.MetaProperties["PuzzleFinished"] = "1";
        AudioManager.Instance.PlaySound(Sound.ItemReward);
        Close();
        ScenarioVC.Instance.Action(new EnterLocation(Player.currentPlayer.Locations["CastleChapel"]));
    }

    protected override PuzzleInfo InitPuzzleInfo()
    {
        PuzzleInfo pi = new PuzzleInfo();
        pi.RotationStep = RotationStep.Step45;
        // Pieces of the same shape repeat one shared list of slots, each tagged with a label. For
        // example, Part01, Part06, Part08 and Part13 each list the slots labelled 01, 06, 08 and
        // 13, so any of them may fill any of those slots. Every angle is a multiple of 45, which
        // matches Step45.
        pi.PuzzlePieces = new PuzzlePiece[] {
            new PuzzlePiece(){ Entity = Location.Entities["Part01"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(664, 409), 0, "01"),
                new PiecePosition(new Vector2(448, 544), 0, "06"),
                new PiecePosition(new Vector2(409, 204), 0, "08"),
                new PiecePosition(new Vector2(474, 263), 135, "13"),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part02"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(604, 521), 315, "02"),
                new PiecePosition(new Vector2(568, 484), 0, "03"),
                new PiecePosition(new Vector2(350, 468), 270, "09"),
                new PiecePosition(new Vector2(470, 225), 90, "10"),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part03"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(604, 521), 315, "02"),
                new PiecePosition(new Vector2(568, 484), 0, "03"),
                new PiecePosition(new Vector2(350, 468), 270, "09"),
                new PiecePosition(new Vector2(470, 225), 90, "10"),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part04"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(568, 520), 0, "04"),
                new PiecePosition(new Vector2(350, 209), 90, "12"),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part05"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(512, 460), 0, "05#1"),
                new PiecePosition(new Vector2(633, 521), 180, "05#2"),
                new PiecePosition(new Vector2(471, 418), 45, "11#1"),
                new PiecePosition(new Vector2(512, 547), 225, "11#2"),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part06"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(664, 409), 0, "01"),
                new PiecePosition(new Vector2(448, 544), 0, "06"),
                new PiecePosition(new Vector2(409, 204), 0, "08"),
                new PiecePosition(new Vector2(474, 263), 135, "13"),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part07"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(508, 544), 0, "07#1"),
                new PiecePosition(new Vector2(569, 544), 90, "07#2"),
                new PiecePosition(new Vector2(569, 605), 180, "07#3"),
                new PiecePosition(new Vector2(508, 605), 270, "07#4"),
                new PiecePosition(new Vector2(351, 410), 0, "14#1"),
                new PiecePosition(new Vector2(411, 410), 90, "14#2"),
                new PiecePosition(new Vector2(411, 470), 180, "14#3"),
                new PiecePosition(new Vector2(351, 470), 270, "14#4"),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part08"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(664, 409), 0, "01"),
                new PiecePosition(new Vector2(448, 544), 0, "06"),
                new PiecePosition(new Vector2(409, 204), 0, "08"),
                new PiecePosition(new Vector2(474, 263), 135, "13"),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part09"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(604, 521), 315, "02"),
                new PiecePosition(new Vector2(568, 484), 0, "03"),
                new PiecePosition(new Vector2(350, 468), 270, "09"),
                new PiecePosition(new Vector2(470, 225), 90, "10"),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part10"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(604, 521), 315, "02"),
                new PiecePosition(new Vector2(568, 484), 0, "03"),
                new PiecePosition(new Vector2(350, 468), 270, "09"),
                new PiecePosition(new Vector2(470, 225), 90, "10"),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part11"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(512, 460), 0, "05#1"),
                new PiecePosition(new Vector2(633, 521), 180, "05#2"),
                new PiecePosition(new Vector2(471, 418), 45, "11#1"),
                new PiecePosition(new Vector2(512, 547), 225, "11#2"),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part12"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(568, 520), 0, "04"),
                new PiecePosition(new Vector2(350, 209), 90, "12"),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part13"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(664, 409), 0, "01"),
                new PiecePosition(new Vector2(448, 544), 0, "06"),
                new PiecePosition(new Vector2(409, 204), 0, "08"),
                new PiecePosition(new Vector2(474, 263), 135, "13"),
            }},

            new PuzzlePiece(){ Entity = Location.Entities["Part14"], CorrectPositions = new PiecePosition[]{
                new PiecePosition(new Vector2(508, 544), 0, "07#1"),
                new PiecePosition(new Vector2(569, 544), 90, "07#2"),
                new PiecePosition(new Vector2(569, 605), 180, "07#3"),
                new PiecePosition(new Vector2(508, 605), 270, "07#4"),
                new PiecePosition(new Vector2(351, 410), 0, "14#1"),
                new PiecePosition(new Vector2(411, 410), 90, "14#2"),
                new PiecePosition(new Vector2(411, 470), 180, "14#3"),
                new PiecePosition(new Vector2(351, 470), 270, "14#4"),
            }},
        };
        pi.PositionRange = new FlatBounds(154, 155, 680, 512);
        pi.PositionCheckRange = 20;
        pi.AngleCheckRange = 20;
        pi.Rotator = Location.Entities["Rotator"];
        return pi;
    }

    public override Hint Hint()
    {
        // The same test as IsActionAllowed decides which hint to give, so the puzzle-specific hint
        // appears only after the puzzle opens.
        if (!IsActionAllowed()) {
            return base.Hint();
        }

        return new Hint("$Complete the picture by rotating and placing the glass pieces.$", new Hint.Position[0]);
    }

    public override void Update()
    {
        base.Update();
        // This checks only that the key exists, while the other checks also need the value "1";
        // any stored value stops the scan.
        if (!Location.MetaProperties.ContainsKey("AllPartsPlaced")) {
            if (CheckNeededEntities()) {
                //disable Back button
                Location.Entities["Back"].LocationAppearence.Performance.Enabled = false;

                Location.MetaProperties["AllPartsPlaced"] = "1";
                (GameController.Instance.GetLocationVC(Location) as CloseupPuzzleVC).EnablePuzzleUI();
            }
        }
    }
}
