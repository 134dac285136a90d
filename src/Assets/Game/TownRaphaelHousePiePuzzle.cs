/*
 * Runs a drag-and-drop pie recipe puzzle. Pressing a listed ingredient starts a drag, and Update
 * moves it with the mouse and forces its depth. Releasing the button drops it on the mixing bowl
 * or pie plate under the cursor. HandleInteraction then shows and hides entities to advance the
 * recipe: sugar and cornstarch, stir, three berries, stir, pour, crust. Hint reads the same
 * enabled flags to suggest the next step, and the dragged entity always returns to where it was
 * picked up.
 */
using HOGFramework.model;
using UnityEngine;
using System.Collections.Generic;

public class TownRaphaelHousePiePuzzle : PuzzleScript
{
    /// <summary>
    /// Entity being dragged, or null when no drag is in progress; set by EntityMouseDown and
    /// cleared by MouseUp.
    /// </summary>
    private Entity cursorEntity;
    /// <summary>
    /// Bounds center at pick-up, used both to offset the drag and to put the entity back on
    /// release.
    /// </summary>
    private Vector2 cursorEntityOriginalPosition;
    /// <summary>
    /// World mouse position at pick-up; the drag offset is the current mouse position minus this.
    /// </summary>
    private Vector2 mouseDownPosition;

    public TownRaphaelHousePiePuzzle(Location location)
        : base(location)
    {
    }

    /// <summary>
    /// True once all three berry bowls are shown; Update uses it to hide BerriesArea.
    /// </summary>
    bool BerriesPlaced()
    {
        return GetEntity("BowlBlackberries").LocationAppearence.Enabled &&
            GetEntity("BowlRaspberries").LocationAppearence.Enabled &&
            GetEntity("BowlBlueberries").LocationAppearence.Enabled;
    }

    /// <summary>
    /// Checks the two drop targets in list order and returns the first whose performance view
    /// controller hits the world mouse position, so MixingBowl wins where they overlap. An entity
    /// lacking that component is skipped with a warning, and null means nothing is under the
    /// cursor.
    /// </summary>
    Entity GetMouseOverEntity()
    {
        string[] entities = {
            "MixingBowl",
            "PiePlate",
        };
        Vector3 mouse = CameraController.WorldMousePosition;
        foreach (string entity in entities)
        {
            var e = GetEntity(entity);
            var ec = GetEntityComponent<EntityLocationPerformanceVC>(e);
            if (ec == null)
            {
                Debug.LogWarning(string.Format("{0} doesn't have EntityLocationPerformanceVC", e.ID));
                continue;
            }
            if (ec.HitWorld(mouse))
            {
                return e;
            }
        }
        return null;
    }

    void MouseUp()
    {
        if (cursorEntity == null)
        {
            // no need to reset position if there is no cursor entity
            return;
        }
        
        // The drop is handled before the position reset below, so a drop with no target still ends
        // the drag and snaps back.
        Entity target = GetMouseOverEntity();
        if (target != null)
        {
            HandleInteraction(cursorEntity, target);
        }

        // reset the cursor entity's position
        var bounds = cursorEntity.LocationAppearence.Bounds;
        // FlatBounds is a struct, so the edited copy must be assigned back for the new center to
        // take effect; the size is kept.
        bounds.Center = cursorEntityOriginalPosition;
        cursorEntity.LocationAppearence.Bounds = bounds;
        var graphics = GetEntityComponent<EntityLocationAppearenceVC>(cursorEntity).Graphics;
        // Clearing forcedZ undoes the -100 that Update sets during the drag.
        graphics.forcedZ = null;
        // Ends the drag, so Update stops moving the entity.
        cursorEntity = null;
    }

