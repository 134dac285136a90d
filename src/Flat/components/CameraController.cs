using UnityEngine;

// The 2-D camera: maps the screen onto world space.
//
// World space is the game's design space in pixels, y up. The location area is 1024x720 with its
// bottom-left corner at the world origin (GameController, the locations, the cursor container); the
// whole design screen is 1280x768 around it, from (-128, -24) to (1152, 744): that is where Window puts
// its roots and where the full-screen overlays sit (LocationVC bounds, CloseupVC, Logos loading image).
// The view is centred on the location area's centre (512, 360) and scaled evenly to cover the screen
// with the design screen, but never so much that part of the location area is cut off:
//     scale = min(max(W / 1280, H / 768), min(W / 1024, H / 720))        W, H: Screen.width, Screen.height
// Input.mousePosition is in screen pixels, origin at the screen's bottom-left, so
//     world = (512 + (mouse.x - W / 2) / scale, 360 + (mouse.y - H / 2) / scale, 0).
// On a 1280x768 screen the scale is 1 and world = mouse - (128, 24): a Window root's local point (x, y)
// (a .wgt's own pixels, y up from its bottom edge) is at screen pixel (x, y).
public class CameraController : MonoBehaviour {

    public const float DesignWidth = 1280f;
    public const float DesignHeight = 768f;
    public const float LocationWidth = 1024f;
    public const float LocationHeight = 720f;
    public static readonly Vector2 ViewCenter = new Vector2(512f, 360f);

    public static CameraController Instance { get; private set; }

    // Screen pixels per world pixel.
    private static float Scale {
        get {
            float width = Screen.width, height = Screen.height;
            float cover = Mathf.Max(width / DesignWidth, height / DesignHeight);
            float fit = Mathf.Min(width / LocationWidth, height / LocationHeight);
            return Mathf.Min(cover, fit);
        }
    }

    public static Vector3 WorldMousePosition {
        get {
            Vector3 mouse = Input.mousePosition;
            float scale = Scale;
            return new Vector3(
                ViewCenter.x + (mouse.x - 0.5f * Screen.width) / scale,
                ViewCenter.y + (mouse.y - 0.5f * Screen.height) / scale,
                0f);
        }
    }

    public float GetScale() {
        return Scale;
    }

    public void Awake() {
        Instance = this;
    }

    public void OnDestroy() {
        if (Instance == this) Instance = null;
    }
}
