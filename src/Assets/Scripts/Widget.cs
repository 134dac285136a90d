/*
 * A GUI Body with rectangular bounds from Size, a reveal and hide fade, and mouse event dispatch
 * through nested widgets. Reveal and Hide set the state. Each CustomUpdate then advances
 * transitionCompletion and scales the computed alpha by it. Hit testing and mouse updates both
 * start from GetChildWidgets, which collects the nearest Widget descendants sorted by accumulated
 * z. GetWidgetAtPoint walks that list to pick a target and fill the stack. MouseUpdate raises
 * enter, leave, down and up for the captured set and then recurses into children with positions
 * converted to their local space.
 */
using System.Collections.Generic;
using UnityEngine;
using FlatFramework;
using CustomCollections;

/// <summary>
/// Base class for creating GUI components. Widgets can be used as containers for other widgets.
/// </summary>
public class Widget : Body
{
    /// <summary>
    /// Revealing and Hidding last while transitionCompletion climbs from 0 to 1; only Normal
    /// widgets react to the mouse.
    /// </summary>
    public enum WidgetState
    {
        Revealing,
        Normal,
        Hidding,
        Hidden,
    }

    public delegate void MouseHoverCallback(Widget sender, Vector2 localPosition);
    public delegate void MouseButtonCallback(Widget sender, Vector2 localPosition, MouseButton mouseButton);

    /// <summary>
    /// At 4 per second a full fade takes about a quarter second.
    /// </summary>
    private const float defaultSpeed = 4;

    private AudioManager.AudioEntry audioEntry;

    private WidgetState state = WidgetState.Normal;
    public AudioClip mouseOverSound;
    public AudioClip mouseDownSound;

    public Widget.MouseHoverCallback OnMouseEnter;
    public Widget.MouseHoverCallback OnMouseLeave;
    public Widget.MouseButtonCallback OnMouseDown;
    public Widget.MouseButtonCallback OnMouseUp;

    /// <summary>
    /// Whether the mouse was over this widget on the previous update, so enter and leave fire only
    /// on changes.
    /// </summary>
    private bool hover;
    /// <summary>
    /// Per-button pressed flags indexed by the button's integer value, allocated with three slots
    /// in Awake.
    /// </summary>
    private bool[] down;

    /// <summary>
    /// If false, this widget is skipped when searching for the widget under a point.
    /// </summary>
    public bool allowMouse;

    /// <summary>
    /// If true, hit tests will use the widget's own hit test instead of its bounds.
    /// </summary>
    public bool alphaHitTest;

    public Vector2 Size;
    /// <summary>
    /// Progress of the current transition from 0 to 1; reset to 0 by Reveal and Hide.
    /// </summary>
    public float transitionCompletion;

    /// <summary>
    /// The rate per second at which this widget fades in and out when Reveal() and Hide() are called respectively.
    /// </summary>
    public float transitionSpeed = defaultSpeed;

    /// <summary>
    /// Creates the manually managed entry on first use, so widgets that never play a sound never
    /// allocate one.
    /// </summary>
    private AudioManager.AudioEntry AudioEntry
    {
        get
        {
            if (audioEntry == null)
                audioEntry = AudioManager.Instance.CreateManualManagedEntry();
            return audioEntry;
        }
    }

    /// <summary>
    /// Expects the resource to be a GameObject with a Widget component; otherwise the result is
    /// null or the call throws.
    /// </summary>
    public static Widget Instantiate(string url)
    {
        return (Object.Instantiate(Bundles.LoadResource(url, typeof(Object))) as GameObject).GetComponent<Widget>();
    }

    public static Widget InstantiateAndReveal(string url)
    {
        Widget widget = Instantiate(url);
        widget.Reveal();
        return widget;
    }

    /// <summary>
    /// Per-instance scratch lists reused on each call; recursive calls on child widgets use the
    /// child's own lists.
    /// </summary>
    private readonly System.Collections.Generic.List<Widget> GetWidgetAtPoint_widgets = new System.Collections.Generic.List<Widget>();

