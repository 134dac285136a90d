using FlatFramework;
using HOGFramework.model;
using HOGFramework.model.entity;
using HOGFramework.model.entity.inputbehaviour;
using UnityEngine;

/// <summary>
/// Window announcing a picked-up entity. It shows the entity's graphic (the one its pick-up animation
/// carries: the Pickable behaviour's, else the location appearance's) in EntityImage, revealed over the
/// pick-up animation's length. A click hides it; once hidden it plays the out animation with the graphic,
/// then counts the pick-up (PickupCount, the inventory if asked, the PickUp action) and leaves
/// GameController.EntityAnouncers.
/// </summary>
public abstract class EntityAnnouncer : Window
{
  protected Entity entity;

  private string performanceOutUrl;
  private bool pickUp;
  private bool toInventory;
  private bool completed;

  protected abstract Image EntityImage { get; }

  /// <summary>
  /// Opens the announcer T under parentTransform. revealSpeed is the reveal's rate per second;
  /// performanceOutUrl the animation (.ani, with an "Entity" channel) played when it closes; pickUp:
  /// count the pick-up when it closes; toInventory: and put the entity into the inventory.
  /// </summary>
  public static T Show<T>(Transform parentTransform, Entity entity, float revealSpeed, string performanceOutUrl, bool pickUp, bool toInventory) where T : EntityAnnouncer
  {
    T announcer = Show<T>(parentTransform);
    announcer.entity = entity;
    announcer.RevealSpeed = revealSpeed;
    announcer.performanceOutUrl = performanceOutUrl;
    announcer.pickUp = pickUp;
    announcer.toInventory = toInventory;
    return announcer;
  }

  private string GraphicsURL
  {
    get
    {
      LocationAppearence appearence = entity.LocationAppearence;
      if (appearence != null)
      {
        if (appearence.Performance != null)
        {
          PickableInputBehaviour[] behaviours = appearence.Performance.FindInputBehaviours<PickableInputBehaviour>();
          // A Pickable graphic is used only when there is exactly one such behaviour. With none or
          // several, the location graphic is used instead.
          if (behaviours.Length == 1 && !string.IsNullOrEmpty(behaviours[0].GraphicsURL))
            return behaviours[0].GraphicsURL;
        }
        if (!string.IsNullOrEmpty(appearence.GraphicsURL))
          return appearence.GraphicsURL;
      }
      // Can still be null, and then Start leaves EntityImage empty.
      return entity.InventoryAppearence != null ? entity.InventoryAppearence.GraphicsURL : null;
    }
  }

  public override void Start()
  {
    base.Start();

    string url = GraphicsURL;
    if (!string.IsNullOrEmpty(url))
      EntityImage.Body = Body.GetByUrl(url).GetComponent<Body>();
  }

  public override void CustomUpdate()
  {
    base.CustomUpdate();

    Widget root = this[WidgetName];
    // Clicks count only in the Normal state, so a click during reveal or hide is ignored.
    if (!completed && root != null && root.State == Widget.WidgetState.Normal && Input.GetMouseButtonDown(0))
      Hide();
  }

  public override void Close()
  {
    // Close can be reached more than once before the object is destroyed, for example from
    // Window.CustomUpdate on every frame the widget stays Hidden. The flag counts the pick-up only
    // once.
    if (!completed)
    {
      completed = true;
      // The animation takes over EntityImage's body, so it must start before base.Close destroys
      // this window.
      PlayOutAnimation();
      if (pickUp)
      {
        if (toInventory)
          Player.currentPlayer.Inventory.Add(entity);
        entity.PickupCount++;
        ScenarioVC.Instance.Action(new HOGFramework.model.scenario.action.PickUp(entity));
      }
      GameController.Instance.EntityAnouncers.Remove(this);
    }
    base.Close();
  }

  private void PlayOutAnimation()
  {
    if (string.IsNullOrEmpty(performanceOutUrl) || EntityImage == null || EntityImage.Body == null)
      return;

    Body graphics = EntityImage.Body;
    FlatAnimation animation = Body.GetByUrl(performanceOutUrl).GetComponent<FlatAnimation>();
    // Held by the container so it outlives this window.
    GameController.Instance.PickupAnimationsContainer.Add(animation);
    if (animation.AnimationChannels.ContainsKey("Entity"))
    {
      BodyAnimationChannel channel = animation.GetChannel<BodyAnimationChannel>("Entity");
      // The start point is in the animation's local space, so the graphic starts where the window
      // showed it.
      Vector3 start = animation.transform.InverseTransformPoint(graphics.transform.position);
      channel.SlideFilm.ReplaceBody(0, graphics);
      channel.SetPosition(0, start, true);
    }
    animation.animation.Play();
    // Sample applies the first frame at once, so no frame shows the graphic at its old position.
    animation.animation.Sample();
  }
}
