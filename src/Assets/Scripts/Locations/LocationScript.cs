/*
 * Per-location game logic that turns pointer and UI input on a location's entities into scenario
 * actions and routes them to reactions. Each input handler builds a scenario action and filters it
 * through InputAllowed, which during the tutorial admits little besides the action the next
 * tutorial item expects. Admitted actions go to Action, which looks up reactions in the player's
 * scenario, then its default reactions, then the location's current objective, before asking
 * ScenarioVC to run them. Handlers also call, by reflection, a subclass method named after the
 * entity ID and the event. The main flow channel is created lazily, advanced in Update, rewound on
 * Deactivate and saved and loaded as JSON.
 */
using System;
using System.Reflection;
using UnityEngine;
using HOGFramework;
using HOGFramework.model;
using HOGFramework.model.entity;
using LitJson;
using CustomCollections;
using HOGFramework.model.scenario;
using HOGFramework.model.scenario.action;
using HOGFramework.model.scenario.condition;
using HOGFramework.model.tutorial;

public class LocationScript
{
	[SerializeField]
	private FlowChannel mainChannel;
	
	private LocationVC locationVC;
	
	
	public LocationScript(Location location)
	{
		Location = location;
	}
	/// <summary>
	/// Builds the subclass named by the "Type" field through reflection, passing the location to
	/// its one-argument constructor, then lets that instance load its own state. The named type
	/// must have a constructor taking a Location.
	/// </summary>
	public static LocationScript CreateFromJson(JsonData data, Location location)
	{
		Type scriptType = Type.GetType(data["Type"].ToString());
		
		LocationScript script = (LocationScript)Activator.CreateInstance(scriptType, location);
		script.LoadFromJson(data);
		return script;
	}
	
	/// <summary>
	/// Created on first access, so LoadFromJson and Update never see null; ExitAllowed reads the
	/// field directly, so a channel that was never touched counts as empty without being created.
	/// </summary>
	public FlowChannel MainChannel
	{
		get
		{
			if (mainChannel == null)
				mainChannel = new FlowChannel(Location);
			return mainChannel;
		}
	}
	public GameController GameController
	{
		get
		{
			return GameController.Instance;
		}
	}
	public LocationVC LocationVC
	{
		get
		{
			return locationVC;
		}
		set
		{
			locationVC = value;
		}
	}
	public Player CurrentPlayer
	{
		get
		{
			return Player.currentPlayer;
		}
	}
	public Location Location
	{
		get;
		private set;
	}
	
	public Location GetLocation(string id)
	{
		return Player.currentPlayer.Locations[id];
	}
	/// <summary>
	/// A dotted name such as "attic.key" is resolved across all of the player's locations by
	/// Entity.FromString; a plain name like "key" is looked up only among this location's entities.
	/// </summary>
	public Entity GetEntity(string name)
	{
		if (name.Contains("."))
		{
			return Entity.FromString(name, CurrentPlayer.Locations);
		}
		else
		{
			return Location.Entities[name];
		}
	}
	/// <summary>
	/// "key" matches a cursor entity with ID key in any location, while "attic.key" also requires
	/// the cursor entity's location ID to be attic; any part after a second dot is not compared.
	/// </summary>
	public bool IsEntityOnCursor(string entityId)
	{
		var cursorEntity = GetCursorEntity();
		
		var strings = entityId.Split('.');
		if (strings.Length == 1)
		{
			return cursorEntity != null && cursorEntity.ID == entityId;
		}
		else
		{
			return cursorEntity != null && cursorEntity.Location.ID == strings[0] && cursorEntity.ID == strings[1];
		}
	}
	public Entity GetCursorEntity()
	{
		return GameController.Instance.CursorEntityVC != null && GameController.Instance.CursorEntityVC.Entity != null ?
			GameController.Instance.CursorEntityVC.Entity : 
			null;
	}
	/// <summary>
	/// Resolves the name only within this location, unlike GetEntity, then delegates to the entity
	/// overload.
	/// </summary>
	public T GetEntityComponent<T>(string name) where T : Component
	{
		return GetEntityComponent<T>(Location.Entities[name]);
	}
	/// <summary>
	/// Requires LocationVC to be set and the entity to have a view under it; returns null when that
	/// view lacks a T component.
	/// </summary>
	public T GetEntityComponent<T>(Entity entity) where T : Component
	{
		EntityVC entityVC = this.LocationVC.GetEntityVC(entity);
		return entityVC.GetComponent(typeof(T)) as T;
	}
	/// <summary>
	/// The ID is resolved like a dotted name in GetEntity; the entity joins the inventory and its
	/// pickup count rises before it is extracted from its own location.
	/// </summary>
	public void PutToInventory(string entityID)
	{
		Entity entity = Entity.FromString(entityID, Player.currentPlayer.Locations);
		Player.currentPlayer.Inventory.Add(entity);
		entity.PickupCount++;
		entity.Location.ExtractEntity(entity);
	}
	