    private readonly System.Collections.Generic.List<Widget> ReleaseMouseCapture_childWidgets = new System.Collections.Generic.List<Widget>();
    private readonly System.Collections.Generic.List<Widget> ChildWidgetsMouseUpdate_childWidgets = new System.Collections.Generic.List<Widget>();

    /// <summary>
    /// Static scratch collections shared by every GetChildWidgets call and cleared at its start;
    /// the z table is read only by the sort in the same call.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<GameObject, float> GetChildWidgets_widgetZ = new System.Collections.Generic.Dictionary<GameObject, float>();
    private static readonly Queue<GameObject> GetChildWidgets_gameObjects = new Queue<GameObject>();
    /// <summary>
    /// Breadth-first walk that adds each Widget found and does not descend into it, passing through
    /// plain GameObjects, so only the nearest widgets are collected. Each object's z is its
    /// parent's z plus its own local z, starting from the parent's world z: parent at 5, child at
    /// local -1, grandchild at local -2 gives the grandchild 2. Callers clear the accumulator
    /// first, since the sort looks every entry up in this call's z table.
    /// </summary>
    public static void GetChildWidgets(System.Collections.Generic.List<Widget> accumulator, GameObject parent)
    {
        GetChildWidgets_widgetZ.Clear();
        System.Collections.Generic.Dictionary<GameObject, float> widgetZ = GetChildWidgets_widgetZ;
        GetChildWidgets_gameObjects.Clear();
        Queue<GameObject> gameObjects = GetChildWidgets_gameObjects;

        widgetZ.Add(parent, parent.transform.position.z);
        gameObjects.Enqueue(parent);

        while (gameObjects.Count > 0)
        {
            GameObject currentObject = gameObjects.Dequeue();
            // The parent is never collected even if it is a Widget, so its children are still
            // searched.
            if (currentObject != parent)
            {
                Widget widget = currentObject.transform.GetComponent<Widget>();
                if (widget != null)
                {
                    accumulator.Add(widget);
                    continue;
                }
            }

            for (int i = 0; i < currentObject.transform.childCount; i++)
            {
                GameObject child = currentObject.transform.GetChild(i).gameObject;
                gameObjects.Enqueue(child);
                // A child is keyed when enqueued, so its parent's z is always present by then.
                widgetZ.Add(child, widgetZ[child.transform.parent.gameObject] + child.transform.localPosition.z);
            }
        }

        accumulator.Sort((x, y) =>
        {
            if (widgetZ[x.gameObject] < widgetZ[y.gameObject])
                return -1;
            else if (widgetZ[x.gameObject] > widgetZ[y.gameObject])
                return 1;
            else
                return 0;
        });
    }

    public WidgetState State
    {
        get
        {
            return state;
        }
    }

    protected override FlatBounds GetLocalBoundsStatic()
    {
        // Rectangle from the origin to Size, e.g. Size (200,100) gives center (100,50).
        return new FlatBounds() { Center = 0.5f * Size, Size = Size };
    }

    /// <summary>
    /// Finds the widget component at the specified unity path. Unlike Transform.Find(), the path should not include children of the parent GameObject.
    /// </summary>
    public Widget GetWidgetByPath(string widgetPath)
    {
        Transform result = transform.Find(widgetPath);
        if (result == null)
        {
            return null;
        }
        GameObject widgetObject = result.gameObject;
        if (widgetObject != null)
            return widgetObject.GetComponent<Widget>();
        else
            return null;
    }

    /// <summary>
    /// Finds the widget component at the specified unity path. Unlike Transform.Find(), the path should not include children of the parent GameObject.
    /// </summary>
    public T GetWidgetByPath<T>(string widgetPath) where T : Widget
    {
        // Returns null both when nothing is found and when the widget is not a T.
        return GetWidgetByPath(widgetPath) as T;
    }

