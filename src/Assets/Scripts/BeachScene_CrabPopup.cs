/// <summary>
/// Runs a crab that alternately crosses from the left and from the right until the player plugs one
/// of two holes with the wooden peg. Update drives a four-step cycle: state 0 shows the left crab
/// and starts its animation, state 1 hides it when the animation stops, state 2 does the same for
/// the right crab, and state 3 hides that one and returns to 0. A peg click only queues state 4 or
/// 5 in pendingCrabState. The next waiting state, 0 or 2, then calls GetPuzzlePiece, which makes
/// that state current, plays a throw animation and reveals the puzzle piece. Both states are saved
/// to and loaded from JSON, so the cycle resumes where it stopped.
/// </summary>
public class BeachScene_CrabPopup : LocationScript {

    // Attributes.
    int crabState;
    /// <summary>
    /// -1 means no peg has been placed. The peg clicks set 4 for the first area and 5 for the
    /// second.
    /// </summary>
    int pendingCrabState = -1;

    // Handles.
    EntityVC crabLeft;
    EntityVC crabRight;

    public BeachScene_CrabPopup(HOGFramework.model.Location location)
        : base(location) {
        crabState = 0;
    }

    /// <summary>
    /// Called only from the waiting states 0 and 2, with pendingCrabState not -1. Copying it into
    /// crabState moves the machine to 4 or 5, which match no case in Update, so the crab cycle
    /// stops for good.
    /// </summary>
    void GetPuzzlePiece() {
        this.crabState = pendingCrabState;
        if (pendingCrabState == 4) {
            LocationVC.PlayAnimation("ThrowRight");
            LocationVC.Location.Entities["PuzzlePiece"].LocationAppearence.Performance.Enabled = true;
        } else if (pendingCrabState == 5) {
            LocationVC.PlayAnimation("ThrowLeft");
            LocationVC.Location.Entities["PuzzlePiece"].LocationAppearence.Performance.Enabled = true;
        }
    }

    // Unity's Awake.
    public override void Awake() {
        crabLeft = GetEntityComponent<EntityVC>("CrabLeft");
        crabRight = GetEntityComponent<EntityVC>("CrabRight");
    }

    // ISerializable.
    public override void LoadFromJson(LitJson.JsonData data) {
        base.LoadFromJson(data);
        // Both keys are read without a fallback, so saved data must contain them.
        pendingCrabState = data["PendingCrabState"].AsInt32();
        crabState = data["CrabState"].AsInt32();
    }

    // ISerializable.
    public override LitJson.JsonData SaveToJson() {
        LitJson.JsonData data = base.SaveToJson();
        data["PendingCrabState"] = pendingCrabState;
        data["CrabState"] = crabState;
        return data;
    }

    /// <summary>
    /// Gives the peg hint only while the puzzle is unsolved and the wooden peg has a nonzero pickup
    /// count. Every other case falls back to the base hint.
    /// </summary>
    public override HOGFramework.model.Hint Hint() {
        if (crabState != 4 && crabState != 5
                && GetEntity("BeachScene.WoodenPeg").PickupCount != 0) {
            return new HOGFramework.model.Hint("$Block one of holes with the wooden peg$",
                    new HOGFramework.model.Hint.EntityPosition[0]);
        } else {
            return base.Hint();
        }
    }

    /// <summary>
    /// With the peg on the cursor, the cursor is reset and state 4 is queued. Otherwise the text
    /// depends on which crab is running: state 1 (left crab) gives the warning, and state 3 gives
    /// the plain hole remark.
    /// </summary>
    public void PegArea01_MouseDown() {
        if (IsEntityOnCursor("WoodenPeg")) {
            GameController.Instance.ResetCursor(false);
            pendingCrabState = 4;
        } else if (crabState == 1) {
            // The warning animation is not restarted while a previous run of it is still active.
            if (!Location.ActiveAnimations.animations.ContainsKey("Warning")) {
                LocationVC.PlayAnimation("Warning");
            }
            GameController.Instance.ShowTextHint("Oh, he's fast! I won't be able to " +
                    "catch him without blocking one of these holes...");
        } else if (crabState == 3) {
            GameController.Instance.ShowTextHint("A hole in the sand. " +
                    "If only I had something to plug it with...");
        }
    }

    /// <summary>
    /// Mirror of PegArea01_MouseDown. It queues state 5, warns during state 3 (right crab) and
    /// gives the hole remark during state 1.
    /// </summary>
    public void PegArea02_MouseDown() {
        if (IsEntityOnCursor("WoodenPeg")) {
            GameController.Instance.ResetCursor(false);
            pendingCrabState = 5;
        } else if (crabState == 3) {
            if (!Location.ActiveAnimations.animations.ContainsKey("Warning")) {
                LocationVC.PlayAnimation("Warning");
            }
            GameController.Instance.ShowTextHint("Oh, he's fast! I won't be able to " +
                    "catch him without blocking one of these holes...");
        } else if (crabState == 1) {
            GameController.Instance.ShowTextHint("A hole in the sand. " +
                    "If only I had something to plug it with...");
        }
    }

    // Unity's Update.
    public override void Update() {
        base.Update();

        switch (crabState) {
            // Wait:
            case 0:
                // The queued peg is honoured only here and in state 2. A peg placed while a crab
                // is running takes effect after that crab's pass ends.
                if (pendingCrabState == -1) {
                    crabState = 1;
                    crabLeft.Entity.LocationAppearence.Enabled = true;
                    var flat = crabLeft.LocationAppearenceVC.Graphics as FlatAnimation;
                    flat.animation.Play();
                    flat.CustomUpdate();
                } else {
                    GetPuzzlePiece();
                }
                break;

            // Play crab from left:
            case 1:
                var crabLeftAnimation =
                        (crabLeft.LocationAppearenceVC.Graphics as FlatAnimation);
                // Once the left crab's animation stops playing, the crab is hidden and the machine
                // moves to the second wait.
                if (!crabLeftAnimation.IsPlaying) {
                    crabLeft.Entity.LocationAppearence.Enabled = false;
                    crabState = 2;
                }
                break;

            // Wait:
            case 2:
                if (pendingCrabState == -1) {
                    crabState = 3;
                    crabRight.Entity.LocationAppearence.Enabled = true;
                    var flat = crabRight.LocationAppearenceVC.Graphics as FlatAnimation;
                    flat.animation.Play();
                    flat.CustomUpdate();
                } else {
                    GetPuzzlePiece();
                }
                break;

            // Play crab from right:
            case 3:
                var crabRightAnimation =
                        (crabRight.LocationAppearenceVC.Graphics as FlatAnimation);
                // Hiding the right crab and returning to 0 restarts the cycle, unless a peg is
                // queued by then.
                if (!crabRightAnimation.IsPlaying) {
                    crabRight.Entity.LocationAppearence.Enabled = false;
                    crabState = 0;
                }
                break;
        }
    }
}
