/*
 * Widget that shows one location: it creates an EntityVC child for each entity present, keeps
 * those children in step with the location's add and remove events, and forwards pointer input on
 * them to the location's script. Assigning Location only marks the view dirty; the next
 * CustomUpdate builds the entity views and the active-animations view, subscribes to the events,
 * links and activates the script and reports EnterLocation. MouseUpdate hit-tests entities each
 * frame, turning a change of the entity under the pointer into leave and enter calls and button
 * presses into down and up calls. PickupEntity animates an entity out of the location, and
 * OnDestroy unhooks the events and the script's link back to this view.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using HOGFramework.Constants;
using HOGFramework.model;
using HOGFramework;
using CustomCollections;
using HOGFramework.model.entity;
using HOGFramework.model.entity.inputbehaviour;
using HOGFramework.model.scenario.action;
using FlatFramework;

public class LocationVC : Widget
{
   private bool hitTest;
   
   private Location previousLocation;
   /// <summary>
   /// Filled by AddEntity; view lookups in this class scan child transforms instead.
   /// </summary>
   private CustomCollections.OrderedDictionary<Entity, EntityVC> entityVCs;
   /// <summary>
   /// The entity view last found under the pointer, or null; MouseUpdate compares each frame's hit
   /// against it to raise leave and enter.
   /// </summary>
   private EntityVC mouseCaptureEntityVC;
   private ActiveAnimationsVC activeAnimationsVC;
   
   /// <summary>
   /// Index and time of the last generic pickup sound, used by GenericItemPickupSound to escalate
   /// quick pickups.
   /// </summary>
   private int genericItemPickupSoundIndex;
   private float genericItemLastPickTime;
   
   
	private Location location;
	private bool locationDirty;
   
   /// <summary>
   /// When false, the view is still built but the location script's Update is no longer driven.
   /// </summary>
   public bool UpdateLogic;
   
   public LocationVC()
   {
   }
   
   public Location Location {
	get {
		return location;
	}
	// A true result from SetReadOnly marks the view dirty, deferring all setup to the next
	// CustomUpdate.
	set {
		if (HOGFramework.Utils.SetReadOnly(ref location, value))
			locationDirty = true;
	}
   }
   
   public ActiveAnimationsVC ActiveAnimationsVC
   {
      get
      {
         return activeAnimationsVC;
      }
   }
   
   /// <summary>
   /// Skips entities not in EntitiesInLocation, so CustomUpdate can pass every entity of the
   /// location and get views only for those present. Each view gets a GameObject named after the
   /// entity ID and enters the z-order from the children's low bound.
   /// </summary>
   private void AddEntity(Entity entity)
   {
      if (!Location.EntitiesInLocation.Contains(entity))
         return;
      
      var entityGo = new GameObject(entity.ID);
      var entityVC = entityGo.AddComponent<EntityVC>();
      entityVC.ControlledSetParentTransform(this);
      entityVC.Entity = entity;
      entityVC.Disposition = EntityDisposition.Location;
      entityVCs[entity] = entityVC;
      
      ZOrderer.AddStartingAt(ZOrdererChildrenLowBound, entityVC.ZOrderer);
   }
   
   private void EntityAdded(OrderedSet<Entity> sender, Entity item)
   {
      AddEntity(item);
   }
   /// <summary>
   /// The view is found by scanning child transforms, so it is still found after its map entry is
   /// removed; it leaves the z-order before its GameObject is destroyed.
   /// </summary>
   private void EntityRemoved(OrderedSet<Entity> sender, Entity item)
   {
      entityVCs.Remove(item);
      
      var entityVC = GetEntityVC(item);
      ZOrderer.Remove(entityVC.ZOrderer);
      entityVC.gameObject.ControlledDestroy();
   }
   
   /// <summary>
   /// Linear scan over direct children comparing entity references; returns null when no child
   /// shows the entity.
   /// </summary>
   public EntityVC GetEntityVC(Entity entity)
   {
      for (int i = 0; i < transform.childCount; ++i)
      {
         var childEVC = transform.GetChild(i).gameObject.GetComponent<EntityVC>();
         if (childEVC != null && childEVC.Entity == entity)
            return childEVC;
      }
      return null;
   }
   
   /// <summary>
   /// Among children with an enabled location-performance component that reports a hit at the world
   /// point, picks the one with the smallest local z; for hits at z 5 and z -2 the one at -2 wins,
   /// and on equal z the earlier child stays.
   /// </summary>
   private EntityVC GetHitTestEntityVC(Vector3 v)
   {
      float closest = float.MaxValue;
      EntityVC result = null;
      for (int i = 0; i < transform.childCount; ++i)
      {
         var childEVC = transform.GetChild(i).gameObject.GetComponent<EntityVC>();
         if (childEVC == null || childEVC.Entity == null)
            continue;
         
         var performance = transform.GetChild(i).gameObject.GetComponent<EntityLocationPerformanceVC>();
         if (performance == null || !performance.enabled)
            continue;
         if (!performance.HitWorld(v))
            continue;
         
         var z = childEVC.transform.localPosition.z;
         if (result == null || z < closest)
         {
            result = childEVC;
            closest = z;
         }
      }
      
      return result;
   }
   
   /// <summary>
   /// Escalates through three sounds for quick successive pickups: more than 3 seconds after the
   /// previous pickup the index restarts at 0, otherwise it steps up and stays at 2. Pickups one
   /// second apart play indices 0, 1, 2, then 2 again.
   /// </summary>
   public void GenericItemPickupSound()
   {
      if (Time.time - genericItemLastPickTime > 3)
         genericItemPickupSoundIndex = 0;
      else
         genericItemPickupSoundIndex = Mathf.Min(genericItemPickupSoundIndex + 1, 2);
      
      genericItemLastPickTime = Time.time;
      
      AudioManager.Instance.PlaySound(Sound.GenericItemReward[genericItemPickupSoundIndex], Sound.Volume.Full, Sound.Pan.Center, this);
   }
   
   /// <summary>
   /// Picks the pickup animation by mode (Generic has no out animation), copies the entity's pose
   /// onto frame 0 of the animation's Entity channel, extracts the entity from the location and
   /// sets end keys per mode.
   /// </summary>
   public void PickupEntity(EntityVC entityVC, PickUpMode pickUpMode)
   {
      string performanceUrl = null;
      string performanceOutUrl = null;
      switch (pickUpMode) {
      case PickUpMode.Generic:
	performanceUrl = "EntityPickUpAnimations/Generic.ani";
	break;
      case PickUpMode.ToInventory:
	performanceUrl = "EntityPickUpAnimations/ToInventoryIn.ani";
	performanceOutUrl = "EntityPickUpAnimations/ToInventoryOut.ani";
	break;
      case PickUpMode.Zoom:
      case PickUpMode.ZoomToJournal:
      case PickUpMode.ZoomToInventory:
	performanceUrl = "EntityPickUpAnimations/ZoomIn.ani";
	performanceOutUrl = "EntityPickUpAnimations/ZoomOut.ani";
	break;
      }
      
      var appearanceVC = entityVC.gameObject.GetComponent<EntityLocationAppearenceVC>();
      var graphics = appearanceVC.Graphics;
      var oldScale = appearanceVC.transform.localScale;
      
      LocationPerformance performance = appearanceVC.LocationAppearence.Performance;
      if (performance != null)
      {
	var behaviours = performance.FindInputBehaviours<PickableInputBehaviour>();
	
	// A single pickable behaviour with its own graphics URL swaps in that body, scaled per axis to
	// the original's on-screen size; an original of 200 by 100 and a replacement of 100 by 100
	// give scale 2 by 1.
	if (behaviours.Length == 1 && !string.IsNullOrEmpty(behaviours[0].GraphicsURL))
	{
	  graphics = Body.GetByUrl(behaviours[0].GraphicsURL).GetComponent<Body>();
	  var oldBounds = appearanceVC.Graphics.ParentBoundsStatic;
	  var size = oldBounds.Size;
	  oldScale = new Vector2(size.x / graphics.LocalBoundsStatic.Size.x, appearanceVC.Graphics.ParentBoundsStatic.Size.y / graphics.LocalBoundsStatic.Size.y);
	}
      }
      
      // BeforePickUp is reported while the entity is still in the location; extraction follows
      // only after its pose has been copied.
      ScenarioVC.Instance.Action(new BeforePickUp(entityVC.Entity));
      
      var animGO = Body.GetByUrl(performanceUrl);
      var anim = animGO.GetComponent<FlatAnimation>();
      GameController.Instance.PickupAnimationsContainer.Add(anim);
      var animBodyChannel = anim.GetChannel<BodyAnimationChannel>("Entity");
      animBodyChannel.SlideFilm.ReplaceBody(0, graphics);
      animBodyChannel.SetPivot(0, appearanceVC.Graphics.pivot, true);
      animBodyChannel.SetPosition(0, appearanceVC.Graphics.transform.position, true);
      animBodyChannel.SetScale(0, oldScale, true);
      animBodyChannel.SetRotation(0, appearanceVC.transform.rotation.eulerAngles.z, true);
      animBodyChannel.SetColor(0, graphics.calculatedColor, true);
      Location.ExtractEntity(entityVC.Entity);
      
      float len = anim.animation.clip.length;
      float speed = anim.speed;
      
      // The optional Starburst channel is pinned at the mouse position, converted into this
      // widget's local space, at both start and end of the clip.
      if (anim.AnimationChannels.ContainsKey("Starburst"))
      {
        var starChannel = anim.GetChannel<BodyAnimationChannel>("Starburst");
        
        Vector2 m = CameraController.WorldMousePosition;
        m = transform.worldToLocalMatrix.MultiplyPoint3x4(m);
        starChannel.SetPosition(0, m, true);
        starChannel.SetPosition(len, m, true);
      }
      
      // Generic keeps the start pivot and position as end keys, counts the pickup and reports
      // PickUp itself; the other modes set an end scale and add an announcer to EntityAnouncers,
      // whose presence keeps ExitAllowed false. ToInventory's end scale is derived from the
      // graphics size and 130 by 130.
      switch (pickUpMode)
      {
      case PickUpMode.Generic:
	GenericItemPickupSound();
	animBodyChannel.SetPivot(len, appearanceVC.Graphics.pivot, true);
	animBodyChannel.SetPosition(len, appearanceVC.Graphics.transform.position, true);
	entityVC.Entity.PickupCount++;
	ScenarioVC.Instance.Action(new HOGFramework.model.scenario.action.PickUp(entityVC.Entity));
	break;
      case PickUpMode.ToInventory:
	AudioManager.Instance.PlaySound(Sound.ItemReward, Sound.Volume.Full, Sound.Pan.Center, this);
	var scale = FlatMath.GetProportionalScale(
		graphics.LocalBoundsStatic.Size,
		new Vector2(130,130));
	animBodyChannel.SetScale(len, scale, true);
	GameController.Instance.EntityAnouncers.Add(EntityAnnouncer.Show<InventoryEntityAnnouncer>(GameController.Instance.transform, entityVC.Entity, speed / len, performanceOutUrl, true, true));
	break;
      case PickUpMode.Zoom:
      case PickUpMode.ZoomToJournal:
	GenericItemPickupSound();
	animBodyChannel.SetScale(len, Vector2.one, true);
	GameController.Instance.EntityAnouncers.Add(EntityAnnouncer.Show<ZoomEntityAnnouncer>(GameController.Instance.transform, entityVC.Entity, speed / len, performanceOutUrl, true, false));
	break;
      case PickUpMode.ZoomToInventory:
	AudioManager.Instance.PlaySound(Sound.ItemReward, Sound.Volume.Full, Sound.Pan.Center, this);
	animBodyChannel.SetScale(len, Vector2.one, true);
	GameController.Instance.EntityAnouncers.Add(EntityAnnouncer.Show<ZoomEntityAnnouncer>(GameController.Instance.transform, entityVC.Entity, speed / len, performanceOutUrl, true, true));
	break;
      }
      
      // Applies the frame-0 keys at once so the animated copy starts from the entity's pose.
      anim.animation.Sample();
   }
   
   
   /// <summary>
   /// Sends a press then a release to the entity's view; when the entity has no view, the press
   /// takes the miss path of EntityMouseDown.
   /// </summary>
   public void ClickEntity(Entity entity)
   {
      var entityVC = GetEntityVC(entity);
      EntityMouseDown(entityVC);
      EntityMouseUp(entityVC);
   }
   
   
   public FlatAnimation PlayAnimation(string id)
   {
      return activeAnimationsVC.PlayAnimation(id);
   }
   
   public void StopAnimation(string id)
   {
      activeAnimationsVC.StopAnimation(id);
   }
   
   public FlatAnimation GetActiveAnimation(string id)
   {
      return activeAnimationsVC[id];
   }
   
   protected override FlatBounds GetLocalBoundsStatic()
   {
      return FlatBounds.OriginSize(new Vector2(-128, -24), new Vector2(1280, 768));
   }
   
   public override void Awake()
   {
      base.Awake();
      entityVCs = new CustomCollections.OrderedDictionary<Entity, EntityVC>();
      
      UpdateLogic = true;
   }
   
   /// <summary>
   /// True only while none of the in-game menu, options, credits, journal or map windows exists.
   /// </summary>
   private bool CheckTopWindow()
   {
      return IngameMenu.Instance == null && IngameOptions.Instance == null && IngameCredits.Instance == null && Journal.Instance == null && Map.Instance == null;
   }
   
   public override void CustomUpdate()
   {
      base.CustomUpdate();
      
      // The script gets its view before Awake and Activate so both can use LocationVC;
      // EnterLocation is reported after activation and the location is marked visited afterwards.
      if (locationDirty)
      {
	 foreach(var entity in location.Entities)
	    AddEntity(entity);
	 
	 GameObject activaAnimationGO = new GameObject("Active Animations");
	 activeAnimationsVC = activaAnimationGO.AddComponent<ActiveAnimationsVC>();
	 activeAnimationsVC.Location = Location;
	 activeAnimationsVC.ControlledSetParentTransform(this);
	 ZOrderer.AddStartingAt(ZOrdererChildrenLowBound, activeAnimationsVC.ZOrderer);
	 
	 location.EntityInLocationAdded += EntityAdded;
	 location.EntityInLocationRemoved += EntityRemoved;
	 
	 location.LocationScript.LocationVC = this;
         location.LocationScript.Awake();
         location.LocationScript.Activate();
         
         ScenarioVC.Instance.Action(new EnterLocation(location));
         
         location.IsVisited = true;
	 
	 locationDirty = false;
      }
      
      if (UpdateLogic && CheckTopWindow())
         location.LocationScript.Update();
   }
   
   /// <summary>
   /// Sends leave for the entity under the pointer, if any, and forgets it.
   /// </summary>
   public override void ReleaseMouseCapture()
   {
      EntityMouseLeave(mouseCaptureEntityVC);
      mouseCaptureEntityVC = null;
   }
   
   private void EntityMouseEnter(EntityVC entityVC)
   {
      if (entityVC != null)
         Location.LocationScript.EntityMouseEnter(entityVC.Entity);
   }
   private void EntityMouseLeave(EntityVC entityVC)
   {
      if (entityVC != null)
         Location.LocationScript.EntityMouseLeave(entityVC.Entity);
   }
   /// <summary>
   /// A press over empty space resets a held cursor entity and counts a miss.
   /// </summary>
   private void EntityMouseDown(EntityVC entityVC)
   {
      if (entityVC != null)
      {
         Location.LocationScript.EntityMouseDown(entityVC.Entity);
      }
      else
      {
	 if (GameController.Instance.CursorEntityVC != null)
	    GameController.Instance.ResetCursor(true);
	  GameController.Instance.MissPunishment.Miss();
      }
   }
   private void EntityMouseUp(EntityVC entityVC)
   {
      if (entityVC != null)
         Location.LocationScript.EntityMouseUp(entityVC.Entity);
   }
   
   /// <summary>
   /// Unlike ReleaseMouseCapture, reports MouseLeave straight to ScenarioVC, bypassing the script's
   /// tutorial filter and named event methods.
   /// </summary>
   public void ResetMouseCaptureEntity()
   {
      if (mouseCaptureEntityVC != null)
      {
	ScenarioVC.Instance.Action(new HOGFramework.model.scenario.action.MouseLeave(mouseCaptureEntityVC.Entity));
	mouseCaptureEntityVC = null;
      }
   }
   
   /// <summary>
   /// Accepts every point so the location can hold mouse capture anywhere; entity hits are resolved
   /// in MouseUpdate.
   /// </summary>
   public override bool HitLocal(Vector2 v)
   {
      return true;
   }
   /// <summary>
   /// Does nothing while mouse input is blocked or this widget lacks capture. Leave and enter are
   /// raised before the button checks, so a press targets the entity hit-tested this frame; a press
   /// also stops a running hint.
   /// </summary>
   public override void MouseUpdate(Vector2 mouseLocalPosition, IImmutableSet<Widget> mouseCapture)
   {
      base.MouseUpdate(mouseLocalPosition, mouseCapture);
      if (GameController.Instance.BlockMouseInput)
	 return;
      
      if (!mouseCapture.Contains(this))
         return;
      
      Vector3 m = CameraController.WorldMousePosition;
      var newMouseCaptureEntityVC = GetHitTestEntityVC(m);
      if (newMouseCaptureEntityVC != mouseCaptureEntityVC)
      {
         ReleaseMouseCapture();
         mouseCaptureEntityVC = newMouseCaptureEntityVC;
         EntityMouseEnter(mouseCaptureEntityVC);
      }
      
      if (Input.GetMouseButtonDown(0))
      {
         GameController.Instance.StopHint();
	 EntityMouseDown(mouseCaptureEntityVC);
      }
      if (Input.GetMouseButtonUp(0))
	 EntityMouseUp(mouseCaptureEntityVC);
   }

  /// <summary>
  /// Guarded because a view destroyed before Location was set has nothing subscribed.
  /// </summary>
  public override void OnDestroy() {
    base.OnDestroy();
    if (location != null) {
      location.LocationScript.LocationVC = null;
      location.EntityInLocationAdded -= EntityAdded;
      location.EntityInLocationRemoved -= EntityRemoved;
    }
  }
}