    /// <summary>
    /// Gets the widget at the specified point. Returns null if no widget is there.
    /// <para>Point parameter is in Local coordinates</para>
    /// </summary>
    public virtual Widget GetWidgetAtPoint(Vector2 v, CoordinateSystem coordinateSystem, SetStack<Widget> stack)
    {
        GetWidgetAtPoint_widgets.Clear();
        System.Collections.Generic.List<Widget> childWidgets = GetWidgetAtPoint_widgets;
        // Converted once into this widget's local space, which is the parent space of every child
        // tested below.
        Vector2 localChildWidgetPoint = (Vector2)TransformPoint(v, coordinateSystem, CoordinateSystem.Local);

        GetChildWidgets(childWidgets, gameObject);
        // Children are tried in ascending z order and the first hit wins.
        foreach (Widget widget in childWidgets)
        {
            if (!widget.gameObject.active || !widget.allowMouse)
                continue;

            Widget result = null;
            // Descends only when a stack is given; without one, only the direct child widgets are
            // tested.
            if (stack != null)
                result = widget.GetWidgetAtPoint(localChildWidgetPoint, CoordinateSystem.Parent, stack);
            // A deeper hit takes precedence; otherwise the child's own hit test is used when
            // alphaHitTest is set, or else its bounds in parent space.
            if (result == null && widget.alphaHitTest && widget.HitParent(localChildWidgetPoint))
                result = widget;
            if (result == null && !widget.alphaHitTest && widget.ParentBoundsStatic.Contains(localChildWidgetPoint))
                result = widget;
            if (result == null)
                continue;

            // Recursion has already added deeper widgets, so this child is added after them.
            if (stack != null)
                stack.Add(widget);

            return result;
        }
        return null;
    }

    public override bool HitLocal(Vector2 v)
    {
        return LocalBoundsStatic.Contains(v);
    }

    public virtual void MouseEnter(Vector2 localPosition)
    {
        if (OnMouseEnter != null)
            OnMouseEnter(this, localPosition);

        if (mouseOverSound != null)
        {
            // Volume is read from the manager's sound setting at play time instead of following
            // the global volume.
            AudioEntry.Clip = mouseOverSound;
            AudioEntry.GlobalVolume = false;
            AudioEntry.Volume = AudioManager.Instance.SoundVolume;
            AudioEntry.Play();
        }
    }

    public virtual void MouseLeave(Vector2 localPosition)
    {
        if (OnMouseLeave != null)
            OnMouseLeave(this, localPosition);

    }

    public virtual void MouseDown(Vector2 localPosition, MouseButton mouseButton)
    {
        if (mouseDownSound != null)
        {
            AudioEntry.Clip = mouseDownSound;
            AudioEntry.GlobalVolume = false;
            AudioEntry.Volume = AudioManager.Instance.SoundVolume;
            AudioEntry.Play();
        }

        if (OnMouseDown != null)
            OnMouseDown(this, localPosition, mouseButton);
    }

    public virtual void MouseUp(Vector2 localPosition, MouseButton mouseButton)
    {
        if (OnMouseUp != null)
            OnMouseUp(this, localPosition, mouseButton);

    }

    /// <summary>
    /// Recurses through every nested widget; the base version does nothing else.
    /// </summary>
    public virtual void ReleaseMouseCapture()
    {
        ReleaseMouseCapture_childWidgets.Clear();
        GetChildWidgets(ReleaseMouseCapture_childWidgets, gameObject);
        foreach (Widget childWidget in ReleaseMouseCapture_childWidgets)
            childWidget.ReleaseMouseCapture();
    }

    public virtual void MouseUpdate(Vector2 mouseLocalPosition, IImmutableSet<Widget> mouseCapture)
    {
        // Revealing, hiding or hidden widgets ignore the mouse and pass no updates to their
        // children; hover is left unchanged.
        if (state != WidgetState.Normal)
            return;

        // Membership in the capture set, not a hit test here, decides whether the mouse is over
        // this widget.
        bool mouseCaptured = mouseCapture.Contains(this);

        if (mouseCaptured)
        {
            if (!hover)
                MouseEnter(mouseLocalPosition);
            hover = true;
            for (MouseButton button = MouseButton.Left; button <= MouseButton.Middle; button++)
                if (Input.GetMouseButtonDown((int)button))
                {
                    down[(int)button] = true;
                    MouseDown(mouseLocalPosition, button);
                }
        }
        else
        {
            if (hover)
                MouseLeave(mouseLocalPosition);
            hover = false;
        }

        // Releases are checked whether or not captured, so a button pressed here still raises
        // MouseUp after the pointer leaves.
        for (MouseButton button = MouseButton.Left; button <= MouseButton.Middle; button++)
            if (Input.GetMouseButtonUp((int)button))
                if (mouseCaptured || down[(int)button])
                {
                    down[(int)button] = false;
                    MouseUp(mouseLocalPosition, button);
                }

        ChildWidgetsMouseUpdate(mouseLocalPosition, mouseCapture);
    }

