/*
 * Holds a location's full set of entities, the ordered subset currently present in it, its
 * objectives, meta properties and animations, and round-trips all of them through LitJson.
 * LoadDataFromJson reads either a template, where every entity starts present, or a saved state,
 * where the present entities are listed by ID; SaveToJson writes the saved-state form.
 * LoadScriptFromJson can fall back to the ID as a class name, so it needs ID to be loaded first.
 * Changes to the present set are forwarded to EntityInLocationAdded and EntityInLocationRemoved,
 * and changes of the current objective to CurrentObjectiveChanged.
 */
using System.Linq;
using CustomCollections;
using FlatFramework;
using HOGFramework.model.location;
using HOGFramework.model.location.objective;
using LitJson;
using UnityEngine;

namespace HOGFramework.model {
	public class Location {
		public delegate void ObjectiveCallback();
		
		/// <summary>
		/// Set from the player's current close-up by KeepActiveCloseUp and saved only when
		/// non-empty.
		/// </summary>
		private string activeCloseUpID;
		public OrderedSet<Entity>.ItemChangeCallback EntityInLocationAdded;
		public OrderedSet<Entity>.ItemChangeCallback EntityInLocationRemoved;
		private Objective currentObjective;

		/// <summary>
		/// Every entity defined for the location, keyed by ID in insertion order, whether or not it
		/// is present; entitiesInLocation is the present subset, whose order MoveEntity can change.
		/// </summary>
		private OrderedDictionary<string, Entity> entities = new OrderedDictionary<string, Entity>();
		private Dictionary<string, string> metaProperties = new Dictionary<string, string>();
		/// <summary>
		/// Filled without duplicates by AddEntityToDisable and emptied by DisableListedEntities.
		/// </summary>
		private List<Entity> entitiesToDisable = new List<Entity>();
		private OrderedSet<Entity> entitiesInLocation = new OrderedSet<Entity>();
		private List<Objective> objectives = new List<Objective>();
		private Dictionary<string, string> animations = new Dictionary<string, string>();

		public string ID { get; private set; }
		public string Caption { get; private set; }
		public LocationScript LocationScript { get; private set; }
		public bool IsVisited { get; set; }
		public string LoopedSfxURL { get; set; }
		public string MusicURL { get; set; }

		public string ActiveCloseUpID {
			get { return activeCloseUpID; }
		}

		public IImmutableOrderedDictionary<string, Entity> Entities {
			get { return entities; }
		}

		public Dictionary<string, string> MetaProperties {
			get { return metaProperties; }
		}

		public IImmutableList<Entity> EntitiesToDisable {
			get { return entitiesToDisable; }
		}

		public IImmutableOrderedSet<Entity> EntitiesInLocation {
			get { return entitiesInLocation; }
		}

		public IImmutableList<Objective> Objectives {
			get { return objectives; }
		}

		public Objective CurrentObjective {
			get { return currentObjective; }
			// Fires CurrentObjectiveChanged on every assignment, even when the value is unchanged
			// or null.
			set {
				currentObjective = value;
				if(CurrentObjectiveChanged != null){
					CurrentObjectiveChanged();
				}
			}
		}

		public ObjectiveCallback CurrentObjectiveChanged { get; set; }

		public IImmutableDictionary<string, string> Animations {
			get { return animations; }
		}

		public ActiveAnimations ActiveAnimations { get; private set; }

		public Location() {
			ActiveAnimations = new ActiveAnimations();

			entitiesInLocation.ItemAdded += EntityInLocationAddedHandler;
			entitiesInLocation.ItemRemoved += EntityInLocationRemovedHandler;
		}

		private void EntityInLocationAddedHandler(OrderedSet<Entity> sender, Entity item) {
			if (EntityInLocationAdded != null) {
				EntityInLocationAdded(sender, item);
			}
		}

		private void EntityInLocationRemovedHandler(OrderedSet<Entity> sender, Entity item) {
			if (EntityInLocationRemoved != null) {
				EntityInLocationRemoved(sender, item);
			}
		}

