/*
 * Defines a queueable reaction that plays a named animation in one location, while its queueing
 * happens in a second location, EnqueueInLocation. Both locations are written as their IDs and
 * resolved through the resolver on load. The constructor takes both, together with the animation
 * name and the Enqueue flag.
 */
using System;
using CustomCollections;
using HOGFramework.systems;
using LitJson;
using UnityEngine;
using Logger = HOGFramework.systems.Logger;

namespace HOGFramework.model.scenario.reaction {
    public class RemotePlayAnimation : Queueable {

        public Location Location;
        public string Animation;
        public Location EnqueueInLocation;

        public RemotePlayAnimation() {
        }

        public RemotePlayAnimation(Location location, string animation, bool enqueue, Location enqueueInLocation) {
            Location = location;
            Animation = animation;
            Enqueue = enqueue;
            EnqueueInLocation = enqueueInLocation;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);

            Location = locationResolver[data["Location"].ToString()];
            Animation = data["Animation"].ToString();
            // "EnqueueInLocation" is required and must resolve, just like "Location", so entries
            // without it cannot be read by this method.
            EnqueueInLocation = locationResolver[data["EnqueueInLocation"].ToString()];
        }

        public override JsonData SaveToJson() {
            JsonData data = base.SaveToJson();
            data["Location"] = Location.ID;
            data["Animation"] = Animation;
            // Both locations are written as IDs, so saving needs EnqueueInLocation to be set as
            // well as Location.
            data["EnqueueInLocation"] = EnqueueInLocation.ID;
            return data;
        }

        public override bool Equals(object obj) {
            var other = obj as RemotePlayAnimation;
            if (other == null) return base.Equals(obj);

            // Equality covers both locations and the animation name; Enqueue is not compared.
            return Location == other.Location
                && Animation == other.Animation
                && EnqueueInLocation == other.EnqueueInLocation;
        }
    }
}