    public virtual void ChildWidgetsMouseUpdate(Vector2 mouseLocalPosition, IImmutableSet<Widget> mouseCapture)
    {
        ChildWidgetsMouseUpdate_childWidgets.Clear();
        GetChildWidgets(ChildWidgetsMouseUpdate_childWidgets, gameObject);
        foreach (Widget childWidget in ChildWidgetsMouseUpdate_childWidgets)
            childWidget.MouseUpdate((Vector2)childWidget.TransformPoint(mouseLocalPosition, CoordinateSystem.Parent, CoordinateSystem.Local), mouseCapture);
    }

    /// <summary>
    /// Revealing fades in with completion and Hidding fades out as 1 minus completion, e.g. 0.25
    /// into a hide gives alpha times 0.75; Hidden gives 0 and Normal 1.
    /// </summary>
    private float GetTransitionAlphaMultiplier()
    {
        switch (State)
        {
            case WidgetState.Revealing:
                return this.transitionCompletion;
            case WidgetState.Hidding:
                return 1 - this.transitionCompletion;
            case WidgetState.Hidden:
                return 0;
            default:
                return 1;
        }
    }

    private static readonly System.Collections.Generic.List<Body> Reveal_childBodies = new System.Collections.Generic.List<Body>();
    public virtual void Reveal()
    {
        Reveal_childBodies.Clear();
        transitionCompletion = 0;
        state = WidgetState.Revealing;
        //update this widget and all child bodies at once so they start from the revealing state instead of lerping from their initial state
        CustomUpdate();

        Body.GetChildBodies(Reveal_childBodies, gameObject, true);
        foreach (Body body in Reveal_childBodies)
            body.CustomUpdate();
    }

    public virtual void Hide()
    {
        // Only sets the state; the fade advances in later CustomUpdate calls and ends in Hidden.
        transitionCompletion = 0;
        state = WidgetState.Hidding;
    }

    public override void Start()
    {
        base.Start();
        CustomUpdate();
    }

    public override void Awake()
    {
        base.Awake();
        down = new bool[3];
        allowMouse = true;
        alphaHitTest = false;
    }

    public override void UpdateTransform()
    {
        // Passes the local bounds size, which equals Size, as the widget's extent.
        Body.TSRPToTransform(position, scale, rotationZ, pivot, LocalBoundsStatic.Size, true, transform);
    }

    public override void CustomUpdate()
    {
        base.CustomUpdate();
        if (State == WidgetState.Revealing)
        {
            // Min clamps to exactly 1, so the Equals(1) test holds; at speed 4 and about 0.0167 s
            // per frame, completion reaches 1 after about 15 frames. A speed of 0 never finishes.
            transitionCompletion = Mathf.Min(transitionCompletion + Time.smoothDeltaTime * transitionSpeed, 1);
            if (transitionCompletion.Equals(1))
                state = WidgetState.Normal;
        }
        else if (state == WidgetState.Hidding)
        {
            transitionCompletion = Mathf.Min(transitionCompletion + Time.smoothDeltaTime * transitionSpeed, 1);
            if (transitionCompletion.Equals(1))
                state = WidgetState.Hidden;
        }

        // Applied after base.CustomUpdate so the fade scales the alpha it left.
        calculatedColor.a *= GetTransitionAlphaMultiplier();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        ReleaseMouseCapture();
        // Hands back only an entry that was created, and only while the manager still exists.
        if (AudioManager.Instance != null && audioEntry != null)
            audioEntry.ManualManagement = false;
    }
}