    /// <summary>
    /// Advances the recipe from a drop. Each if matches the dragged ID and the target ID, and some
    /// also require earlier results to be shown. A match hides the used item and shows its result,
    /// and a drop matching no case changes nothing. The final stir hides MixingBowl and shows
    /// MixedBowl; pouring MixedBowl on PiePlate shows MixingBowl again along with MixBerry.
    /// </summary>
    void HandleInteraction(Entity cursor, Entity target)
    {
        if (cursor.ID == "CupOfSugar" && target.ID == "MixingBowl")
        {
            GetEntity("CupOfSugar").LocationAppearence.Enabled = false;
            GetEntity("Cup01Empty").LocationAppearence.Enabled = true;
            GetEntity("SugarMix").LocationAppearence.Enabled = true;
        }
        if (cursor.ID == "CupOfCornstarch" && target.ID == "MixingBowl")
        {
            GetEntity("CupOfCornstarch").LocationAppearence.Enabled = false;
            GetEntity("Cup02Empty").LocationAppearence.Enabled = true;
            GetEntity("CornstarchMix").LocationAppearence.Enabled = true;
        }
        // The first stir needs both sugar and cornstarch already in the bowl.
        if (cursor.ID == "Spoon" && target.ID == "MixingBowl"
            && GetEntity("SugarMix").LocationAppearence.Enabled
            && GetEntity("CornstarchMix").LocationAppearence.Enabled)
        {
            GetEntity("SugarMix").LocationAppearence.Enabled = false;
            GetEntity("CornstarchMix").LocationAppearence.Enabled = false;
            GetEntity("AfterMix").LocationAppearence.Enabled = true;
        }
        // Berries can only go in after the first stir has shown AfterMix, and each bowl leaves its
        // empty counterpart behind.
        if (cursor.ID == "BowlRaspberries" && target.ID == "MixingBowl"
            && GetEntity("AfterMix").LocationAppearence.Enabled)
        {
            GetEntity("BowlRaspberries").LocationAppearence.Enabled = false;
            GetEntity("Bowl03Empty").LocationAppearence.Enabled = true;
            GetEntity("Raspberries").LocationAppearence.Enabled = true;
        }
        if (cursor.ID == "BowlBlackberries" && target.ID == "MixingBowl"
            && GetEntity("AfterMix").LocationAppearence.Enabled)
        {
            GetEntity("BowlBlackberries").LocationAppearence.Enabled = false;
            GetEntity("Bowl02Empty").LocationAppearence.Enabled = true;
            GetEntity("Blackberries").LocationAppearence.Enabled = true;
        }
        if (cursor.ID == "BowlBlueberries" && target.ID == "MixingBowl"
            && GetEntity("AfterMix").LocationAppearence.Enabled)
        {
            GetEntity("BowlBlueberries").LocationAppearence.Enabled = false;
            GetEntity("Bowl01Empty").LocationAppearence.Enabled = true;
            GetEntity("Blueberries").LocationAppearence.Enabled = true;
        }
        // The second stir needs all three berries, and it clears the intermediate layers so only
        // MixedBowl remains.
        if (cursor.ID == "Spoon" && target.ID == "MixingBowl"
            && GetEntity("Raspberries").LocationAppearence.Enabled
            && GetEntity("Blackberries").LocationAppearence.Enabled
            && GetEntity("Blueberries").LocationAppearence.Enabled)
        {
            GetEntity("AfterMix").LocationAppearence.Enabled = false;
            GetEntity("Raspberries").LocationAppearence.Enabled = false;
            GetEntity("Blackberries").LocationAppearence.Enabled = false;
            GetEntity("Blueberries").LocationAppearence.Enabled = false;
            GetEntity("MixingBowl").LocationAppearence.Enabled = false;
            GetEntity("MixedBowl").LocationAppearence.Enabled = true;
        }
        if (cursor.ID == "MixedBowl" && target.ID == "PiePlate")
        {
            GetEntity("MixedBowl").LocationAppearence.Enabled = false;
            GetEntity("MixingBowl").LocationAppearence.Enabled = true;
            GetEntity("MixBerry").LocationAppearence.Enabled = true;
        }
        // The crust can only be laid once MixBerry shows the filling on the plate.
        if (cursor.ID == "LinePie" && target.ID == "PiePlate"
            && GetEntity("MixBerry").LocationAppearence.Enabled)
        {
            GetEntity("LinePie").LocationAppearence.Enabled = false;
            GetEntity("CrustLinedPie").LocationAppearence.Enabled = true;
        }
    }

    /// <summary>
    /// Starts a drag only for the eight listed IDs. Every entity, listed or not, still goes to the
    /// base handler, and its result is returned.
    /// </summary>
    public override bool EntityMouseDown(Entity entity)
    {
        List<string> cursorEntities = new List<string>() {
            "Spoon",
            "CupOfSugar",
            "CupOfCornstarch",
            "BowlRaspberries",
            "BowlBlackberries",
            "BowlBlueberries",
            "MixedBowl",
            "LinePie" };
        if (cursorEntities.Contains(entity.ID))
        {
            cursorEntity = entity;
            cursorEntityOriginalPosition = entity.LocationAppearence.Bounds.Center;
            mouseDownPosition = CameraController.WorldMousePosition;
        }
        return base.EntityMouseDown(entity);
    }

