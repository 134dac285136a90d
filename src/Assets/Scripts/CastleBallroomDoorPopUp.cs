/*
 * Runs a gem-sliding puzzle on eight slots. Their centres are stored in slotCoordinates and their
 * adjacency in incidenceMatrix. Slots 0 and 4 start empty, 1–3 hold blue gems and 5–7 hold red
 * ones. Pressing a gem selects its slot, and Update drags it along the line toward the empty
 * adjacent slot whose direction best matches the pointer. On release, ProcessMouseUp moves it
 * there if it was dragged close enough. Each real move costs one of seven moves, and running out
 * resets the board. Reaching reds in 1–3 and blues in 5–7 calls Skip, which opens the ballroom
 * doors and closes the popup. Input is ignored until allElementsPresent is true, and the board,
 * move count and that flag are kept in JSON.
 */
using System.Collections.Generic;
using HOGFramework.model;               // Entity.
using HOGFramework.model.entity;        // LocationAppearence.
using HOGFramework.model.scenario.reaction;         // Invoke.
using FlatFramework;                    // FlatBounds.
using UnityEngine;

public class CastleBallroomDoorPopUp : PuzzleScript {

    // Constants.
    const float snapDistance = 25f;

    // Attributes.
    public bool allElementsPresent;
    /// <summary>
    /// Centre of each slot, captured from the entities' starting positions, indexed in the same
    /// order as entityIDs in the constructor.
    /// </summary>
    public Vector2[] slotCoordinates;
    /// <summary>
    /// Gem entity in each slot; null marks an empty slot. A move always lands in an empty slot or
    /// the gem's own slot, so the six gems stay spread over the eight slots.
    /// </summary>
    public List<Entity> slotHandles;
    /// <summary>
    /// Symmetric 8×8 adjacency: [a][b] is true when a gem may slide between slots a and b.
    /// </summary>
    public bool[][] incidenceMatrix;
    /// <summary>
    /// Slot index of the gem being dragged, or -1 when nothing is held.
    /// </summary>
    public int selectedHandle = -1;
    /// <summary>
    /// Target slot picked during the current drag, or -1 while no direction is chosen.
    /// </summary>
    public int selectedNodeHandle;
    int movesLeft;

    public CastleBallroomDoorPopUp(HOGFramework.model.Location location)
            : base(location) {
        slotCoordinates = new Vector2[8];
        var entityIDs = new string[] { "EmptySlot01", "Blue01", "Blue02", "Blue03",
                "EmptySlot02", "Red03", "Red02", "Red01" };
        // The centres are read before Reset, because StabilizeHandles later snaps gems onto these
        // positions.
        for (int i = 0; i < 8; i++) {
            slotCoordinates[i] = Location.Entities[entityIDs[i]].
                    LocationAppearence.Bounds.Center;
        }

        MakeIncident(0, 1); MakeIncident(0, 7);
        MakeIncident(1, 2); MakeIncident(1, 6); MakeIncident(1, 7);
        MakeIncident(2, 3); MakeIncident(2, 5); MakeIncident(2, 6); MakeIncident(2, 7);
        MakeIncident(3, 4); MakeIncident(3, 5); MakeIncident(3, 6);
        MakeIncident(4, 5);
        MakeIncident(5, 6);
        MakeIncident(6, 7);

        // Builds the starting board and sets the counter to 7.
        Reset();
    }

    public int MovesLeft {
        get {
            return movesLeft;
        }
        // Swaps the counter graphic. With 7, for example, the format gives "Num07.png".
        set {
            movesLeft = value;
            Location.Entities["Number"].LocationAppearence.GraphicsURL = string.Format(
                    "Game/CastleBallroomDoorPopUp/Num{0:00}.png", movesLeft);
        }
    }

