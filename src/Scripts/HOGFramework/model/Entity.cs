/*
 * Models one named object inside a Location and its three optional appearances: in the location,
 * in the inventory and on the cursor. Each appearance is swapped through a property that fires its
 * own change callback. LoadFromJson and SaveToJson carry the entity to and from JSON, reading ID
 * unconditionally and the rest as optional keys. ToString and the two FromString overloads form
 * and parse the "location.entity" reference text that other data, such as EntityGroups, uses to
 * point at an entity.
 */
using System;
using CustomCollections;
using LitJson;
using UnityEngine;

namespace HOGFramework.model
{
    using HOGFramework.model.entity;
    
    public class Entity
    {
        /// <summary>
        /// Leaves ID and Caption null; they are normally filled later by LoadFromJson.
        /// </summary>
        public Entity(Location location)
        {
            this.Location = location;
        }

        public Entity(Location location, string id, string caption)
        {
            this.Location = location;
            this.ID = id;
            this.Caption = caption;
        }

        public string ID { get; private set; }

        public string Caption { get; private set; }

        public Location Location { get; private set; }

        private LocationAppearence locationAppearence;
        public Callback<Entity> LocationAppearenceChanged;
        /// <summary>
        /// The setter fires LocationAppearenceChanged on every assignment, including null or the
        /// same instance, so listeners cannot assume the value differs from before.
        /// </summary>
        public LocationAppearence LocationAppearence
        {
            get { return this.locationAppearence; }
            set
            {
                this.locationAppearence = value;
                if (this.LocationAppearenceChanged != null) this.LocationAppearenceChanged(this);
            }
        }

        private InventoryAppearence inventoryAppearence;
        public Callback<Entity> InventoryAppearenceChanged;
        public InventoryAppearence InventoryAppearence
        {
            get { return this.inventoryAppearence; }
            set
            {
                this.inventoryAppearence = value;
                if (this.InventoryAppearenceChanged != null) this.InventoryAppearenceChanged(this);
            }
        }
        
        private CursorAppearence cursorAppearence;
        public Callback<Entity> CursorAppearenceChanged;
        public CursorAppearence CursorAppearence
        {
            get { return this.cursorAppearence; }
            set
            {
                this.cursorAppearence = value;
                if (this.CursorAppearenceChanged != null) this.CursorAppearenceChanged(this);
            }
        }

        public int PickupCount { get; set; }

        /// <summary>
        /// True only when all four checks pass: an appearance exists and is enabled, and it has a
        /// performance that is enabled too. The null checks come first, so a missing appearance or
        /// performance gives false rather than an exception.
        /// </summary>
        public bool LocationPerformanceEnabled
        {
            get
            {
                return
                    this.LocationAppearence != null &&
                    this.LocationAppearence.Enabled &&
                    this.LocationAppearence.Performance != null &&
                    this.LocationAppearence.Performance.Enabled ;
            }
        }

        /// <summary>
        /// Goes through the property, so LocationAppearenceChanged fires with the appearance now
        /// null.
        /// </summary>
        public void RemoveLocationForm()
        {
            this.LocationAppearence = null;
        }

        public void LoadFromJson(JsonData data)
        {
            this.ID = data["ID"].ToString();
            // Caption is optional; a missing key passes null to Translator.MakeTranslatable.
            this.Caption = Translator.MakeTranslatable(data.AsString("Caption", null), "O");
            // PickupCount falls back to 0 when the key is absent.
            this.PickupCount = data.Exists("PickupCount") ? data["PickupCount"].AsInt32() : 0;

            // Each appearance is assigned before its LoadFromJson runs, so its Changed callback
            // fires while the new object still holds constructor defaults. An absent key leaves
            // the previous appearance in place rather than clearing it.
            if (data.Exists("LocationAppearence"))
            {
                this.LocationAppearence = new LocationAppearence();
                this.LocationAppearence.LoadFromJson(data["LocationAppearence"]);
            }

            if (data.Exists("InventoryAppearence"))
            {
                this.InventoryAppearence = new InventoryAppearence();
                this.InventoryAppearence.LoadFromJson(data["InventoryAppearence"]);
            }
            
            if (data.Exists("CursorAppearence"))
            {
                this.CursorAppearence = new CursorAppearence();
                this.CursorAppearence.LoadFromJson(data["CursorAppearence"]);
            }
        }

        /// <summary>
        /// ID, Caption and PickupCount are always written; each appearance is written only when
        /// set, matching the optional keys LoadFromJson accepts.
        /// </summary>
        public JsonData SaveToJson()
        {
            var data = new JsonData();
            data["ID"] = this.ID;
            data["Caption"] = this.Caption;
            data["PickupCount"] = this.PickupCount;

            if (this.LocationAppearence != null)
            {
                data["LocationAppearence"] = this.LocationAppearence.SaveToJson();
            }

            if (this.InventoryAppearence != null)
            {
                data["InventoryAppearence"] = this.InventoryAppearence.SaveToJson();
            }
            
            if (this.CursorAppearence != null)
            {
                data["CursorAppearence"] = this.CursorAppearence.SaveToJson();
            }

            return data;
        }

        /// <summary>
        /// Produces the same "location.entity" form that FromString parses; location "Hall" and
        /// entity "Key" give "Hall.Key". Location must be non-null, since its ID is read here.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}.{1}", this.Location.ID, this.ID);
        }

        /// <summary>
        /// Resolves "location.entity" text to an Entity, looking the location up in
        /// locationResolver first and falling back to currentLocation only when its ID matches the
        /// first part. The text must split on '.' into exactly two parts, so "Hall.Key" works while
        /// "Key" or "Hall.Key.2" throws. An unknown location, or an entity missing from that
        /// location, also throws.
        /// </summary>
        public static Entity FromString(string locationEntity, IImmutableDictionary<string, Location> locationResolver, Location currentLocation)
        {
            Location location;
            
            var split = locationEntity.Split('.');
            if (split.Length != 2) throw new Exception();
            
            if (locationResolver.ContainsKey(split[0]))
            {
                location = locationResolver[split[0]];
            }
            else if (split[0] == currentLocation.ID)
            {
                location = currentLocation;
            }
            else
            {
                throw new Exception(String.Format("Location {0} is not found", split[0]));
            }

            if (!location.Entities.ContainsKey(split[1]))
            {
                throw new Exception(String.Format("Entity {0} is not found in location {1}", split[1], split[0]));
            }

            return location.Entities[split[1]];
        }

        /// <summary>
        /// Same parsing as the overload above, but with no current-location fallback: the location
        /// must be in locationResolver.
        /// </summary>
        public static Entity FromString(string locationEntity, IImmutableDictionary<string, Location> locationResolver)
        {
            var split = locationEntity.Split('.');
            if (split.Length != 2) throw new Exception();
            
            if (!locationResolver.ContainsKey(split[0]))
            {
                throw new Exception(String.Format("Location {0} is not found", split[0]));
            }

            if (!locationResolver[split[0]].Entities.ContainsKey(split[1]))
            {
                throw new Exception(String.Format("Entity {0} is not found in location {1}", split[1], split[0]));
            }

            return locationResolver[split[0]].Entities[split[1]];
        }
    }
}