	public virtual void Initialize()
	{
	}
	public virtual void Activate()
	{
	}
	/// <summary>
	/// Overrides should call this base so the main channel is rewound.
	/// </summary>
	public virtual void Deactivate()
	{
		MainChannel.Rewind();
	}
	public virtual void Awake()
	{
	}
	
	/// <summary>
	/// LocationVC.CustomUpdate calls this each frame only while its UpdateLogic is set and no
	/// in-game menu, options, credits, journal or map window exists.
	/// </summary>
	public virtual void Update()
	{
		MainChannel.Update();
	}
	/// <summary>
	/// Action calls this when a mouse-down found no reaction while an entity was held on the
	/// cursor: the cursor is reset and an error hint shown.
	/// </summary>
	public void WrongEntityUsage()
	{
		GameController.Instance.ResetCursor(true);
		GameController.Instance.ShowTextHint(ErrorMessages.GetErrorMessage());
	}
	
	/// <summary>
	/// Looks up a public method named entity ID, underscore, event name, e.g. "door_MouseDown" for
	/// entity door, on the runtime subclass and calls it with no arguments; when no such method
	/// exists nothing happens.
	/// </summary>
	protected void InvokeEventHandler(string eventName, Entity entity)
	{
		string methodName = entity.ID + "_" + eventName;
		MethodInfo method = GetType().GetMethod(methodName);
		if (method != null)
			method.Invoke(this, new object[] {});
	}
	
	/// <summary>
	/// Marks the next tutorial item closed only when the incoming action equals the action that
	/// item waits for.
	/// </summary>
	protected void CloseTutorialItem(ScenarioAction action)
	{
		if (!Player.currentPlayer.Tutorial.Active)
			return;
		TutorialItem item = Player.currentPlayer.Tutorial.GetNextItem();
		if (item == null)
			return;
		if (item.Action.Equals(action))
			item.Closed = true;
	}
	/// <summary>
	/// Reactions fall through three sources: the scenario's specific reactions, its default
	/// reactions, then the current objective's. A mouse-down that the objective also ignores counts
	/// as a miss for MissPunishment; separately, any mouse-down left without reactions while an
	/// entity is on the cursor resets the cursor. The final array, even if empty, is handed to
	/// ScenarioVC.
	/// </summary>
	protected void Action(ScenarioAction scenarioAction)
	{
		CloseTutorialItem(scenarioAction);
		
		ScenarioReaction[] reactions = Player.currentPlayer.Scenario.GetReaction(scenarioAction);
		
		if (reactions.Length == 0)
			reactions = Player.currentPlayer.Scenario.GetDefaultReaction(scenarioAction);
		
		if (reactions.Length == 0 && Location.CurrentObjective != null)
		{
			reactions = Location.CurrentObjective.GetReaction(scenarioAction);
			
			if (reactions.Length == 0 && scenarioAction is MouseDown)
				GameController.Instance.MissPunishment.Miss();
		}
		
		if (scenarioAction is MouseDown && reactions.Length == 0 && GameController.Instance.CursorEntityVC != null)
			WrongEntityUsage();
		
		ScenarioVC.Instance.InvokeReaction(reactions);
	}
	
