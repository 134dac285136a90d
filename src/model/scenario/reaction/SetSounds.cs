/*
 * Defines a queueable reaction that sets the sound-effect and music URLs for a location. The
 * location is required and resolved from its ID. A missing URL becomes an empty string on load,
 * and save always writes both keys, so absent URLs come back as "".
 */
using CustomCollections;
using HOGFramework.systems;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.scenario.reaction {
    public class SetSounds : Queueable {

        public Location Location;
        public string SfxURL;
        public string MusicURL;

        public SetSounds() {
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);

            Location = locationResolver[data["Location"].ToString()]; 
            // The Exists check stores an empty string, not null, for a missing URL. Code that uses
            // these fields can therefore test for "" alone.
            SfxURL = (data.Exists("SfxURL") ? data["SfxURL"].ToString() : string.Empty);
            MusicURL = (data.Exists("MusicURL") ? data["MusicURL"].ToString() : string.Empty);
        }

        public override JsonData SaveToJson() {
            JsonData data = base.SaveToJson();

            data["Location"] = Location.ID;
            data["SfxURL"] = SfxURL;
            data["MusicURL"] = MusicURL;

            return data;
        }
    }
}
