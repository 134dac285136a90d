/*
 * Defines a queueable reaction that plays a named animation in a location. It has two extra flags,
 * Standalone and BlockMouseInput, which are read through AsBool and so may be left out of the
 * JSON. The location is written as its ID and mapped back through the resolver. The constructor
 * sets only location, animation and Enqueue, so both flags start false there.
 */
using System;
using CustomCollections;
using HOGFramework.systems;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.scenario.reaction {
    public class PlayAnimation : Queueable {

        public Location Location;
        public string Animation;
        public bool Standalone;
        public bool BlockMouseInput;

        public PlayAnimation() {
        }

        public PlayAnimation(Location location, string animation, bool enqueue) {
            Location = location;
            Animation = animation;
            Enqueue = enqueue;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);

            // Location and Animation are the required keys, read with the indexer; the flags after
            // them go through AsBool.
            Location = locationResolver[data["Location"].ToString()];
            Animation = data["Animation"].ToString();
            Standalone = data.AsBool("Standalone");
            BlockMouseInput = data.AsBool("BlockMouseInput");
        }

        public override JsonData SaveToJson() {
            JsonData data = base.SaveToJson();
            data["Location"] = Location.ID;
            data["Animation"] = Animation;
            data["Standalone"] = Standalone;
            data["BlockMouseInput"] = BlockMouseInput;
            return data;
        }

        public override bool Equals(object obj) {
            var other = obj as PlayAnimation;
            if (other == null) return base.Equals(obj);

            // Equality checks location, animation and Standalone; it compares neither Enqueue nor
            // BlockMouseInput.
            return Location == other.Location
                && Animation == other.Animation
                && Standalone == other.Standalone;
        }
    }
}