		/// <summary>
		/// Reads the static Player.currentPlayer and stores an empty string when no close-up is
		/// open.
		/// </summary>
		public void KeepActiveCloseUp() {
			if (Player.currentPlayer.CurrentCloseUpLocation == null) {
				activeCloseUpID = string.Empty;
			} else {
				activeCloseUpID = Player.currentPlayer.CurrentCloseUpLocation.ID;
			}
		}

		/// <summary>
		/// Removes the current objective from the list, then clears it, which raises
		/// CurrentObjectiveChanged.
		/// </summary>
		public void FinishCurrentObjective() {
			objectives.Remove(CurrentObjective);
			CurrentObjective = null;
		}

		/// <summary>
		/// A null or empty name clears the current objective; a name with no match leaves it
		/// unchanged, and with duplicate names the first match wins.
		/// </summary>
		public void SetCurrentObjective(string name) {
			if (string.IsNullOrEmpty(name)) {
				CurrentObjective = null;
				return;
			}
			foreach (var objective in objectives) {
				if (objective.Name == name) {
					CurrentObjective = objective;
					break;
				}
			}
		}

		/// <summary>
		/// A "Script" node takes precedence; otherwise a type named by "ClassName", defaulting to
		/// ID, is looked up in the module that holds Location, built with this Location as its
		/// constructor argument and initialized. With no such type, a plain LocationScript is used.
		/// </summary>
		public void LoadScriptFromJson(JsonData data) {
			if (data.Exists("Script")) {
				LocationScript = LocationScript.CreateFromJson(data["Script"], this);
			} else {
				var className = data.AsString("ClassName", ID);
				var scriptType = this.GetType().Module.GetType(className);
				if (scriptType != null) {
					LocationScript = (LocationScript) System.Activator.CreateInstance(scriptType, this);
					LocationScript.Initialize();
				} else {
					LocationScript = new LocationScript(this);
				}
			}
		}

		/// <summary>
		/// Pass template true for a location definition, where all entities start present, and
		/// false for a save, which must contain "EntitiesInLocation" with IDs found in Entities.
		/// Clears the collections first but leaves entitiesToDisable as it is; ActiveAnimations is
		/// replaced only when its key exists.
		/// </summary>
		public void LoadDataFromJson(JsonData data, bool template) {
			entities.Clear();
			objectives.Clear();
			animations.Clear();
			entitiesInLocation.Clear();
			metaProperties.Clear();
			ID = data["ID"].ToString();
			Caption = Translator.MakeTranslatable(data.AsString("Caption", string.Empty));
			LoopedSfxURL = data.AsString("LoopedSfxURL", string.Empty);
			MusicURL = data.AsString("MusicURL", string.Empty);
			activeCloseUpID = data.AsString("ActiveCloseUpID", string.Empty);

			JsonData entitiesData;
			// Starts with every loaded entity and is handed to each Objective.CreateFromJson in
			// turn as one shared list.
			var notUsedInObjectives = new List<Entity>();
			if (data.Exists("Entities")) {
				entitiesData = data["Entities"];
				for (int i = 0; i < entitiesData.Count; i++) {
					var entity = new Entity(this);
					entity.LoadFromJson(entitiesData[i]);
					entities.Add(entity.ID, entity);
					notUsedInObjectives.Add(entity);
				}

				if (template) {
					// If the location isn't loaded from save then initialize the entities in location as all entities, otherwise it will be loaded from the save
					foreach (var entity in entities.Values) {
						entitiesInLocation.Add(entity);
					}
				}
			}

			if (!template) {
				// If the location is loaded from save then initialize the entities in location as ids from the whole location
				entitiesData = data["EntitiesInLocation"];
				for (int i = 0; i < entitiesData.Count; i++) {
					entitiesInLocation.Add(Entities[entitiesData[i].ToString()]);
				}
			}

			IsVisited = data.AsBool("IsVisited", false);

			// Accepts an array or a single Name/Value object; a repeated name makes Dictionary.Add
			// throw.
			if (data.Exists("MetaProperties")) {
				if (data["MetaProperties"].IsArray) {
					entitiesData = data["MetaProperties"];
					for (int i = 0; i < entitiesData.Count; i++) {
						metaProperties.Add(entitiesData[i]["Name"].ToString(), entitiesData[i]["Value"].ToString());
					}
				} else {
					metaProperties.Add(data["MetaProperties"]["Name"].ToString(), data["MetaProperties"]["Value"].ToString());
				}
			}

			if (data.Exists("Objectives")) {
				if (data["Objectives"].IsArray) {
					entitiesData = data["Objectives"];
					for (int i = 0; i < entitiesData.Count; i++) {
						objectives.Add(Objective.CreateFromJson(entitiesData[i], Entities, notUsedInObjectives));
					}
				} else {
					objectives.Add(Objective.CreateFromJson(data["Objectives"], Entities, notUsedInObjectives));
				}
			}

			// Saves write -1 for no objective, which is restored as null; e.g. index 1 selects the
			// second objective. Template data without this key starts on the first objective, or
			// null when there are none.
			if (data.Exists("CurrentObjectiveIndex")) {
				var currentObjectiveIndex = data["CurrentObjectiveIndex"].AsInt32();
				CurrentObjective = currentObjectiveIndex >= 0 ? objectives[currentObjectiveIndex] : null;
			} else {
				this.CurrentObjective = objectives.Count > 0 ? objectives[0] : null;
			}

			// Accepts an array or a single ID/URL object; a repeated ID makes Dictionary.Add
			// throw.
			if (data.Exists("Animations")) {
				if (data["Animations"].IsArray) {
					entitiesData = data["Animations"];
					for (int i = 0; i < entitiesData.Count; i++) {
						animations.Add(entitiesData[i]["ID"].ToString(), Utils.CorrectPath(entitiesData[i]["URL"].ToString()));
					}
				} else {
					animations.Add(data["Animations"]["ID"].ToString(), Utils.CorrectPath(data["Animations"]["URL"].ToString()));
				}
			}

			if (data.Exists("ActiveAnimations")) {
				this.ActiveAnimations.LoadFromJson(data["ActiveAnimations"]);
			}
		}