    /// <summary>
    /// Throws on any index outside 0–7. Rows are created on first use, and both directions are set
    /// so lookups work whatever the argument order.
    /// </summary>
    void MakeIncident(int a, int b) {
        if (a < 0 || a > 7 || b < 0 || b > 7) {
            throw new System.Exception();
        }

        if (incidenceMatrix == null) {
            incidenceMatrix = new bool[8][];
        }
        if (incidenceMatrix[a] == null) {
            incidenceMatrix[a] = new bool[8];
        }
        if (incidenceMatrix[b] == null) {
            incidenceMatrix[b] = new bool[8];
        }

        incidenceMatrix[a][b] = true;
        incidenceMatrix[b][a] = true;
    }

    /// <summary>
    /// Moves every occupied slot's gem back onto its slot centre, undoing any drag offset. Empty
    /// slots are skipped.
    /// </summary>
    void StabilizeHandles() {
        for (int i = 0; i < 8; i++) {
            var entity = slotHandles[i];
            if (entity == null) {
                continue;
            }
            var locationAppearence = entity.LocationAppearence;
            var bounds = locationAppearence.Bounds;
            bounds.Center = slotCoordinates[i];
            locationAppearence.Bounds = bounds;
        }
    }

    /// <summary>
    /// Six gems fill eight slots, so once slots 0 and 4 are empty the loops below can dereference
    /// slots 1–3 and 5–7 without a null check.
    /// </summary>
    bool Check() {
        if (slotHandles[0] != null || slotHandles[4] != null) {
            return false;
        }
        for (int i = 1; i <= 3; i++) {
            if (!slotHandles[i].ID.StartsWith("Red")) {
                return false;
            }
        }
        for (int i = 5; i <= 7; i++) {
            if (!slotHandles[i].ID.StartsWith("Blue")) {
                return false;
            }
        }
        return true;
    }

    void ProcessMouseUp() {
        if (selectedHandle >= 0) {
            // Defaults to the gem's own slot, so a short drag puts it back where it was.
            int slotIndex02 = selectedHandle;

            Vector2 eventPoint = (Vector2)CameraController.WorldMousePosition;
            Vector2 difference = eventPoint - slotCoordinates[selectedHandle];

            if (selectedNodeHandle >= 0) {
                Vector2 distance = slotCoordinates[selectedNodeHandle] -
                        slotCoordinates[selectedHandle];
                Vector2 normal = distance.normalized;
                float dot = Vector2.Dot(difference, normal);
                // Same threshold as in Update, so the release result matches where the gem was
                // drawn. For example, slots 100 apart give a threshold of 75, so a pointer
                // projected 80 along the line moves the gem.
                if (dot > distance.magnitude - snapDistance) {
                    slotIndex02 = selectedNodeHandle;
                }
            }

            // Clearing the source before writing the target also works when both are the same
            // slot.
            var t = slotHandles[selectedHandle];
            slotHandles[selectedHandle] = null;
            slotHandles[slotIndex02] = t;
            StabilizeHandles();

            // Check the condition and trigger the animation if it's met:
            if (Check()) {
                Skip();
            } else {
                // Decrease move count:
                if (selectedHandle != slotIndex02) {
                    MovesLeft--;
                    if (MovesLeft == 0) {
                        // At zero the board returns to its start and the counter goes back to 7.
                        Reset();
                    }
                }
            }
        }
        // Cleared on every call. Whichever of Update and EntityMouseUp runs second then finds
        // nothing selected and does nothing.
        selectedHandle = -1;
    }

    // PuzzleVC request.
    public override bool ShowPuzzleUIAutomatically() {
        return false;
    }

    // Override LocationScript.
    public override void Close() {
        // Closing also leaves the close-up view through ExitCloseUp.
        base.Close();
        ScenarioReactionVC.Invoke(new ExitCloseUp());
    }

