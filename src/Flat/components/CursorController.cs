using FF = FlatFramework;
using UnityEngine;

// Just a preset controller for cursor system.
// Idea:    non-system cursor composed of 1) a cursor sprite 2) particle system, levitating around the cursor somehow
// Usage:   create cursor sprite, apply CursorController component to it, start
public class CursorController : CustomMonoBehaviour {

    Body cursor;
    public Body Cursor {
        get { return cursor; }
        set {
            // Acts only on a change of body, so assigning the current cursor again neither
            // reactivates nor refreshes it.
            if (value != cursor) {
                cursor = value;
                TweakCursor();
                if (cursor != null && !cursor.gameObject.active)
                    cursor.Active = true;
                if (cursor != null)
                    cursor.CustomUpdate();
            }
        }
    }

    bool showSystemCursor = false;
    public bool ShowSystemCursor {
        get { return showSystemCursor; }
        set {
            showSystemCursor = value;
            Screen.showCursor = showSystemCursor;
        }
    }

    void TweakCursor() { // Called after the cursor and (or?) its position are altered by user
        Screen.showCursor = showSystemCursor;
        if (Cursor != null) {
            var pos = (Vector2)CameraController.WorldMousePosition; // Don't mess, it is world
            Cursor.position = pos;
            // Assigning the Vector2 resets z to 0, so z must be set after the position.
            Cursor.position.z = -500f;
        }
    }

    public void Start() {
        // Only the field is set here; Screen.showCursor picks it up on the next LateUpdate.
        showSystemCursor = HOGFramework.model.Player.currentPlayer.SystemCursor;
    }

    /// <summary>
    /// LateUpdate runs after every Update, so the cursor uses this frame's mouse position.
    /// </summary>
    public void LateUpdate() {
        TweakCursor();
    }
}