		/// <summary>
		/// Writes the keys LoadDataFromJson reads in its saved-state form, so the result must be
		/// loaded with template false.
		/// </summary>
		public JsonData SaveToJson() {
			var data = new JsonData();
			data["ID"] = ID;
			data["Caption"] = Caption;
			data["IsVisited"] = IsVisited;

			data["LoopedSfxURL"] = LoopedSfxURL;
			data["MusicURL"] = MusicURL;
			if (!string.IsNullOrEmpty(activeCloseUpID)) {
				data["ActiveCloseUpID"] = activeCloseUpID;
			}

			// Only subclasses of LocationScript are named, using the type's short name.
			if (LocationScript != null && LocationScript.GetType() != typeof(LocationScript)) {
				data["ClassName"] = LocationScript.GetType().Name;
			}

			data["Entities"] = new JsonData(JsonType.Array);
			// Indexes the ordered dictionary by position, so entities are written in insertion
			// order.
			for (int i = 0; i < Entities.Count; i++) {
				data["Entities"].Add(Entities[i].SaveToJson());
			}

			// Stored as IDs in presentation order; loading resolves them against the saved
			// Entities.
			data["EntitiesInLocation"] = new JsonData(JsonType.Array);
			for (int i = 0; i < EntitiesInLocation.Count; i++) {
				data["EntitiesInLocation"].Add(EntitiesInLocation[i].ID);
			}

			data["Objectives"] = new JsonData(JsonType.Array);
			for (int i = 0; i < Objectives.Count; i++) {
				data["Objectives"].Add(Objectives[i].SaveToJson());
			}

			// -1 when there is none: on loading, the first objective must not come back as the current one
			data["CurrentObjectiveIndex"] = objectives.IndexOf(CurrentObjective);

			// Omitted when empty, which the loader reads as no meta properties.
			if (metaProperties.Count > 0) {
				data["MetaProperties"] = new JsonData(JsonType.Array);
				foreach (var metaPropertyName in metaProperties.Keys) {
					var metaProperty = new JsonData();
					metaProperty["Name"] = metaPropertyName;
					metaProperty["Value"] = metaProperties[metaPropertyName];
					data["MetaProperties"].Add(metaProperty);
				}
			}

			data["Animations"] = new JsonData(JsonType.Array);
			foreach (var key in animations.Keys) {
				var anim = new JsonData();
				anim["ID"] = key;
				anim["URL"] = animations[key];
				data["Animations"].Add(anim);
			}
			data["ActiveAnimations"] = ActiveAnimations.SaveToJson();

			// Written whenever a script exists, so on reload it takes precedence over ClassName.
			if (LocationScript != null) {
				data["Script"] = LocationScript.SaveToJson();
			}

			return data;
		}

