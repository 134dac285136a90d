/*
 * Sets up a HUD and registers its controls with the WidgetController. It also creates a cursor
 * container under this object, and every update points the CursorController at that container's
 * pointer cursor.
 */
using HOGFramework.model;
using UnityEngine;


public class TestScene : CustomMonoBehaviour
{
  public HUD hud;
  
  CursorContainer cursorContainer;

  public void Start()
  {
    hud = new HUD();
    WidgetController.Instance.PushWidget(new WidgetDescriptor(hud.ControlsContainer, false, false));
    cursorContainer = new GameObject("Cursor Container").AddComponent<CursorContainer>();
    cursorContainer.CursorController = GetComponent<CursorController>();
    FlatFramework.Utils.ControlledSetParentTransform(cursorContainer, this);
  }

  public override void CustomUpdate()
  {
    base.CustomUpdate();

    GetComponent<CursorController>().Cursor = cursorContainer[HOGFramework.CursorType.Pointer];
  }
}