	/// <summary>
	/// Outside the tutorial every non-null action passes, as does any action when no next tutorial
	/// item exists. During it, mouse-leave always passes, and hovering the entity the next item
	/// wants pressed passes. If the item's condition fails, all other actions are blocked and the
	/// expected action also fires the condition's fail reactions; otherwise only the item's own
	/// action passes.
	/// </summary>
	protected bool InputAllowed(ScenarioAction action)
	{
		if (action == null)
			return false;
		
		if (Player.currentPlayer.Tutorial.Active)
		{
			TutorialItem currentItem = Player.currentPlayer.Tutorial.GetNextItem();
			if (currentItem == null)
				return true;
			
			if (action as MouseLeave != null)
				return true;
			
			var mouseEnter = action as MouseEnter;
			if (mouseEnter != null && currentItem.Action as MouseDown != null)
			{
				if (mouseEnter.Entity == (currentItem.Action as MouseDown).Entity)
					return true;
			}
			
			if (currentItem.ActionCondition != null && !currentItem.ActionCondition.Check())
			{
				if (currentItem.Action.Equals(action))
					ScenarioVC.Instance.InvokeReaction(currentItem.ActionCondition.FailReactions);
				return false;
			}
			
			return action.Equals(currentItem.Action);
		}
		
		return true;
	}
	
	public virtual void EntityMouseEnter(Entity entity)
	{
		ScenarioAction action = new MouseEnter(entity);
		if (!InputAllowed(action))
			return;
		Action(action);
		InvokeEventHandler("MouseEnter", entity);
	}
	public virtual void EntityMouseLeave(Entity entity)
	{
		ScenarioAction action = new MouseLeave(entity);
		if (!InputAllowed(action))
			return;
		Action(action);
		InvokeEventHandler("MouseLeave", entity);
	}
	/// <summary>
	/// Unlike the other entity handlers, mouse-down runs the named event method before the scenario
	/// reactions; the result tells whether the tutorial filter let the press through.
	/// </summary>
	public virtual bool EntityMouseDown(Entity entity)
	{
		ScenarioAction action = new MouseDown(entity);
		if (!InputAllowed(action))
			return false;
		
		InvokeEventHandler("MouseDown", entity);
		Action(action);
		return true;
	}
	public virtual bool EntityMouseUp(Entity entity)
	{
		ScenarioAction action = new MouseUp(entity);
		if (!InputAllowed(action))
			return false;
		
		Action(action);
		InvokeEventHandler("MouseUp", entity);
		return true;
	}
	public virtual bool MapMouseDown()
	{
		ScenarioAction action = new ClickOnMap();
		if (!InputAllowed(action))
			return false;
		Action(action);
		return true;
	}
	public virtual bool JournalMouseDown()
	{
		ScenarioAction action = new ClickOnJournal();
		if (!InputAllowed(action))
			return false;
		Action(action);
		return true;
	}
	/// <summary>
	/// The close-up location is cleared only after the scenario reactions have been dispatched.
	/// </summary>
	public virtual void ExitCloseUpButtonMouseDown()
	{
		ScenarioAction action = new ExitCloseUp();
		if (!InputAllowed(action))
			return;
		Action(action);
		Player.currentPlayer.CurrentCloseUpLocation = null;
	}
	
	/// <summary>
	/// Leaving needs no running location animations, no entity announcer on screen and a main
	/// channel that is absent or reports empty.
	/// </summary>
	public virtual bool ExitAllowed()
	{
		return 
			Location.ActiveAnimations.animations.Count == 0 &&
			GameController.EntityAnouncers.Count == 0 &&
			(mainChannel == null || mainChannel.IsEmpty())
			;
	}
	
	/// <summary>
	/// Prefers the current objective's hint and falls back to the scenario-wide hint.
	/// </summary>
	public virtual Hint Hint()
	{
		if (Location.CurrentObjective != null)
			return Location.CurrentObjective.GetHint();
		return ScenarioVC.Instance.Scenario.GetHint();
	}
	
	public virtual void LoadFromJson(JsonData data)
	{
		MainChannel.LoadFromJson(data["MainChannel"]);
	}
	/// <summary>
	/// LoadFromJson reads the "MainChannel" key written here; subclasses can add their own keys to
	/// the returned object.
	/// </summary>
	public virtual JsonData SaveToJson()
	{
		JsonData data = new JsonData();
		data["Type"] = GetType().Name;
		data["MainChannel"] = MainChannel.SaveToJson();
		return data;
	}
}