    // Override LocationScript.
    public override void Skip() {
        // Can go to the Ball Room.
        ScenarioReactionVC.Invoke(new SetEntityState(
                Entity.FromString("CastleUpperHallCursed.ToBallRoomPuzzle",
                Player.currentPlayer.Locations), true, true, false, false));
        ScenarioReactionVC.Invoke(new SetEntityState(
                Entity.FromString("CastleUpperHallCursed.ToBallRoom",
                Player.currentPlayer.Locations), true, true, true, true));

        // Switch the doors to the open ones.
        ScenarioReactionVC.Invoke(new SetEntityState(
                Entity.FromString("CastleUpperHallCursed.DoorsOpen",
                Player.currentPlayer.Locations), true, false, true, false));

        // The popup is closed before the base skip runs.
        Close();
        base.Skip();
    }

    /// <summary>
    /// The move-limit hint is given only once all elements are present. Before that, the base hint
    /// is used.
    /// </summary>
    public override HOGFramework.model.Hint Hint() {
        if (!allElementsPresent) {
            return base.Hint();
        }
        return new HOGFramework.model.Hint("$I will have to swap the gems from " +
                "top to bottom in seven moves or less$",
                new HOGFramework.model.Hint.Position[0]);
    }

    // Reset.
    public override void Reset() {
        // Rebuilds the starting layout in the same slot order as entityIDs, so each gem snaps back
        // to its original centre.
        base.Reset();
        slotHandles = new List<Entity>(8);
        slotHandles.Add(null);
        slotHandles.Add(Location.Entities["Blue01"]);
        slotHandles.Add(Location.Entities["Blue02"]);
        slotHandles.Add(Location.Entities["Blue03"]);
        slotHandles.Add(null);
        slotHandles.Add(Location.Entities["Red03"]);
        slotHandles.Add(Location.Entities["Red02"]);
        slotHandles.Add(Location.Entities["Red01"]);
        StabilizeHandles();
        MovesLeft = 7;
    }

    /// <summary>
    /// A press on an entity that is not a gem on the board gives -1 from IndexOf, so no drag
    /// starts. Each path still passes the event to the base.
    /// </summary>
    public override bool EntityMouseDown(Entity entity) {
        if (!allElementsPresent) {
            return base.EntityMouseDown(entity);
        }

        selectedHandle = slotHandles.IndexOf(entity);
        if (selectedHandle < 0) {
            return base.EntityMouseDown(entity);
        }
        // Cleared so the new drag picks its direction afresh.
        selectedNodeHandle = -1;
        return base.EntityMouseDown(entity);
    }

    public override bool EntityMouseUp(Entity entity) {
        // Finishes any drag before the base handles the release.
        ProcessMouseUp();
        return base.EntityMouseUp(entity);
    }

