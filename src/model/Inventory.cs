/*
 * Holds a list of entities and relays the list's add and remove events to the optional EntityAdded
 * and EntityRemoved callbacks, which may be left null. Entities are saved as a JSON array of their
 * string forms and rebuilt from those strings through Entity.FromString with a location lookup.
 */
using System;
using CustomCollections;
using LitJson;

namespace HOGFramework.model {
	public class Inventory {
		public Callback<Entity> EntityAdded { get; set; }
		public Callback<Entity> EntityRemoved { get; set; }

		private WatchedList<Entity> entities = new WatchedList<Entity>();

		private void EntityAddedHandler(WatchedList<Entity> sender, Entity item) {
			if (EntityAdded != null) {
				EntityAdded(item);
			}
		}

		private void EntityRemovedHandler(WatchedList<Entity> sender, Entity item) {
			if (EntityRemoved != null) {
				EntityRemoved(item);
			}
		}

		public Inventory() {
			entities.ItemAdded += EntityAddedHandler;
			entities.ItemRemoved += EntityRemovedHandler;
		}

		public void Add(Entity entity) {
			entities.Add(entity);
		}

		public void Remove(Entity entity) {
			entities.Remove(entity);
		}

		public void Clear() {
			entities.Clear();
		}

		public IImmutableList<Entity> Entities {
			get { return entities; }
		}

		/// <summary>
		/// Compares against the entity's Caption, or its ID when the Caption is null or empty, and
		/// returns the first match or null; e.g. an entity with an empty Caption and ID "lamp" is
		/// found by "lamp".
		/// </summary>
		public Entity EntityByGroup(string groupName) {
			for (var i = 0; i < entities.Count; i++) {
				var key = !String.IsNullOrEmpty(entities[i].Caption) ? entities[i].Caption : entities[i].ID;
				if (key == groupName) {
					return entities[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Appends to the current contents without clearing them first.
		/// </summary>
		public void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
			for (var i = 0; i < data.Count; i++) {
				entities.Add(Entity.FromString(data[i].ToString(), locationResolver));
			}
		}

		public JsonData SaveToJson() {
			var data = new JsonData(JsonType.Array);
			for (var i = 0; i < entities.Count; i++) {
				data.Add(entities[i].ToString());
			}

			return data;
		}
	}
}
