/*
 * Tutorial bubble placed next to a target point. Each update it sets the message, scores the four
 * pointer placements, moves the bubble to the best one and shows only that pointer.
 */
using System;
using FlatFramework;
using HOGFramework.model;
using UnityEngine;

public class TutorialUI : CustomMonoBehaviour
{
  Vector2[] sides;
  public string Message;
  public Vector2 Position;

  public static TutorialUI Instantiate()
  {
    GameObject result = Widget.InstantiateAndReveal("UI/TutorialBubble.wgt").gameObject;

    return result.AddComponent<TutorialUI>();
  }

  Vector2[] Sides
  {
    get
    {
      if (sides == null)
        InitSides();

      return sides;
    }
  }
  
  /// <summary>
  /// Builds the tip of each of the four pointer images, in the space of the pointer's parent, as
  /// its bounds center plus its extents scaled by a corner sign. For example, (1,-1) gives center +
  /// (extents.x, -extents.y).
  /// </summary>
  void InitSides()
  {
    sides = new Vector2[]
    {
      new Vector2(1f, -1f),
      new Vector2(-1f, -1f),
      new Vector2(-1f, 1f),
      new Vector2(1f, 1f),
    };
    
    Widget root = GetComponent<Widget>();
    Widget parent = root.GetWidgetByPath("TutorialBubble");

    for (int i = 0; i < 4; ++i)
    {
      Image ptr = parent.GetWidgetByPath<Image>(string.Format("TutorialPointer0{0}", i + 1));

      sides[i] = ptr.ParentBoundsStatic.Center + Vector2.Scale(sides[i], ptr.ParentBoundsStatic.Extents);
    }
  }
  
  public void Awake()
  {
  }

  public void Start()
  {
    Widget root = GetComponent<Widget>();
    root.alphaHitTest = true;
    root.GetWidgetByPath("TutorialBubble").allowMouse = false;
  }


  public bool Active
  {
    get { return GetComponent<Widget>().Active; }
    set { GetComponent<Widget>().Active = value; }
  }

  private void BtnSkipMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton)
  {
    Player.currentPlayer.Tutorial.Active = false;
  }

  public override void CustomUpdate()
  {
    base.CustomUpdate();

    Widget root = GetComponent<Widget>();

    root.GetWidgetByPath("BtnSkip").OnMouseDown = BtnSkipMouseDown;
    
    Widget tutorialBubble = root.GetWidgetByPath("TutorialBubble");

    Label label = tutorialBubble.GetWidgetByPath<Label>("Text");
    if (!label.Text.Equals(Message))
      label.Text = Message;
    
    // A placement's score is its smallest distance from the bubble rectangle to 0 on either axis,
    // to 1024 on x, or to 720 on y. The highest score wins, and a tie keeps the lower index.
    // Example: Position (100,100), tip (20,10), size (300,200) give min (80,90) and max (380,290).
    // The distances are 80, 90, 644 and 430, so the score is 80.
    int maxSideIndex = -1;
    float maxMeasure = float.NegativeInfinity;
    
    for (int i = 0; i < 4; ++i)
    {
      Vector2 pointerBoundsMin = Position - Sides[i];
      Vector2 pointerBoundMax = pointerBoundsMin + tutorialBubble.LocalBoundsStatic.Size;

      float sideMeasure = float.PositiveInfinity;

      sideMeasure = Mathf.Min(sideMeasure, pointerBoundsMin.x);
      sideMeasure = Mathf.Min(sideMeasure, pointerBoundsMin.y);

      sideMeasure = Mathf.Min(sideMeasure, 1024f - pointerBoundMax.x);
      sideMeasure = Mathf.Min(sideMeasure, 720f - pointerBoundMax.y);

      if (sideMeasure > maxMeasure)
      {
        maxMeasure = sideMeasure;
        maxSideIndex = i;
      }
    }

    // The bubble is placed so the chosen pointer's tip lands on Position.
    Vector2 localPointerBoundsMin = Position - Sides[maxSideIndex];
    
    tutorialBubble.position.x = root.transform.InverseTransformPoint(localPointerBoundsMin).x;
    tutorialBubble.position.y = root.transform.InverseTransformPoint(localPointerBoundsMin).y;

    for (int i = 0; i < 4; ++i)
    {
      Image ptr = tutorialBubble.GetWidgetByPath<Image>(string.Format("TutorialPointer0{0}", i + 1));
      ptr.Active = i == maxSideIndex;
    }
  }
}