    // Unity's Update.
    public override void Update() {
        base.Update();

        var puzzleVC = LocationVC as CloseupPuzzleVC;
        // ShowPuzzleUIAutomatically returns false, so the puzzle UI is switched on here once all
        // elements are present.
        if (puzzleVC != null && allElementsPresent && !puzzleVC.PuzzleUIEnabled) {
            puzzleVC.EnablePuzzleUI();
        }

        if (!allElementsPresent) {
            return;
        }

        // A release of the left button also ends a drag here.
        if (Input.GetMouseButtonUp(0)) {
            ProcessMouseUp();
        }

        // Choose the closest node:
        if (selectedHandle >= 0) {
            var locationAppearence01 = slotHandles[selectedHandle].LocationAppearence;
            FlatBounds bounds = locationAppearence01.Bounds;

            Vector2 eventPoint = (Vector2)CameraController.WorldMousePosition;
            Vector2 difference = eventPoint - slotCoordinates[selectedHandle];
            bounds.Center = eventPoint;

            // Nearest to the selected entity:
            if (difference.magnitude <= snapDistance) {
                // Returning within snapDistance of the home slot drops the chosen target, so a new
                // direction can be picked.
                selectedNodeHandle = -1;
            }

            // Angle requires to rotate to be paralel with the closest element:
            if (selectedNodeHandle < 0 && difference.magnitude > snapDistance) {
                // Angle of the pointer offset from the home slot, in radians.
                float angle01 = Mathf.Atan2(difference.y, difference.x);
                // Starts above any possible difference, so the first eligible slot is always
                // taken.
                float differenceMinimal = 2f * Mathf.PI;

                // Only empty slots adjacent to the held gem are candidates. If none exist, the
                // target stays -1 and the gem is held at home.
                for (int i = 0; i < 8; i++) {
                    if (i == selectedHandle || !incidenceMatrix[i][selectedHandle] ||
                            slotHandles[i] != null) {
                        continue;
                    }

                    // Calculate the angle.
                    Vector2 distance = slotCoordinates[i] -
                            slotCoordinates[selectedHandle];
                    float angle02 = Mathf.Atan2(distance.y, distance.x);

                    // Check if bigger than the angle to the closest one.
                    float differenceAngle = angle01 - angle02;
                    // Wraps the difference into 0–π. For example, 170° against -170° gives a raw
                    // 340°, and subtracting 360° leaves 20°.
                    differenceAngle = Mathf.Min(new float[] {
                        Mathf.Abs(differenceAngle),
                        Mathf.Abs(differenceAngle - 2 * Mathf.PI),
                        Mathf.Abs(differenceAngle + 2 * Mathf.PI)
                    });
                    if (differenceAngle < differenceMinimal) {
                        differenceMinimal = differenceAngle;
                        selectedNodeHandle = i;
                    }
                }
            }

            // Constrain the movement to the line of the selected element:
            if (selectedNodeHandle < 0) {
                bounds.Center = slotCoordinates[selectedHandle];
            } else {
                Vector2 distance = slotCoordinates[selectedNodeHandle] -
                        slotCoordinates[selectedHandle];
                Vector2 normal = distance.normalized;
                float dot = Vector2.Dot(difference, normal);

                // Dragging backwards pins the gem at home. Within snapDistance of the target it
                // snaps onto the target. Between those, it slides along the line at the projected
                // distance.
                if (dot < 0) {
                    bounds.Center = slotCoordinates[selectedHandle];
                } else if (dot > distance.magnitude - snapDistance) {
                    bounds.Center = slotCoordinates[selectedNodeHandle];
                } else {
                    bounds.Center = slotCoordinates[selectedHandle] + normal * dot;
                }
            }

            // The edited bounds are written back to the gem's appearance.
            locationAppearence01.Bounds = bounds;
        }
    }

    public override void Activate() {
        base.Activate();
    }

    // ISerializable.
    public override void LoadFromJson(LitJson.JsonData data) {
        base.LoadFromJson(data);

        // Defaults to false when the key is absent.
        allElementsPresent = data.AsBool("AllElementsPresent", false);

        if (data.Exists("MovesLeft")) {
            MovesLeft = data["MovesLeft"].AsInt32();
        } else {
            MovesLeft = 7;
        }

        // Exactly eight entries are read. Each is an entity ID, or "Null" for an empty slot,
        // matching SaveToJson.
        if (data.Exists("SlotHandles")) {
            this.slotHandles = new List<Entity>(8);
            for (int i = 0; i < 8; i++) {
                string entityID = data["SlotHandles"][i].ToString();
                if (entityID == "Null") {
                    slotHandles.Add(null);
                } else {
                    slotHandles.Add(Location.Entities[entityID]);
                }
            }
            StabilizeHandles();
        } else {
            // Without saved slots the start layout is used, and Reset also sets the counter back
            // to 7.
            Reset();
        }
    }

    // ISerializable.
    public override LitJson.JsonData SaveToJson() {
        LitJson.JsonData data = base.SaveToJson();

        data["MovesLeft"] = movesLeft;
        data["AllElementsPresent"] = allElementsPresent;

        var slots = new LitJson.JsonData(LitJson.JsonType.Array);
        data["SlotHandles"] = slots;
        for (int i = 0; i < 8; i++) {
            if (slotHandles[i] == null) {
                // The "Null" string marks an empty slot for LoadFromJson.
                slots.Add("Null");
            } else {
                slots.Add(slotHandles[i].ID);
            }
        }
        return data;
    }
}
