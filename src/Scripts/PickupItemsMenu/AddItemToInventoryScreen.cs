/*
 * Lets the player pick one entity from any of their locations and move it into the inventory.
 * Start gathers candidates that have a caption and an inventory appearance whose graphic loads,
 * drops those already held, binds eight Image slots and the buttons, then draws the list.
 * CustomUpdate re-filters when the edit box text changes and maps Escape and Return to Cancel and
 * OK. UpdateList clamps the scroll offset, redraws the slots and highlights the selection. Show
 * keeps one open screen in Instance, which Close clears.
 */
using System;
using System.Collections.Generic; 
using UnityEngine;
using CustomCollections;
using HOGFramework;
using HOGFramework.model;
using FlatFramework;
using Utils = FlatFramework.Utils;


	/// <summary>
	/// Screen for pickup item when inventory is full.
	/// </summary>
	public class AddItemToInventoryScreen : Window {
		/// <summary>
		/// Non-null while a screen is open, so Show creates at most one.
		/// </summary>
		public static AddItemToInventoryScreen Instance ;
		
		/// <summary>
		/// Number of visible slots; the up and down buttons scroll by half of it, 4 entries.
		/// </summary>
		private const int	listSize			= 8;

		/// <summary>
		/// Built once in Start; filteredEntities is rebuilt from it whenever the filter text
		/// changes.
		/// </summary>
		private CustomCollections.List<Entity> pickableEntities = null;
		private CustomCollections.List<Entity> filteredEntities = null;
		private string						   filter			= null;
		private Entity                         selectedEntity   = null;
		
		private CustomCollections.List<Image>	items				= null;
		private Button					btnUp				= null;
		private Button					btnDown				= null;
		private EditBox					filterEditBox		= null;
		
		/// <summary>
		/// Index in filteredEntities shown in the first slot, kept within 0 to Count minus 8 by
		/// UpdateList.
		/// </summary>
		private int							listOffset;
		
		protected override string			WindowURL		{ get { return "UI/AddInventoryItem.wgt";			} }
		protected override string			WidgetName		{ get { return "AddInventoryItemScreen";			} }
		
		/// <summary>
		/// Finds the pickable entities.
		/// </summary>
		/// <returns>The pickable entities.</returns>
		private CustomCollections.List<Entity> FindPickableEntities() {
			CustomCollections.List<Entity> entities = new CustomCollections.List<Entity>();
			CustomCollections.List<string> locationIDs = Player.currentPlayer.GetLocationsList();
			
			foreach (string locationID in locationIDs) {
				Location location = Player.currentPlayer.Locations[locationID];

				for (int i = 0; i < location.Entities.Count; i++) {
					Entity entity = location.Entities[i];

					// Entities with no caption, no inventory appearance or a graphic that fails to
					// load from the bundles are left out.
					if (string.IsNullOrEmpty(entity.Caption))							{ continue;									}
					if (entity.InventoryAppearence == null)		 						{ continue;									}
					
					string resourceUrl = Utils.UrlConvertCached(entity.InventoryAppearence.GraphicsURL, UrlType.ResourcesRelative, UrlType.ResourcesRelativeWithoutExtension);
					if (Bundles.LoadResource(resourceUrl, typeof(UnityEngine.Object))==null)					{ continue;									}
					
					entities.Add(entity);
				}
			}

			return entities;
		}
		
		/// <summary>
		/// Removes entities that already in inventory.
		/// </summary>
		/// <returns>The sub search entities.</returns>
		/// <param name="entities">Entities.</param>
		private CustomCollections.List<Entity> RemoveEntitiesAlreadyInInventory(CustomCollections.List<Entity> entities) {
			// Changes the list passed in and returns that same list.
			foreach (Entity e in Player.currentPlayer.Inventory.Entities) {
				entities.Remove(e);
			}
			return entities;
		}
		
		/// <summary>
		/// Applies the filter.
		/// </summary>
		/// <returns>The filter.</returns>
		/// <param name="entities">Entities.</param>
		/// <param name="filter">Filter.</param>
		private CustomCollections.List<Entity> ApplyFilter(CustomCollections.List<Entity> entities, string filter) {
			CustomCollections.List<Entity> result = new CustomCollections.List<Entity>();
			// An empty or null filter keeps every entity, copied into a new list.
			if (string.IsNullOrEmpty(filter)) {
				result.AddRange(entities);
			} else {
				foreach (Entity e in entities) {
					// Case-insensitive substring match on entity ID, entity caption, location ID
					// or location caption; any hit keeps the entity, e.g. filter "kit" matches
					// anything in a location captioned "Kitchen".
					bool isMatch = false;

                    #region Check for ID
                    {
                        isMatch |= e.ID.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0;
                    }
                    #endregion
					
					#region Check for Caption
					{
						isMatch |= e.Caption != null && e.Caption.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0;
					}
					#endregion
					
					#region Check for Location ID
					{
						isMatch |= e.Location.ID.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0;
					}
					#endregion
					
					#region Check for Location Caption
					{
						isMatch |= e.Location.Caption != null && e.Location.Caption.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0;
					}
					#endregion
					
					if (isMatch) {
						result.Add(e);
					}
				}
			}
			return result;
		}
		
		public override void Close() {
			base.Close();
			// Clearing Instance lets the next Show open a new screen.
			Instance = null;
		}
		
		private void ItemMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton) {
			if (!sender.Active) { return; }
			
			// Cleared first so a click on a slot with no entity leaves nothing selected.
			selectedEntity = null;

            Image image = sender as Image;
            // Slot position plus listOffset gives the entity index, e.g. the third slot at offset
            // 4 is index 6.
            int index = listOffset + items.IndexOf(image);
            if (index >= 0 && index < filteredEntities.Count)
            {
                selectedEntity = filteredEntities[index];
            }
			UpdateList();
		}
		
		private void BtnOkMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton) {
			if (selectedEntity != null) {
				// Adds only if not already held, then counts the pickup and removes the entity
				// from its location; the screen closes either way.
				if (!Player.currentPlayer.Inventory.Entities.Contains(selectedEntity)) {
					Player.currentPlayer.Inventory.Add(selectedEntity);

                    // Entity.Location returns Location object hosting that entity
					selectedEntity.PickupCount++;
					selectedEntity.Location.ExtractEntity(selectedEntity);
				}
			}
			Close();
		}
		
		private void BtnCancelMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton) {
			Close();
		}
		
		private void BtnUpMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton) {
			// UpdateList clamps the new offset, so scrolling past either end stops there.
			listOffset -= listSize / 2;
			UpdateList();
		}
		
		private void BtnDownMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton) {
			listOffset += listSize / 2;
			UpdateList();
		}
		
		private void UpdateList() {
			// Drops a selection hidden by the current filter, so OK cannot pick an unseen entity.
			if (!filteredEntities.Contains(selectedEntity)) {
				selectedEntity = null;
			}
			// With 10 entries and offset 8 this gives min(2, 8) = 2; with fewer than 8 entries
			// Count minus 8 is negative and the offset becomes 0.
			listOffset = Mathf.Max(0, Mathf.Min(filteredEntities.Count - listSize, listOffset));
			for (int i = 0; i < listSize; i++) {
				int index = listOffset + i;
				// Slots past the end are deactivated, so ItemMouseDown ignores clicks on them.
				if (index < filteredEntities.Count) {
					Entity entity = filteredEntities[index];
					items[i].Active = true;
					
					items[i].Body = Body.GetByUrl(entity.InventoryAppearence.GraphicsURL).GetComponent<Body>();
					
					string locationText = entity.Location.Caption;
					if (string.IsNullOrEmpty(locationText)) {
						locationText = entity.Location.ID;
					}
					
                    string entityName = entity.Caption;
                    if (string.IsNullOrEmpty(entity.Caption))
                    {
                        entityName = entity.ID;
                    }

					Label label = items[i].GetWidgetByPath("Label") as Label;
					// Shows "location.entity", using IDs where captions are empty.
					label.Text = string.Format("{0}.{1}", locationText, entityName);
					label.color = Color.white;
					
					if (entity == selectedEntity) {
						label.color = Color.green;
					}
				} else {
					items[i].Active = false;
				}
			}
		}
		
		public override void Start() {
			base.Start();
			filter = null;
			// Candidates and the filtered list must exist before UpdateList and the handlers use
			// them.
			pickableEntities  = RemoveEntitiesAlreadyInInventory(FindPickableEntities());
			filteredEntities  = ApplyFilter(pickableEntities, filter);			
			selectedEntity    = null;
			
			items = new CustomCollections.List<Image>();
			// Slots are named Item01 to Item08 in the layout.
			for (int i = 1; i <= listSize; i++) {
				Image image = this[string.Format("AddInventoryItemScreen/Window/Item{0:00}", i)] as Image;
				image.OnMouseDown = ItemMouseDown;
				
				items.Add(image);
			}

			this["AddInventoryItemScreen/Window/BtnOk"].OnMouseDown = BtnOkMouseDown;
			this["AddInventoryItemScreen/Window/BtnCancel"].OnMouseDown = BtnCancelMouseDown;
			
			btnUp = this["AddInventoryItemScreen/Window/BtnUp"] as Button;
			btnUp.OnMouseDown = BtnUpMouseDown;
			btnDown = this["AddInventoryItemScreen/Window/BtnDown"] as Button;
			btnDown.OnMouseDown = BtnDownMouseDown;
			
			filterEditBox = this["AddInventoryItemScreen/Window/Filter/EditBox"] as EditBox;
			// filter is null while this text is empty, so the first CustomUpdate sees them differ
			// and re-filters once.
			filterEditBox.Text = string.Empty;
			
			UpdateList();
		}
		
		public override void CustomUpdate() {
			base.CustomUpdate();
			
			if (Input.GetKeyDown(KeyCode.Escape)) {
				// Keyboard shortcuts call the button handlers directly with a null sender.
				BtnCancelMouseDown(null, Vector2.zero, MouseButton.Left);
			}

			if (Input.GetKeyDown(KeyCode.Return)) {
				BtnOkMouseDown(null, Vector2.zero, MouseButton.Left);
			}
			
			if (filter != filterEditBox.Text) {
				filter = filterEditBox.Text;
				filteredEntities = ApplyFilter(pickableEntities, filter);
				UpdateList();
			}
		}
		
		
		public static void Show(Transform parent) {
			if (Instance == null) {
				Instance = Window.Show<AddItemToInventoryScreen>(parent);
			}
		}
	}
