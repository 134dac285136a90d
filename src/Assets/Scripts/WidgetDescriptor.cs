/// <summary>
/// A root widget pushed to the WidgetController, with how it treats the roots pushed before it.
/// </summary>
public class WidgetDescriptor
{
    /// <summary>
    /// The root widget that gets the mouse.
    /// </summary>
    public readonly Widget Widget;

    /// <summary>
    /// If true, the roots below this one get no mouse (a modal window), whether this one is hit or not.
    /// </summary>
    public readonly bool BlocksInput;

    /// <summary>
    /// If true, the handler of the application losing focus is held back while this root is shown.
    /// </summary>
    public readonly bool BlocksLossFocusHandler;

    /// <summary>
    /// A plain root: roots below still get the mouse wherever this one is not hit, and the
    /// focus-loss handler is not held back.
    /// </summary>
    public WidgetDescriptor(Widget widget)
        : this(widget, false, false)
    {
    }

    public WidgetDescriptor(Widget widget, bool blocksInput, bool blocksLossFocusHandler)
    {
        Widget = widget;
        BlocksInput = blocksInput;
        BlocksLossFocusHandler = blocksLossFocusHandler;
    }
}