	/// <summary>
	/// Picks the hint of the first matching stage, checked in recipe order. While BerriesArea is
	/// shown, or when no stage matches, it falls back to the base hint. Each stage hint points at
	/// the item to drag and at its drop target, and the stirring text is reused for both stirs.
	/// </summary>
	public override Hint Hint() {
        if (GetEntity("BerriesArea").LocationAppearence.Enabled)
        {
            return base.Hint();
        }
        else if (GetEntity("CupOfSugar").LocationAppearence.Enabled)
        {
            return new Hint("$Add sugar to bowl$", new Hint.Position[]{
                new Hint.EntityPosition(GetEntity("CupOfSugar")),
                new Hint.EntityPosition(GetEntity("MixingBowl")) });
        }
        else if (GetEntity("CupOfCornstarch").LocationAppearence.Enabled)
        {
            return new Hint("$Add cornstarch to bowl$", new Hint.Position[]{
                new Hint.EntityPosition(GetEntity("CupOfCornstarch")),
                new Hint.EntityPosition(GetEntity("MixingBowl")) });
        }
        else if (GetEntity("SugarMix").LocationAppearence.Enabled && GetEntity("CornstarchMix").LocationAppearence.Enabled)
        {
            return new Hint("$Mix well with spoon$", new Hint.Position[]{
                new Hint.EntityPosition(GetEntity("Spoon")),
                new Hint.EntityPosition(GetEntity("MixingBowl")) });
        }
        else if (GetEntity("BowlRaspberries").LocationAppearence.Enabled && GetEntity("AfterMix").LocationAppearence.Enabled)
        {
            return new Hint("$Add raspberries$", new Hint.Position[]{
                new Hint.EntityPosition(GetEntity("BowlRaspberries")),
                new Hint.EntityPosition(GetEntity("MixingBowl")) });
        }
        else if (GetEntity("BowlBlackberries").LocationAppearence.Enabled && GetEntity("AfterMix").LocationAppearence.Enabled)
        {
            return new Hint("$Add blackberries$", new Hint.Position[]{
                new Hint.EntityPosition(GetEntity("BowlBlackberries")),
                new Hint.EntityPosition(GetEntity("MixingBowl")) });
        }
        else if (GetEntity("BowlBlueberries").LocationAppearence.Enabled && GetEntity("AfterMix").LocationAppearence.Enabled)
        {
            return new Hint("$Add blueberries$", new Hint.Position[]{
                new Hint.EntityPosition(GetEntity("BowlBlueberries")),
                new Hint.EntityPosition(GetEntity("MixingBowl")) });
        }
        else if (GetEntity("Raspberries").LocationAppearence.Enabled
            && GetEntity("Blackberries").LocationAppearence.Enabled
            && GetEntity("Blueberries").LocationAppearence.Enabled)
        {
            return new Hint("$Mix well with spoon$", new Hint.Position[]{
                new Hint.EntityPosition(GetEntity("Spoon")),
                new Hint.EntityPosition(GetEntity("MixingBowl")) });
        }
        else if (GetEntity("MixedBowl").LocationAppearence.Enabled)
        {
            return new Hint("$Lay out the mix on pie plate$", new Hint.Position[]{
                new Hint.EntityPosition(GetEntity("MixedBowl")),
                new Hint.EntityPosition(GetEntity("PiePlate")) });
        }
        else if (GetEntity("MixBerry").LocationAppearence.Enabled && GetEntity("LinePie").LocationAppearence.Enabled)
        {
            return new Hint("$Cover with dough strips$", new Hint.Position[]{
                new Hint.EntityPosition(GetEntity("LinePie")),
                new Hint.EntityPosition(GetEntity("PiePlate")) });
        }
        return base.Hint();
    }

    public override void Activate() {
		base.Activate();
	}

    public override void Update() {
		base.Update();

        // Hides BerriesArea once all three berry bowls are shown, which also stops Hint from
        // deferring to the base hint.
        if (BerriesPlaced() && GetEntity("BerriesArea").LocationAppearence.Enabled)
        {
            GetEntity("BerriesArea").LocationAppearence.Enabled = false;
        }

        // Drag
        if (!Input.GetMouseButton(0))
        {
            // Polling the left button each frame ends a drag on release wherever the cursor is.
            MouseUp();
        }

        // Runs after MouseUp, so on the release frame cursorEntity is already null and the reset
        // position stands.
        if (cursorEntity != null)
        {
            // update the cursor entity's position
            var bounds = cursorEntity.LocationAppearence.Bounds;
            Vector2 currentMousePosition = CameraController.WorldMousePosition;
            // Keeps the grab offset: picked up at center (2,3) with the mouse at (2.5,3), a mouse
            // at (4,1) gives (2,3)+(4,1)-(2.5,3) = (3.5,1).
            bounds.Center = cursorEntityOriginalPosition + currentMousePosition - mouseDownPosition;
            cursorEntity.LocationAppearence.Bounds = bounds;
            var graphics = GetEntityComponent<EntityLocationAppearenceVC>(cursorEntity).Graphics;
            // Kept at -100 on every drag frame; MouseUp sets it back to null.
            graphics.forcedZ = -100;
        }
	}
}
