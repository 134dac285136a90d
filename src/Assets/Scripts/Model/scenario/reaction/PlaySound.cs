/*
 * Defines a queueable reaction that plays a sound given by an ID and a URL. Both are plain strings
 * and are stored under the keys "ID" and "URL". The Enqueue flag comes from Queueable and is
 * handled by the base load and save before these two keys.
 */
using System;
using CustomCollections;
using HOGFramework.systems;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.scenario.reaction {
    public class PlaySound : Queueable {

        public string URL;
        public string ID;

        public PlaySound() {
        }

        public PlaySound(string id, string url, bool enqueue) {
            ID = id;
            URL = url;
            Enqueue = enqueue;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);

            // Both keys are read with the indexer and no existence check, so the JSON is expected
            // to contain them.
            ID = data["ID"].ToString();
            URL = data["URL"].ToString();
        }

        public override JsonData SaveToJson() {
            JsonData data = base.SaveToJson();
            data["ID"] = ID;
            data["URL"] = URL;
            return data;
        }

        public override bool Equals(object obj) {
            var other = obj as PlaySound;
            if (other == null) return base.Equals(obj);

            // Matching needs both URL and ID to be equal; Enqueue plays no part.
            return URL == other.URL
                && ID == other.ID;
        }
    }
}