		public void AddEntityToDisable(Entity entity) {
			if (!entitiesToDisable.Contains(entity)) {
				entitiesToDisable.Add(entity);
			}
		}

		/// <summary>
		/// Turns off each queued entity's appearance and its Performance when present, then empties
		/// the queue so it runs only once per batch.
		/// </summary>
		public void DisableListedEntities() {
			foreach (var entity in entitiesToDisable) {
				entity.LocationAppearence.Enabled = false;
				if (entity.LocationAppearence.Performance != null) {
					entity.LocationAppearence.Performance.Enabled = false;
				}
			}
			entitiesToDisable.Clear();
		}

		/// <summary>
		/// Registers the entity by ID and also makes it present.
		/// </summary>
		public void AddEntity(Entity entity) {
			entities.Add(entity.ID, entity);
			entitiesInLocation.Add(entity);
		}

		/// <summary>
		/// Only removes it from the present set; it stays in Entities and is still saved.
		/// </summary>
		public void ExtractEntity(Entity entity) {
			entitiesInLocation.Remove(entity);
		}

		public void MoveEntity(Entity entity, int newIndex) {
			entitiesInLocation.Move(entity, newIndex);
		}
	}
}

namespace HOGFramework.model.location {
	/// <summary>
	/// Snapshot of one entity's position, size, rotation, color and enabled flags, stored in JSON
	/// with nested X/Y objects.
	/// </summary>
	public struct AnimatedEntityState {
		public Vector2 position;
		public Vector2 size;
		public float rotation;
		public Color color;
		public bool appearenceEnabled;
		public bool performanceEnabled;

		public void LoadFromJson(JsonData data) {
			position.x = data["Position"]["X"].AsSingle();
			position.y = data["Position"]["Y"].AsSingle();
			size.x = data["Size"]["X"].AsSingle();
			size.y = data["Size"]["Y"].AsSingle();
			rotation = data["Rotation"].AsSingle();
			color = data["Color"].AsColor();
			appearenceEnabled = data["AppearenceEnabled"].AsBool();
			performanceEnabled = data["PerformanceEnabled"].AsBool();
		}

		public JsonData SaveToJson() {
			var data = new JsonData();
			data["Position"] = new JsonData();
			data["Position"]["X"] = position.x;
			data["Position"]["Y"] = position.y;
			data["Size"] = new JsonData();
			data["Size"]["X"] = size.x;
			data["Size"]["Y"] = size.y;
			data["Rotation"] = rotation;
			data["Color"] = color;
			data["AppearenceEnabled"] = appearenceEnabled;
			data["PerformanceEnabled"] = performanceEnabled;
			return data;
		}
	}

	public class ActiveAnimation {
		public float Time;
		/// <summary>
		/// Keyed by entity ID.
		/// </summary>
		readonly Dictionary<string, AnimatedEntityState> firstFrameStates = new Dictionary<string, AnimatedEntityState>();

		public ActiveAnimation() {
		}

		/// <summary>
		/// Copies the given pairs; a repeated key makes Dictionary.Add throw.
		/// </summary>
		public ActiveAnimation(System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<string, AnimatedEntityState>> firstFrameStates, float time) {
			foreach (var firstFrameState in firstFrameStates) {
				this.firstFrameStates.Add(firstFrameState.Key, firstFrameState.Value);
			}
			this.Time = time;
		}

		public IImmutableDictionary<string, AnimatedEntityState> FirstFrameStates {
			get { return firstFrameStates; }
		}

