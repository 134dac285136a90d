using UnityEngine;
using CustomCollections;

/// <summary>
/// Feeds the mouse to the pushed root widgets (locations, HUD, windows), the last pushed on top.
/// Each frame, top first, the mouse (CameraController.WorldMousePosition) is taken into a root's local
/// space and hit-tested with Widget.GetWidgetAtPoint; the first root hit takes the mouse: it and its
/// widgets under the mouse form the mouse capture, and the roots below are not hit-tested. A root whose
/// descriptor blocks input keeps the mouse from the roots below even where it is not hit. Then every
/// root, top first, gets Widget.MouseUpdate with that capture (so the others see the mouse leave).
/// </summary>
public class WidgetController : CustomMonoBehaviour
{
    public static WidgetController Instance { get; private set; }

    // bottom first
    private readonly List<WidgetDescriptor> descriptors = new List<WidgetDescriptor>();

    private readonly SetStack<Widget> mouseCapture = new SetStack<Widget>();

    /// <summary>
    /// The z order of the screen's top-level bodies.
    /// </summary>
    public ZOrderer ZOrderer
    {
        // Adds a ZOrderer on first access if this object has none.
        get { ZOrderer zOrderer = GetComponent<ZOrderer>(); return zOrderer != null ? zOrderer : gameObject.AddComponent<ZOrderer>(); }
    }

    public void Awake()
    {
        Instance = this;
    }

    public void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    /// <summary>
    /// Puts the descriptor's root on top (a root pushed again moves to the top).
    /// </summary>
    public void PushWidget(WidgetDescriptor descriptor)
    {
        // Removing by Widget keeps each root in the list at most once.
        descriptors.RemoveAll(d => d.Widget == descriptor.Widget);
        descriptors.Add(descriptor);
    }

    public void ExtractWidget(Widget widget)
    {
        descriptors.RemoveAll(d => d.Widget == widget);
    }

    /// <summary>
    /// Finds a widget by a path that begins with the name of a pushed root, e.g. "PuzzleArea/BtnBack/BtnSkip".
    /// The topmost root of that name is searched.
    /// </summary>
    public T GetWidgetByPath<T>(string widgetPath) where T : Widget
    {
        int slash = widgetPath.IndexOf('/');
        string rootName = slash < 0 ? widgetPath : widgetPath.Substring(0, slash);
        for (int i = descriptors.Count - 1; i >= 0; i--)
        {
            Widget root = descriptors[i].Widget;
            if (root == null || root.name != rootName)
                continue;
            if (slash < 0)
                return root as T;
            return root.GetWidgetByPath<T>(widgetPath.Substring(slash + 1));
        }
        return null;
    }

    public override void CustomUpdate()
    {
        base.CustomUpdate();

        descriptors.RemoveAll(d => d.Widget == null); // destroyed without being extracted
        WidgetDescriptor[] roots = descriptors.ToArray(); // handlers may push or extract
        Vector2[] mousePositions = new Vector2[roots.Length];
        Vector3 worldMousePosition = CameraController.WorldMousePosition;

        mouseCapture.Clear();
        bool mouseTaken = false;
        for (int i = roots.Length - 1; i >= 0; i--)
        {
            Widget root = roots[i].Widget;
            // Inactive roots neither take the mouse nor block it, even with BlocksInput set. Their
            // position stays zero, and the second loop skips them.
            if (!root.gameObject.active)
                continue;
            // Computed for every active root, hit-tested or not, because the second loop passes it
            // to MouseUpdate.
            mousePositions[i] = root.TransformPoint(worldMousePosition, CoordinateSystem.World, CoordinateSystem.Local);
            if (!mouseTaken && root.allowMouse)
            {
                // Adds the hit chain, deepest first, before the root itself is added.
                Widget hit = root.GetWidgetAtPoint(mousePositions[i], CoordinateSystem.Local, mouseCapture);
                if (hit != null || root.HitLocal(mousePositions[i]))
                {
                    mouseCapture.Add(root);
                    mouseTaken = true;
                }
            }
            if (roots[i].BlocksInput)
                mouseTaken = true;
        }

        // Runs over the snapshot, so a root pushed or extracted by a handler takes effect next
        // frame.
        for (int i = roots.Length - 1; i >= 0; i--)
        {
            Widget root = roots[i].Widget;
            if (root != null && root.gameObject.active)
                root.MouseUpdate(mousePositions[i], mouseCapture);
        }
    }
}
