/*
 * Base for actions about one location. It stores the location, resolves it from its ID through the
 * supplied dictionary on load, and writes the ID back on save. It includes the location in
 * equality and hashing, so the same action type on different locations never matches.
 */
using CustomCollections;
using LitJson;

namespace HOGFramework.model.scenario.action {
    /// <summary>
    /// An action concerning a whole location; JSON: {"Type", "Location": "LocationID"}.
    /// </summary>
    public abstract class LocationAction : ScenarioAction {

        public Location Location;

        protected LocationAction() {
        }

        protected LocationAction(Location location) {
            Location = location;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            // The ID must be a key in locationResolver; it is read with no fallback, unlike the
            // optional keys that are checked with Exists.
            Location = locationResolver[data["Location"].ToString()];
        }

        public override JsonData SaveToJson() {
            var data = base.SaveToJson();
            data["Location"] = Location.ID;
            return data;
        }

        public override bool Equals(object obj) {
            // The cast is valid because base.Equals checked the exact type first.
            return base.Equals(obj) && (obj as LocationAction).Location == Location;
        }

        public override int GetHashCode() {
            return base.GetHashCode() ^ (Location != null ? Location.GetHashCode() : 0);
        }

    }
}