		/// <summary>
		/// Replaces all states with those under "FirstFrameStates", an object whose property names
		/// are entity IDs.
		/// </summary>
		public void LoadFromJson(JsonData data) {
			firstFrameStates.Clear();

			this.Time = data["Time"].AsSingle();

			var statesData = data["FirstFrameStates"];
			foreach (var entityID in statesData.GetNames()) {
				var state = new AnimatedEntityState();
				state.LoadFromJson(data["FirstFrameStates"][entityID]);
				firstFrameStates.Add(entityID, state);
			}
		}

		public JsonData SaveToJson() {
			var data = new JsonData();
			data["Time"] = Time;
			
			data["FirstFrameStates"] = new JsonData(JsonType.Object);
			foreach (var entityID in firstFrameStates.Keys) {
				data["FirstFrameStates"][entityID] = firstFrameStates[entityID].SaveToJson();
			}

			return data;
		}
	}

	public class ActiveAnimations {
		/// <summary>
		/// Running animations keyed by animation ID; Add throws on a repeated ID, while Remove
		/// ignores unknown IDs.
		/// </summary>
		public readonly Dictionary<string, ActiveAnimation> animations = new Dictionary<string, ActiveAnimation>();

		public ActiveAnimations() {
		}

		public void Add(string id, System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<string, AnimatedEntityState>> firstFrameStates,
			float time) {
			animations.Add(id, new ActiveAnimation(firstFrameStates, time));
		}

		public void Remove(string id) {
			if (animations.ContainsKey(id)) {
				animations.Remove(id);
			}
		}

		/// <summary>
		/// Expects an object whose property names are animation IDs and replaces the existing
		/// contents.
		/// </summary>
		public void LoadFromJson(JsonData data) {
			animations.Clear();

			foreach (var id in data.GetNames()) {
				var anim = new ActiveAnimation();
				anim.LoadFromJson(data[id]);
				animations.Add(id, anim);
			}
		}

		public JsonData SaveToJson() {
			var data = new JsonData(JsonType.Object);
			foreach (var id in animations.Keys) {
				data[id] = animations[id].SaveToJson();
			}

			return data;
		}
	}
}

namespace HOGFramework.model.location {
	public class Objective {
		string name;

		public Objective() {
		}

		public string Name {
			get { return this.name; }
		}

		/// <summary>
		/// The "Type" string picks the subclass, "EntityList" or "FROG"; any other value throws
		/// before anything is loaded. The subclass then reads its own fields through the virtual
		/// LoadFromJson.
		/// </summary>
		public static Objective CreateFromJson(JsonData data, IImmutableOrderedDictionary<string, Entity> entityResolver, List<Entity> notUsedInObjectives) {
			Objective objective = null;
			var type = data["Type"].ToString();
			switch (type) {
				case "EntityList":
					objective = new EntityListObjective();
					break;
				case "FROG":
					objective = new FROGObjective();
					break;
				default:
					throw new System.Exception("Unknown type");
			}

			objective.LoadFromJson(data,entityResolver,notUsedInObjectives);
			return objective;
		}


		/// <summary>
		/// Base defaults: no hint and an empty reaction array.
		/// </summary>
		public virtual Hint GetHint() { return null; }

		public virtual scenario.ScenarioReaction[] GetReaction(scenario.ScenarioAction scenarioAction) {
			return new scenario.ScenarioReaction[0];
		}

		/// <summary>
		/// Reads Name, defaulting to an empty string; overrides can read their type-specific fields
		/// as well.
		/// </summary>
		public virtual void LoadFromJson(JsonData data, IImmutableOrderedDictionary<string, Entity> entityResolver, List<Entity> notUsedInObjectives) {
			this.name = data.AsString("Name", string.Empty);
		}

		/// <summary>
		/// Writes the same Type strings the factory reads, so a saved objective reloads as the same
		/// subclass; any other subclass throws NotSupportedException.
		/// </summary>
		public virtual JsonData SaveToJson() {
			var data = new JsonData();
			data["Name"] = Name;
			if (this is EntityListObjective) {
				data["Type"] = "EntityList";
			} else if (this is FROGObjective) {
				data["Type"] = "FROG";
			} else {
				throw new System.NotSupportedException();
			}
			return data;
		}
	}
}
