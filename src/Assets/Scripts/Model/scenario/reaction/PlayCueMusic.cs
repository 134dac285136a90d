/*
 * Defines a queueable reaction that plays cue music from a URL for a given location. On disk the
 * location is kept only as its ID and is mapped back through the resolver when loading. Enqueue is
 * inherited from Queueable and is set by the constructor or read by the base load.
 */
using System;
using CustomCollections;
using HOGFramework.systems;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.scenario.reaction {
    public class PlayCueMusic : Queueable {

        public string URL;
        public Location Location;

        public PlayCueMusic() {
        }

        public PlayCueMusic(Location location, string url, bool enqueue) {
            Location = location;
            URL = url;
            Enqueue = enqueue;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            // The JSON holds Location.ID, as written by SaveToJson, so the same ID must be a key
            // in locationResolver when reloading.
            Location = locationResolver[data["Location"].ToString()];
            URL = data["URL"].ToString();
        }

        public override JsonData SaveToJson() {
            var data = base.SaveToJson();

            data["URL"] = URL;
            data["Location"] = Location.ID;

            return data;
        }

        public override bool Equals(object obj) {
            var other = obj as PlayCueMusic;
            if (other == null) return base.Equals(obj);

            // Enqueue is not compared, so two cues that differ only in queueing count as equal.
            return Location == other.Location
                && URL == other.URL;
        }
    }
}
