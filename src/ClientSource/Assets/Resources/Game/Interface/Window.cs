/*
 * Base window. Show creates a host object carrying the subclass, and Unity's Start then
 * instantiates the WindowURL widget, names it WidgetName and registers it with the
 * WidgetController. Each update checks whether the widget has become Hidden, as after Hide, and
 * calls Close. Close unregisters the widget and destroys the host.
 */
using System;
using FlatFramework;
using UnityEngine;


using MouseButton = FlatFramework.MouseButton;

public class Window : CustomMonoBehaviour
{
  CursorController cursorController;

  /// <summary>
  /// Looked up lazily. The scene search is repeated only while no CursorController has been found.
  /// </summary>
  protected CursorController CursorController
  {
    get
    {
      if (cursorController == null)
        cursorController = FindObjectOfType(typeof (CursorController)) as CursorController;
      
      return cursorController;
    }
  }
  
  protected virtual string WindowURL { get { return String.Empty; } }

  protected virtual string WidgetName { get { return String.Empty; } }

  protected virtual bool BlocksInput { get { return true; } }

  protected virtual bool BlocksLossFocusHandler { get { return false; } }

  public float? RevealSpeed;

  public Widget this[string widgetPath]
  {
    get
    {
      return GetWidgetByPath(widgetPath);
    }
  }

  public Widget GetWidgetByPath(string widgetPath)
  {
    Transform child = transform.Find(widgetPath);
    if (child != null)
      return child.gameObject.GetComponent<Widget>();
    return null;
  }

  public virtual void Start()
  {
    Widget win = Widget.InstantiateAndReveal(WindowURL);

    // Without a value, the widget keeps its own transition speed. It must be set before Start
    // runs, as Show callers do.
    if (RevealSpeed.HasValue)
      win.transitionSpeed = RevealSpeed.Value;
    
    FlatFramework.Utils.ControlledSetParentTransform(win, this);
    // This name is what lets this[WidgetName] find the widget later. Hide, Close and the hidden
    // check all rely on it.
    win.gameObject.name = WidgetName;
    win.position = new Vector3(-128, -24, 150);
    
    WidgetController.Instance.PushWidget(new WidgetDescriptor(this[WidgetName], BlocksInput, BlocksLossFocusHandler));
  }

  public override void CustomUpdate()
  {
    base.CustomUpdate();

    if (this[WidgetName].State == Widget.WidgetState.Hidden)
    {
      Close();
    }
  }
  
  public static T Show<T>(Transform parentTransform) where T : Window
  {
    GameObject winObj = new GameObject();
    FlatFramework.Utils.ControlledSetParentTransform(winObj, parentTransform);
    winObj.transform.localPosition = Vector3.zero;
    T win = winObj.AddComponent(typeof (T)) as T;
    win.name = string.Format("{0}GameObject", win.WidgetName);

    return win;
  }

  public void Hide()
  {
    this[WidgetName].Hide();
  }

  public virtual void Close()
  {
    WidgetController.Instance.ExtractWidget(this[WidgetName]);
    FlatFramework.Utils.ControlledDestroy(gameObject);
  }
}
